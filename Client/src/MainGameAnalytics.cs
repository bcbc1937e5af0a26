/*
 * Collects per-match combat statistics in static fields while an instance of this component is
 * alive, then turns them into score-screen data and analytics events. Awake clears the statics and
 * Start subscribes to GameModel unit events. The handlers then add up damage, energy spent per
 * unit slot and idle pings until OnDestroy unsubscribes. CreateScoreScreenInfo copies these totals
 * into a ScoreScreenInfo. SendStats later reads the MainGameSceneInfo back from
 * SceneManager.ArmyManagementInfo.ScoreScreenInfo, so that score screen info must already be
 * stored there. Because all state is static, a new instance's Awake wipes the previous match's
 * numbers.
 */
using UnityEngine;
using TickShared;
using System.Collections.Generic;

public class MainGameAnalytics : MonoBehaviour
{
    /// <summary>
    /// Sent as the "mode" value for PvP matches only.
    /// </summary>
    public const string kDeathmatchAnalyticsMode = "deathmatch 10:10";

    /// <summary>
    /// Both totals come from negative health deltas: DamageDealt from enemy units and
    /// DamageReceived from player-controlled units, each stored as a positive amount.
    /// </summary>
    public static float DamageDealt;
    public static float DamageReceived;
    /// <summary>
    /// These per-slot arrays are indexed by the unit's UnitId, and Reset sizes each one to six. The
    /// handlers ignore ids outside the array bounds, set names on spawn and grow tick totals by the
    /// energy each unit spends.
    /// </summary>
    public static string[] UnitNames;
    public static string[] OpponentUnitNames;
    public static float[] UnitTicksSpent;
    public static float[] OpponentUnitTicksSpent;
    /// <summary>
    /// Counts UnitIdle events for player-controlled units only.
    /// </summary>
    public static int IdlePings;

    /// <summary>
    /// Sums every player slot; reading it before Reset has allocated the array throws a
    /// NullReferenceException.
    /// </summary>
    public static float TotalTicksSpent
    {
        get
        {
            float total = 0;
            foreach(float t in UnitTicksSpent)
            {
                total += t;
            }
            return total;
        }
    }

    public static float OpponentTotalTicksSpent
    {
        get
        {
            float total = 0;
            foreach(float t in OpponentUnitTicksSpent)
            {
                total += t;
            }
            return total;
        }
    }

    /// <summary>
    /// Picks the slot with the largest tick total, and the strict comparison keeps the lowest index
    /// on ties, so {3, 7, 7, 0, 0, 0} yields slot 1. If nothing was spent it returns slot 0's name,
    /// which stays null when no unit spawned there.
    /// </summary>
    public static string MostUsedUnit
    {
        get
        {
            int maxIndex = 0;
            float max = UnitTicksSpent[0];
            for(int i = 1; i < 6; ++i)
            {
                if(UnitTicksSpent[i] > max)
                {
                    maxIndex = i;
                    max = UnitTicksSpent[i];
                }
            }
            return UnitNames[maxIndex];
        }
    }

    /// <summary>
    /// Same selection as MostUsedUnit, applied to the opponent arrays.
    /// </summary>
    public static string OpponentMostUsedUnit
    {
        get
        {
            int maxIndex = 0;
            float max = OpponentUnitTicksSpent[0];
            for(int i = 1; i < 6; ++i)
            {
                if(OpponentUnitTicksSpent[i] > max)
                {
                    maxIndex = i;
                    max = OpponentUnitTicksSpent[i];
                }
            }
            return OpponentUnitNames[maxIndex];
        }
    }
    
    /// <summary>
    /// Allocates fresh six-slot arrays instead of clearing the old ones, so any reference taken
    /// earlier to the old arrays keeps the earlier values.
    /// </summary>
    public static void Reset()
    {
        UnitNames = new string[6];
        OpponentUnitNames = new string[6];
        UnitTicksSpent = new float[6];
        OpponentUnitTicksSpent = new float[6];
        DamageDealt = 0;
        DamageReceived = 0;
        IdlePings = 0;
    }

