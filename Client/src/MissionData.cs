/*
 * Wraps one mission entry together with its resolved unit list. Most properties re-read the
 * dictionary on each access, while the mission result and unmet prerequisites are state set from
 * outside. UpdateUnmetPrereqs must be called with the completed mission ids for locking to reflect
 * progress. AiPlayer builds the opponent player from the army composition and the AI difficulty,
 * which it looks up through CampaignManager.
 */
using System;
using System.Collections.Generic;
using TickApi;

public class MissionData {

  private Dictionary<string, object> _data;

  private string[]              _units;

  private MissionResult         _missionResult;

  private string[]              _unmetPrereqs;

  public MissionData(Dictionary<string, object> data, string[] units) {
    _data = data;
    _units = units;
    // Until UpdateUnmetPrereqs runs, every prerequisite counts as unmet.
    _unmetPrereqs = Prerequisites;
  }

  public string MissionId { get { return Utility.GetValue<string>(_data, "mission_id", null); } }
  public AiData Ai { get {
    string aiDifficulty = Utility.GetValue<string>(_data, "ai_difficulty", null);
    // This needs CampaignManager.Instance and its Data set; the indexer throws
    // KeyNotFoundException for an unknown difficulty and ArgumentNullException when the key is
    // missing.
    return CampaignManager.Instance.Data.AiDictionary[aiDifficulty];
  } }
  public Dictionary<string, object> MissionDetails { get { return Utility.GetValue<Dictionary<string, object>>(_data, "details", null); } }
  public string OpponentName { get { return Utility.GetValue<string>(MissionDetails, "opponent_name", null); } }
  public int KillsRequired { get {
    Dictionary<string, object> gameMode = Utility.GetValue<Dictionary<string, object>>(_data, "game_mode", null);
    return Utility.GetValue<int>(gameMode, "kills_required", 0);
  } }
  public Dictionary<string, object>[] StarRewards { get { return Utility.GetValue<Dictionary<string, object>[]>(_data, "star_rewards", null); } }

  public string[] Prerequisites {
    get {
      object[] missionIds = Utility.GetValue<object[]>(_data, "prerequisites", null);
      string[] prereqs = null;
      if (missionIds != null) {
        // Each element is cast to string, so a non-string id throws InvalidCastException; a
        // missing key yields an empty array, never null.
        prereqs = Array.ConvertAll<object, string>(missionIds, (object obj) => (string)obj);
      } else {
        prereqs = new string[0];
      }
      return prereqs;
    }
  }

  public string[] ArmyComposition { get { return _units; } }
  /// <summary>
  /// With no result recorded, the mission reads as not completed, with 0 stars and a high score of
  /// 0.
  /// </summary>
  public bool Completed { get { return _missionResult != null && _missionResult.Completed; } }
  public int Stars { get { return (int)(_missionResult != null ? _missionResult.Stars : 0); } }
  public int HighScore { get { return (int)(_missionResult != null ? _missionResult.HighScore : 0); } }
  public string[] UnmetPrereqs { get { return _unmetPrereqs; } }

  /// <summary>
  /// Setting a result does not refresh the unmet prerequisites; that needs UpdateUnmetPrereqs.
  /// </summary>
  public MissionResult MissionResult { set { _missionResult = value; } }

  public string Map { get { return Utility.GetValue<string>(_data, "map", null); } }

  public void UpdateUnmetPrereqs(System.Collections.Generic.ICollection<string> completedMissionIds) {
    // Rebuilt from Prerequisites each call: prerequisites ["1", "2"] with completed {"1"} give
    // ["2"].
    _unmetPrereqs = Array.FindAll<string>(Prerequisites, (string prereq) => !completedMissionIds.Contains(prereq));
  }

  public TickShared.Player AiPlayer(uint id) {
    List<string> stringUnits = new List<string>(ArmyComposition);
    List<TickShared.StartingUnit> startingUnits = Utility.CreateStartingUnits(stringUnits, null);
    
    TickShared.Player defaultPlayer = MainGameSceneInfo.CreatePlayer(id, OpponentName, startingUnits, true);

    // This replaces any existing weight list; each read of Ai repeats the difficulty lookup.
    defaultPlayer.AiSetting.ActionWeights = new System.Collections.Generic.List<uint>();
    foreach (int actionWeight in Ai.ActionWeights) {
      defaultPlayer.AiSetting.ActionWeights.Add((uint)actionWeight);
    }

    defaultPlayer.AiSetting.MinDelay = (uint)Ai.MinDelay;
    defaultPlayer.AiSetting.MaxDelay = (uint)Ai.MaxDelay;

    return defaultPlayer;
  }
}
