/*
 * Uses the position-based tint, except that the character currently selected in the UI gets no
 * tint at all.
 */
using UnityEngine;

public class CharacterTinter : PositionBasedRecursiveTinter
{
  protected override float TintAmount()
    {
        // Don't tint selected character.
        if(GameModel.Instance != null && GameModel.Instance.UIController.SelectedCharacter == gameObject)
        {
            return 0;
        }

        return base.TintAmount();
    }
}
