/*
 * Read-only view over one banner entry of the decoded config JSON. Every property looks its key up
 * again on each access, and the button fields come from a nested button dictionary that becomes a
 * new LobbyAction each time ButtonAction is read.
 */
using System;
using System.Collections.Generic;

public class LobbyBannerData
{
	private Dictionary<string, object> _data;

	public LobbyBannerData(Dictionary<string, object> data)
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

	public string ImageUrl
	{
		get { return Utility.GetValue<string>(_data, "image_url"); }
	}

	public string ButtonText
	{
		get { return Utility.GetValue<string>(_button, "text"); }
	}

	public LobbyAction ButtonAction
	{
		get { return new LobbyAction(_buttonActionType, _buttonActionAttribute); }
	}

	private LobbyAction.Action _buttonActionType
	{
		get
		{
			string actionType = Utility.GetValue<string>(_button, "action_type");
			// Enum.Parse throws when the string is not an Action member name, so a bad action_type
			// shows up only when ButtonAction is read, not when the banner is built.
			return (LobbyAction.Action)Enum.Parse(typeof(LobbyAction.Action), actionType);
		}
	}

	private string _buttonActionAttribute
	{
		get { return Utility.GetValue<string>(_button, "action_attribute"); }
	}

	private Dictionary<string, object> _button
	{
		get { return Utility.GetValue<Dictionary<string, object>>(_data, "button"); }
	}
}