    /// <summary>
    /// Builds the score screen payload from the current static totals and the scene info in
    /// SceneManager.MainGameInfo. The opponent damage fields mirror the local ones (what we dealt,
    /// they received). Kills and losses come from the team scores for the player and opponent ids.
    /// </summary>
    public static ScoreScreenInfo CreateScoreScreenInfo(TickApi.MatchRecordedResponse matchRecordedResponse, int bpChange, int qpChange, int stars = 0, int tpChange = 0)
    {
        MainGameSceneInfo gameInfo = SceneManager.MainGameInfo;

        return new ScoreScreenInfo()
        {
            MatchRecordedResponse = matchRecordedResponse,
            MainGameSceneInfo = gameInfo,
            OpponentUsername = gameInfo.OpponentUsername,
            MatchDuration = GameModel.Instance != null ? GameModel.Instance.GameDuration : 0,
            DamageDealt = DamageDealt,
            OpponentDamageReceived = DamageDealt,
            DamageReceived = DamageReceived,
            OpponentDamageDealt = DamageReceived,
            TicksSpent = TotalTicksSpent,
            OpponentTicksSpent = OpponentTotalTicksSpent,
            MostUsedUnit = MostUsedUnit,
            OpponentMostUsedUnit = OpponentMostUsedUnit,
            BpChange = bpChange,
            QpChange = qpChange,
            Stars = stars,
            UnitsKilled = GameModel.Instance.ScoreForTeam(gameInfo.PlayerId),
            UnitsLost = GameModel.Instance.ScoreForTeam(gameInfo.OpponentId),
            Player = gameInfo.Player,
            TpChange = tpChange
        };
    }

    /// <summary>
    /// Reports a finished match by building a key/value dictionary, adding mode-specific entries,
    /// updating local preference counters and sending one named analytics event. For match types
    /// other than PvP, PvE and Campaign, eventName stays null and no event is sent, but the version
    /// win counter and video metadata still update.
    /// </summary>
    public static void SendStats(TickApi.MatchRecordedResponse frame, MatchManager.MatchType matchType, int xpEarned)
    {
        MainGameSceneInfo gameInfo = SceneManager.ArmyManagementInfo.ScoreScreenInfo.MainGameSceneInfo;
        Dictionary<string, object> matchData = new Dictionary<string, object>();

        // Stays null for any result other than Win, Loss or Draw, and win_loss is then recorded as
        // null.
        string result = null;
        switch (frame.Result)
        {
            case TickApi.MatchRecordedResponse.ResultEnum.Win:
                result = "win";
                break;
            case TickApi.MatchRecordedResponse.ResultEnum.Loss:
                result = "loss";
                break;
            case TickApi.MatchRecordedResponse.ResultEnum.Draw:
                result = "draw";
                break;
        }
        matchData["army_comp"] = Utility.ConvertToDisplayNames(gameInfo.SelfArmy);
        matchData["win_loss"] = result;
        matchData["bp_earned"] = frame.Award;
        matchData["units_killed"] = GameModel.Instance.ScoreForTeam(gameInfo.PlayerId);
        matchData["units_lost"] = GameModel.Instance.ScoreForTeam(gameInfo.OpponentId);
        matchData["duration"] = Mathf.RoundToInt(GameModel.Instance.GameDuration);
        matchData["ticks_spent"] = MainGameAnalytics.TotalTicksSpent;
        matchData["map"] = gameInfo.MapId;
        matchData["champ_xp_earned"] = xpEarned;

        string eventName = null;
        switch (matchType)
        {
            case MatchManager.MatchType.PvP:
                matchData["mode"] = kDeathmatchAnalyticsMode;
                matchData["opponent"] = gameInfo.OpponentUsername;
                matchData["opponent_army"] = Utility.ConvertToDisplayNames(gameInfo.OpponentArmy);
                matchData["tourney_points"] = frame.TpEarned;
                eventName = "Play: PvP End";
                Analytics.IncrementProfileProperty("PvP Games", 1);
                // Only PvP keeps a local win/loss/draw record; PvE and Campaign just increment
                // PveGamesCount.
                switch (frame.Result)
                {
                    case TickApi.MatchRecordedResponse.ResultEnum.Win:
                        Preferences.PvPWins++;
                        break;
                    case TickApi.MatchRecordedResponse.ResultEnum.Loss:
                        Preferences.PvPLosses++;
                        break;
                    case TickApi.MatchRecordedResponse.ResultEnum.Draw:
                        Preferences.PvPDraws++;
                        break;
                }
                break;
            case MatchManager.MatchType.PvE:
                matchData["ai_army"] = Utility.ConvertToDisplayNames(gameInfo.OpponentArmy);
                eventName = "Play: PvE End";
                Preferences.PveGamesCount++;
                Analytics.IncrementProfileProperty("PvE Games", 1);
                break;
            case MatchManager.MatchType.Campaign:
                matchData["level"] = MatchManager.MissionId;
                // Campaign mission fields are added only when the server response carries a
                // mission result.
                if (frame.MissionResult != null)
                {
                    matchData["completed"] = frame.MissionResult.Completed;
                    matchData["stars"] = frame.MissionResult.Stars;
                    matchData["high_score"] = frame.MissionResult.HighScore;
                }
                eventName = "Play: Level End";
                Preferences.PveGamesCount++;
                Analytics.IncrementProfileProperty("PvE Games", 1);
                break;
        }

        // Counted for every match type, apart from the switch above.
        if (frame.Result == TickApi.MatchRecordedResponse.ResultEnum.Win)
        {
            Preferences.VersionVictoryCount++;
        }

        if (SupportedDevices.IsKamcordEnabled())
        {
            Kamcord.SetVideoMetadata(matchData);
        }
        if (eventName != null)
        {
            Analytics.SendEvent(eventName, matchData);
        }
    }

