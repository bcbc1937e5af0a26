/*
 * Fills one currency's cost box on the buy page, either BP or QP as set by the serialized
 * _currencyType. SetContent shows the current balance, the deducted cost and the resulting balance
 * in the right column. It also switches the buy button between normal and disabled sprites
 * depending on whether the balance stays at or above zero.
 */
using UnityEngine;

public class StoreBuyItemCostBox : MonoBehaviour
{
    #region Constants

    private const string kRedColor = "[F23850]";

    #endregion // Constants

    public enum Type
    {
        BP,
        QP,
    }

    #region Variables
    [SerializeField] private UILabel _mainLabel;
    [SerializeField] private UILabel _leftColumnLabel;
    [SerializeField] private UILabel _rightColumnLabel;
    [SerializeField] private UIImageButton _buyButton;
    [SerializeField] private UILabel _buyButtonLabel;
    [SerializeField] private Type _currencyType;

    #endregion // Variables

    #region Properties
    public GameObject BuyButton { get { return _buyButton.gameObject; } }
    #endregion // Properties

	#region Public

    public void SetContent(string mainText, string buttonText, int current, int cost)
    {
        _mainLabel.SetFormat(mainText, _currencyType == Type.BP ? "battle_points" : "quark_points");
        _leftColumnLabel.SetFormat("unit_page_upgrade_headers", _currencyType.ToString());
        // For example, current 100 and cost 150 give delta -150 and total -50. The text becomes
        // "100\n-150\n\n" followed by kRedColor, -50 and "[-]", and the button gets the disabled
        // sprites. A total of exactly 0 still counts as enough.
        int delta = -cost;
        int total = current + delta;
        bool bIsEnough = total >= 0;
        _rightColumnLabel.SetFormat("{0}\n{1}\n\n{2}{3}{4}", current, delta,
            bIsEnough ? string.Empty : kRedColor, total, bIsEnough ? string.Empty : "[-]");
        _buyButtonLabel.SetFormat(buttonText);

        if (bIsEnough)
        {
            Utility.UpdateUIImageButton(_buyButton, "button_confirm", "button_confirm", "button_confirm_d");
        }
        else
        {
            Utility.UpdateUIImageButton(_buyButton, "button_confirm_disabled", "button_confirm_disabled", "button_confirm_disabled");
        }
    }
    #endregion Public
}
