/*
 * Turns one purchasable QP pack into a store button, or shows the free-QP offer entry when no
 * product is set. Only the Product setter refreshes the display. It stores the product, then
 * rewrites all four labels. It then places the logo and the quantity label next to each other,
 * using the quantity label's measured width. The serialized label and sprite references come from
 * the prefab, so they must be wired before Product is assigned.
 */
using UnityEngine;

public class QpStoreItem : MonoBehaviour
{
    #region Constants

    private const float kPadding = 5.0f;

    #endregion // Constants

    #region Variables

    public int Quantity;
    [SerializeField] private UILabel _quantityLabel;
    [SerializeField] private UILabel _costLabel;
    [SerializeField] private UILabel _descriptionLabel;
    [SerializeField] private UILabel _bonusLabel;
    [SerializeField] private UISprite _logo;

    private IapProduct _product;

    #endregion // Variables

    #region Properties

    public IapProduct Product
    {
        get { return _product; }
        set 
        {
            _product = value;
            UpdateLabels();
        }
    }

	#endregion // Properties

    #region Private Methods

	private void UpdateLabels()
    {
        // A null product stands for the offerwall entry, so fixed localized keys replace the price
        // and quantity values.
        if (_product != null)
        {
            _quantityLabel.SetValue(_product.BaseQuantity + _product.BonusQuantity);
            _costLabel.SetValue(_product.Price);
            _descriptionLabel.SetFormat("iap_page_base_points", _product.BaseQuantity);
            if (_product.BonusQuantity > 0)
            {
                _bonusLabel.SetFormat("iap_page_bonus_points", _product.BonusQuantity);
            }
            else
            {
                _bonusLabel.SetFormat(string.Empty);
            }
        }
        else
        {
            _quantityLabel.SetFormat("iap_page_free_qp_title");
            _costLabel.SetFormat("iap_page_free_qp_cost");
            _descriptionLabel.SetFormat("iap_page_free_qp_description");
            _bonusLabel.SetFormat(string.Empty);
        }

        // Taking the smaller of the measured width and lineWidth keeps the offset within the
        // label's wrap width. For example, logo scale x 40 and label width 100 give an offset of
        // -30, so the logo lands at -32.5 and the label at -27.5, kPadding apart.
        float labelWidth = Mathf.Min(_quantityLabel.CalculatedWidth, _quantityLabel.lineWidth);
        Vector3 logoScale = _logo.transform.localScale;
        float offset = (logoScale.x - labelWidth) / 2.0f;
        _logo.transform.localPosition = _logo.transform.localPosition.ModifyX(offset - kPadding / 2.0f);
        _quantityLabel.transform.localPosition = _quantityLabel.transform.localPosition.ModifyX(offset + kPadding / 2.0f );
	}

    #endregion // Private Methods
}