    /// <summary>
    /// Reset runs in Awake so the arrays exist before Start subscribes and any unit event arrives.
    /// </summary>
    protected virtual void Awake()
    {
        Reset();
    }

    protected virtual void Start()
    {
        GameModel.Instance.UnitSpawned += HandleUnitSpawned;
        GameModel.Instance.UnitHealthChanged += HandleUnitHealthChanged;
        GameModel.Instance.UnitEnergyChanged += HandleUnitEnergyChanged;
        GameModel.Instance.UnitIdle += HandleUnitIdle;
    }

    /// <summary>
    /// Removes the same handlers so the static totals stop changing once this object is destroyed.
    /// </summary>
    protected virtual void OnDestroy()
    {
        GameModel.Instance.UnitSpawned -= HandleUnitSpawned;
        GameModel.Instance.UnitHealthChanged -= HandleUnitHealthChanged;
        GameModel.Instance.UnitEnergyChanged -= HandleUnitEnergyChanged;        
        GameModel.Instance.UnitIdle -= HandleUnitIdle;
    }

    /// <summary>
    /// Records the slot's unit name and zeroes its tick total, so a unit that spawns again in a
    /// slot restarts its count.
    /// </summary>
    private void HandleUnitSpawned(Attributes unit)
    {
        if (unit.IsPlayerControlled())
        {
            if (unit.UnitId >= 0 && unit.UnitId < UnitNames.Length)
            {
                UnitNames[unit.UnitId] = unit.ClientStats.TickObjectName;
                UnitTicksSpent[unit.UnitId] = 0;
            }
        }
        else if (unit.IsEnemy() && unit.UnitId >= 0 && unit.UnitId < OpponentUnitNames.Length)
        {
            OpponentUnitNames[unit.UnitId] = unit.ClientStats.TickObjectName;
            OpponentUnitTicksSpent[unit.UnitId] = 0;
        }
    }

    private void HandleUnitHealthChanged(Attributes unit, float delta, float newValue)
    {
        // Healing (a positive delta) is ignored; a delta of -12 adds 12 to that side's total.
        if (delta < 0) // Unit damaged
        {
            if (unit.IsPlayerControlled())
            {
                DamageReceived += -delta;
            }
            else if (unit.IsEnemy())
            {
                DamageDealt += -delta;
            }
        }
    }

    private void HandleUnitEnergyChanged(Attributes unit, float delta, float newValue)
    {
        // Energy spent is what these stats call ticks: a delta of -3 on player slot 2 adds 3 to
        // UnitTicksSpent[2].
        if (delta < 0) // Unit spent energy
        {
            if (unit.IsPlayerControlled())
            {
                if (unit.UnitId >= 0 && unit.UnitId < UnitTicksSpent.Length)
                {
                    UnitTicksSpent[unit.UnitId] += -delta;
                }
            }
            else if (unit.IsEnemy() && unit.UnitId >= 0 && unit.UnitId < OpponentUnitTicksSpent.Length)
            {
                OpponentUnitTicksSpent[unit.UnitId] += -delta;
            }

        }
    }

    private void HandleUnitIdle(Attributes unit)
    {
        if (unit.IsPlayerControlled())
        {
            ++IdlePings;
        }
    }
}
