/*
 * Wraps one AI difficulty entry from the campaign data and reads each setting from the dictionary
 * on every property access, passing null or 0 as the default to Utility.GetValue.
 */
using System.Collections.Generic;

public class AiData {

	private Dictionary<string, object> _data;

	/// <summary>
	/// Keeps a reference to the caller's dictionary, so any later change to it shows up in these
	/// properties.
	/// </summary>
	public AiData(Dictionary<string, object> data) {
		_data = data;
	}

	public string AiName { get { return Utility.GetValue<string>(_data, "ai_name", null); } }
	public int MinDelay { get { return Utility.GetValue<int>(_data, "min_delay", 0); } }
	public int MaxDelay { get { return Utility.GetValue<int>(_data, "max_delay", 0); } }
	public int[] ActionWeights { get { return Utility.GetValue<int[]>(_data, "action_weights", null); } }
	public int MinElo { get { return Utility.GetValue<int>(_data, "min_elo", 0); } }
	public int MaxElo { get { return Utility.GetValue<int>(_data, "max_elo", 0); } }

}
