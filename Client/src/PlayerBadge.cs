/*
 * Picks the rank badge sprite from the player's PvP Elo and updates it whenever the Elo changes.
 */
using UnityEngine;

public class PlayerBadge : MonoBehaviour
{
  /// <summary>
  /// Thresholds are ordered from highest to lowest, and GetDivision takes the first one the Elo
  /// reaches.
  /// </summary>
  private static readonly Pair<string, int>[] kDivisions =
    new Pair<string, int>[]
    {
      new Pair<string, int>("platinum", 1800),
      new Pair<string, int>("gold", 1500),
      new Pair<string, int>("silver", 1200),
      new Pair<string, int>("bronze", 0),
    };

  public static string GetDivision()
  {
    foreach (Pair<string, int> pair in kDivisions)
    {
      // For example, an Elo of 1650 fails 1800 and passes 1500, giving "gold". Only a negative Elo
      // reaches the error below.
      if (Preferences.PvpElo >= pair.Second)
      {
        return pair.First;
      }
    }

    Debug.LogError("Invalid ELO ranking");
    return string.Empty;
  }

  public void Refresh()
  {
    UISprite myBadge = GetComponent<UISprite>();
    myBadge.spriteName = "rank_badge_" + GetDivision();
  }

  protected virtual void Start()
  {
    Preferences.PvpEloChanged += HandlePvpEloChanged;
    HandlePvpEloChanged(Preferences.PvpElo);
  }

  protected virtual void OnDestroy()
  {
    Preferences.PvpEloChanged -= HandlePvpEloChanged;
  }

  private void HandlePvpEloChanged(int newValue)
  {
    Refresh();
  }
}
