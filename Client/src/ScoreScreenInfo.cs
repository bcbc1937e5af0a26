/*
 * Plain data holder for one match's score screen: the server's recorded match response, player and
 * opponent statistics, reward changes, and the player whose units the screen displays.
 */
using UnityEngine;

public class ScoreScreenInfo {
    public TickApi.MatchRecordedResponse MatchRecordedResponse;
    public MainGameSceneInfo MainGameSceneInfo;
    public string OpponentUsername;
    public int BpChange;
    public int QpChange;
    public float MatchDuration;
    public float DamageDealt;
    public float OpponentDamageDealt;
    public float DamageReceived;
    public float OpponentDamageReceived;
    public float TicksSpent;
    public float OpponentTicksSpent;
    public string MostUsedUnit;
    public string OpponentMostUsedUnit;
    public int Stars;
    public int UnitsKilled;
    public int UnitsLost;
    public TickShared.Player Player;
    public int TpChange;
}
