/*
 * Shows details of the selected gem in a single panel reached through a static instance set in
 * Awake: with null it hides the image and shows placeholder texts, otherwise it shows the image,
 * name, prefix and suffix effect descriptions on two coloured lines, price and type name.
 */
using UnityEngine;

public class EquipTabGemFocus : MonoBehaviour
{
	private static EquipTabGemFocus _instance;

	#pragma warning disable 109
	[SerializeField] private UILabel _effectLabel;
	[SerializeField] private GemImage _gemImage;
	[SerializeField] private UILabel _titleLabel;
	[SerializeField] private UILabel _worthLabel;
	[SerializeField] private UILabel _rarityLabel;
	#pragma warning restore 109
	
	public static void DisplayForGem(TickApi.Gem gem)
	{
		if (gem == null) {
			_instance._gemImage.gameObject.SetActive(false);
			_instance._titleLabel.SetFormat("gem_page_no_gem_selected");
			_instance._effectLabel.SetFormat("no_numeric_value");
			_instance._worthLabel.SetFormat("gem_page_worth", "[ep_icon]", "no_numeric_value");
			_instance._rarityLabel.SetFormat(string.Empty);
		} else {
			_instance._gemImage.gameObject.SetActive(true);
			_instance._gemImage.Set(gem);
			_instance._titleLabel.SetFormat(GemData.GetNameOfGem(gem));
			_instance._effectLabel.SetFormat("[83ff4d]{0}\n{1}",
				GemData.GetAttributeOfGem(gem, "prefix").Description(gem.Type),
				GemData.GetAttributeOfGem(gem, "suffix").Description(gem.Type));
			_instance._worthLabel.SetFormat("gem_page_worth", "[ep_icon]", GemData.GetPriceOfGem(gem));
			_instance._rarityLabel.SetFormat(GemData.GetTypeOfGem(gem).Name);
		}
	}

	protected virtual void Awake()
	{
		_instance = this;
	}
}
