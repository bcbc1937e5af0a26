using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Lays out up to one image per gem in a row, either centered or starting at zero. Both ShowForUnit
/// overloads hide everything when there are no gems and otherwise turn on the background and lay
/// the gems out. The Unit overload looks gems up through GemData. The StartingUnit overload
/// converts the shared gems it already holds.
/// </summary>
public class SmallGemDisplay : GemDisplay
{
    [SerializeField] private GemImage[] _gemImages = null;
    [SerializeField] private GameObject _background = null;
    [SerializeField] private bool _useLargeSpacing = false;
    [SerializeField] private bool _leftJustified = false;

    private static float _largeGemSpacing = 120.0f;
    /// <summary>
    /// Gap between gem centers in the default layout: 26 on mobile and 13 otherwise.
    /// </summary>
    private static float _smallGemSpacing
    {
        get { return UI.IsForMobile ? 26.0f : 13.0f; }
    }

    private void Hide()
    {
        if (_background != null)
        {
            _background.SetActive(false);
        }
        foreach (GemImage gemImage in _gemImages)
        {
            gemImage.gameObject.SetActive(false);
        }
    }

    private void ShowGems(List<TickApi.Gem> gems)
    {
        float spacing = _useLargeSpacing ? _largeGemSpacing : _smallGemSpacing;

        for (int i = 0; i < _gemImages.Length; ++i)
        {
            GemImage gemImage = _gemImages[i];
            // Images beyond the gem count are hidden, and gems beyond the image count are not
            // shown.
            bool gemExists = gems.Count > i;
            gemImage.gameObject.SetActive(gemExists);

            if (gemExists)
            {
                gemImage.Set(gems[i]);

                // Centering starts at -(n-1)*spacing/2, so 3 gems at spacing 13 sit at -13, 0 and
                // 13. Left justified, they sit at 0, 13 and 26. Only X is changed.
                float startingXOffset = _leftJustified ? 0f : (gems.Count - 1) * -spacing / 2;

                gemImage.transform.localPosition = Vector3Utility.ModifyX(gemImage.transform.localPosition, startingXOffset + spacing * i);
            }
        }
    }

    public override void ShowForUnit(Unit unit)
    {
        // Any missing link or an empty id list hides the display.
        if (unit == null || unit.ServerUnit == null || unit.ServerUnit.GemIds == null || unit.ServerUnit.GemIds.Count == 0)
        {
            Hide();
            return;
        }

        if (_background != null)
        {
            _background.SetActive(true);
        }

        var gems = GemData.GetGemsForUnit(unit);
        ShowGems(gems);
    }

    // Eventually we will phase out the other ShowForUnit, since game state
    // should always be communicated via StartingUnits.
    public override void ShowForUnit(TickShared.StartingUnit startingUnit)
    {
        if (startingUnit == null || startingUnit.Gems == null || startingUnit.Gems.Count == 0)
        {
            Hide();
            return;
        }

        if (_background != null)
        {
            _background.SetActive(true);
        }

        var gems = startingUnit.Gems.ConvertAll<TickApi.Gem>( (TickShared.Gem sharedGem) => { return GemData.ConvertSharedGemToApiGem(sharedGem); } );
        ShowGems(gems);
    }
}
