/*
 * Read-only view over one news entry of the decoded config JSON that re-reads each key on every
 * access. Action builds a LobbyAction from the top-level action_type and action_attribute fields,
 * and Timestamp reformats created_at as a long date.
 */
using System;
using System.Collections.Generic;

public class LobbyNewsData
{
	private Dictionary<string, object> _data;

	public LobbyNewsData(Dictionary<string, object> data)
	{
		_data = data;
	}

	public string Title
	{
		get { return Utility.GetValue<string>(_data, "title"); }
	}
	
	public string Subtitle
	{
		get { return Utility.GetValue<string>(_data, "subtitle"); }
	}

	public string IconType
	{
		get { return Utility.GetValue<string>(_data, "icon_type"); }
	}

	public LobbyAction Action
	{
		get { return new LobbyAction(_actionType, _actionAttribute); }
	}

	private LobbyAction.Action _actionType
	{
		get
		{
			string actionType = Utility.GetValue<string>(_data, "action_type");
			// Enum.Parse throws when action_type is not an Action member name, and that happens
			// when Action is read.
			return (LobbyAction.Action)Enum.Parse(typeof(LobbyAction.Action), actionType);
		}
	}

	private string _actionAttribute
	{
		get { return Utility.GetValue<string>(_data, "action_attribute"); }
	}

	public string Timestamp
	{
		// Parsing and formatting both use the current culture, so the month name follows the
		// device locale.
		get { return DateTime.Parse(Utility.GetValue<string>(_data, "created_at")).ToString("MMMM dd, yyyy"); }
	}
}
