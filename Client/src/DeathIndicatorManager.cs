using System.Collections;
using TickShared;
using UnityEngine;

/// <summary>
/// Sends a soul trail from a dying unit toward the opposing score icon and shows score changes once
/// the trail has arrived.
/// </summary>
public class DeathIndicatorManager : MonoBehaviour
{
    const float kDefaultSoulTrailDuration = 2f;

    protected virtual void Start()
    {
        GameModel.Instance.UnitDied += HandleUnitDied;
        GameModel.Instance.TeamScoreChanged += HandleTeamScoreChanged;
    }

    protected virtual void OnDestroy()
    {
        GameModel.Instance.UnitDied -= HandleUnitDied;
        GameModel.Instance.TeamScoreChanged -= HandleTeamScoreChanged;
    }

    private void HandleUnitDied(Attributes unit)
    {
        // Don't display souls for units that didn't exist at the start of the match
        if (unit.UnitId >= SceneManager.MainGameInfo.SelfArmy.Count)
        {
            return;
        }

        // The soul goes to the opposing side, so a local player's unit feeds the opponent's icon.
        int destinationPlayerID = (unit.PlayerId == SceneManager.MainGameInfo.PlayerId ? SceneManager.MainGameInfo.OpponentId : SceneManager.MainGameInfo.PlayerId);

        // Create soul trail only for units that are on screen
        if (Coords.IsWorldOnScreen(unit.transform.position))
        {
            Vector3 unitPosition = (Vector3)Coords.WorldToUi(unit.transform.position);
            Transform matchScoreIconTransform = MainGameTopBar.SoulTrailEntryForTeam(destinationPlayerID).transform;
            //Bring soul trail destination forward so that it will be drawn at the same time as the player's name/score icons.
            Vector3 zForwardOffset = matchScoreIconTransform.localPosition;
            // One unit nearer the camera in the parent's local space, so the trail draws with the
            // score icons.
            zForwardOffset.z -= 1;
            Vector3 unitSoulMeetPoint = matchScoreIconTransform.parent.TransformPoint(zForwardOffset);

            SoulTrail.CreateSoulTrail(
                unitPosition,
                unitSoulMeetPoint,
                kDefaultSoulTrailDuration);
        }
    }

    private void HandleTeamScoreChanged(TeamScored update)
    {
        // Delay equals the trail duration, so the score updates as the trail lands, even for
        // off-screen deaths with no trail.
        StartCoroutine(ChangeScoreAfterDelay(kDefaultSoulTrailDuration, update));
    }

    private IEnumerator ChangeScoreAfterDelay(float delaySeconds, TeamScored update)
    {
        yield return new WaitForSeconds(delaySeconds);
        MainGameTopBar.ChangeScore(update.TeamId, update.TeamScore, update.MaxScore);
    }
}
