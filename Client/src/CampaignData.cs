/*
 * Builds a campaign model from a parsed dictionary in one constructor pass. Army compositions are
 * read first into a temporary name-to-units map, because each mission is built with its units
 * resolved from that map. AI difficulties and the PvP and PvE lock mission ids come next. After
 * construction only CompletedMissionIds does any work; it reads the completion state that each
 * mission holds.
 */
using System.Collections.Generic;

public class CampaignData {

	private Dictionary<string, object>  _data;

	private Dictionary<string, AiData>	_aiDictionary;
	private List<MissionData>			_missions;
	
	private string						_pvpLockMissionId;
	private string						_pveLockMissionId;

	public CampaignData(Dictionary<string, object> data) {
		_data = data;

		// Get the army_comps
		Dictionary<string, string[]> armyComps = new Dictionary<string, string[]>();
		Dictionary<string, object>[] armyCompsArray = Utility.GetValue<Dictionary<string, object>[]>(_data, "army_comps", null);
		if (armyCompsArray != null) {
			foreach (Dictionary<string, object> armyComp in armyCompsArray) {
				string name = Utility.GetValue<string>(armyComp, "army_comp", null);
				string[] units = Utility.GetValue<string[]>(armyComp, "units", null);
				if (name != null && units != null) {
					// Dictionary.Add throws ArgumentException if two army compositions share a
					// name.
					armyComps.Add(name, units);
				}
			}
		}

		// Get the missions
		Dictionary<string, object>[] missionsArray = Utility.GetValue<Dictionary<string, object>[]>(_data, "missions", null);
		_missions = new List<MissionData>();
		if (missionsArray != null) {
			foreach (Dictionary<string, object> mission in missionsArray) {
				string armyCompName = Utility.GetValue<string>(mission, "army_comp", null);
				string[] armyComp;
				// A mission whose army_comp is missing or names no known composition is dropped,
				// so Missions can be shorter than the source missions array.
				if (armyCompName != null && armyComps.TryGetValue(armyCompName, out armyComp) && armyComp != null) {
					_missions.Add(new MissionData(mission, armyComp));
				}
			}
		}

		// Get ai_difficulties
		Dictionary<string, object>[] aiArray = Utility.GetValue<Dictionary<string, object>[]>(_data, "ai_difficulties", null);
		_aiDictionary = new Dictionary<string, AiData>();
		if (aiArray != null) {
			foreach (Dictionary<string, object> ai in aiArray) {
				string name = Utility.GetValue<string>(ai, "ai_difficulty", null);
				AiData aiData = new AiData(ai);
				// Add throws ArgumentNullException when an entry has no ai_difficulty, and
				// ArgumentException on a repeated difficulty name.
				_aiDictionary.Add(name, aiData);
			}
		}

		// Get locks
		Dictionary<string, object> lockObject = Utility.GetValue<Dictionary<string, object>>(_data, "lock", null);
		// Without a lock object both ids stay null; the defaults "3" and "5" apply only when the
		// object exists but lacks a key.
		if (lockObject != null) {
			_pvpLockMissionId = Utility.GetValue<string>(lockObject, "pvp_lock", "3");
			_pveLockMissionId = Utility.GetValue<string>(lockObject, "pve_lock", "5");
		}

	}

	public Dictionary<string, AiData> AiDictionary { get { return _aiDictionary; } }
	public List<MissionData> Missions { get { return _missions; } }

	public string PvpLockMissionId { get { return _pvpLockMissionId; } }
	public string PveLockMissionId { get { return _pveLockMissionId; } }

	public List<string> CompletedMissionIds {
		get {
			// Rebuilt on every read, in Missions order; for example, missions "1", "2" and "3"
			// with only "1" and "3" completed give ["1", "3"].
			return _missions.FindAll((MissionData mission) => mission.Completed).ConvertAll((MissionData mission) => mission.MissionId);
		}
	}

}
