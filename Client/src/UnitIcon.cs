/*
 * Shows a unit's image, display name and tier, using the mobile image size on mobile and the deck
 * size elsewhere.
 */
using UnityEngine;
using TickApi;
using TickShared;

public class UnitIcon : MonoBehaviour
{
  [SerializeField] private UnitImage _image;
  [SerializeField] private UILabel _label;

  [SerializeField] private TierSprite _tier;

  public void ChangeToUnit(TickShared.ClientUnitStats unit)
  {
    _image.ChangeToUnit(unit, UI.IsForMobile ? UnitImage.Size.ark_unit : UnitImage.Size.deck_neutral);

    _label.SetFormat(Unit.GetDisplayName(unit));
    _tier.ChangeToUnit(unit);
  }
}
