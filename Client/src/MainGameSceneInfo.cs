/*
 * Describes one match setup: the two players, the map, the game type and the settings derived from
 * them. The constructor fixes the countdown, the minimum-load-time flag and the random seed from
 * the game type. The getters derive ids, armies and mode flags from the stored players and
 * GameType.
 */
using System.Collections.Generic;
using TickShared;
using UnityEngine;

public class MainGameSceneInfo
{
    public enum Type
    {
        Battle,
        AiBattle,
        TutorialBattle,
        CampaignTutorial,
        AiVersusAi,
        TutorialCinematic
    }

    private const int kDefaultSinglePlayerCountDown = 11;

    public string MapId;
    public Type GameType;
    public bool IsDebugMode;
    public bool IsTutorialRematch;
    public int SinglePlayerRandomSeed;
    public int OfflineCountdownSeconds;
    public bool UseMinimumLoadTime;

    private Player _player;

    public Player Player
    {
        get { return _player; }
    }

    public int PlayerId
    {
        // Falls back to id 1 when there is no player, just as OpponentId falls back to 2.
        get { return _player != null ? _player.Id : 1; }
    }

    public List<StartingUnit> SelfArmy
    {
        get
        {
            return _player.Units;
        }
    }

    private Player _opponent;

    public Player Opponent
    {
        get { return _opponent; }
    }

    public int OpponentId
    {
        get { return _opponent != null ? _opponent.Id : 2; }
    }

    public string OpponentUsername
    {
        get
        {
            return _opponent != null ? _opponent.Name : string.Empty;
        }
    }

    public List<StartingUnit> OpponentArmy
    {
        get
        {
            return _opponent.Units;
        }
    }

    /// <summary>
    /// Every type other than Battle counts as offline, and debug mode makes Battle offline too.
    /// </summary>
    public bool IsOffline
    {
        get { return GameType != Type.Battle || IsDebugMode; }
    }

    public bool IsBattle
    {
        get { return GameType == Type.Battle || GameType == Type.AiBattle; }
    }

    public float SecondsPerTick
    {
        get
        {
            if (IsDebugMode)
            {
                return Preferences.DebugSecondsPerTick;
            }
            return TimeManager.kDefaultSecondsPerTick;
        }
    }

    public int KillsToWin;

    public bool IsTutorial
    {
        get { return GameType == Type.TutorialBattle || GameType == Type.CampaignTutorial; }
    }

    public MainGameSceneInfo(Player player, Player opponent, string mapName, Type gameType, int killsToWin, bool tutorialRematch = false)
    {
        _player = player;
        _opponent = opponent;
        MapId = mapName;
        GameType = gameType;
        KillsToWin = killsToWin;
        IsTutorialRematch = tutorialRematch;

        // Battle and AiBattle get an 11-second countdown; every other type gets -1.
        OfflineCountdownSeconds = IsBattle ? kDefaultSinglePlayerCountDown : -1;
        // Tutorials skip the minimum load time.
        UseMinimumLoadTime = !IsTutorial;
        // Seconds since startup, truncated, so two matches created within the same second share a
        // seed.
        SinglePlayerRandomSeed = (int)Time.time;
    }

    /// <summary>
    /// Builds a Player record, and for AI players also attaches an AiSetting with fixed weights and
    /// delays.
    /// </summary>
    public static Player CreatePlayer(uint id, string name, List<StartingUnit> army, bool isAi = false)
    {
        Player player = new Player();
        player.Id = (int)id;
        player.Name = name;
        player.Units = army;

        if (isAi)
        {
            player.AiSetting = new AiSetting();
            player.AiSetting.ActionWeights = new List<uint> { 100, 0, 0 };
            player.AiSetting.MinDelay = 300;
            player.AiSetting.MaxDelay = 700;
        }
        return player;
    }

    /// <summary>
    /// Returns two teams with one player each, the local player's team first.
    /// </summary>
    public List<Team> CreateSinglePlayerTeams()
    {
        var team1 = new Team();
        var team2 = new Team();

        team1.Players = new List<Player> { _player };
        team2.Players = new List<Player> { _opponent };

        return new List<Team>() { team1, team2 };
    }
}
