/*
 * One fixed slot in the lobby news list. Set fills the labels and icon from a LobbyNewsData, or
 * clears and hides them when given null. A click on the slot's button logs the item's title and
 * the slot's configured index, then runs the item's action.
 */
using System.Collections.Generic;
using UnityEngine;

public class LobbyNewsItem : MonoBehaviour
{
	[SerializeField]
	private UISprite _arrow;
	[SerializeField]
	private UILabel _bodyLabel;
	[SerializeField]
	private GameObject _button;
	[SerializeField]
	private UILabel _dateLabel;
	[SerializeField]
	private UILabel _headerLabel;
	[SerializeField]
	private UISprite _icon;
	[SerializeField]
	private UISprite _iconFrame;
	/// <summary>
	/// This serialized slot position is sent as the analytics position; it is not derived from the
	/// item's place in the config.
	/// </summary>
	[SerializeField]
	private int _index;
	
	private LobbyNewsData _newsData;

	public void Set(LobbyNewsData newsData)
	{
		if (newsData == null)
		{
			Disable();
			return;
		}

		_newsData = newsData;
		_headerLabel.SetValue(newsData.Title);
		_bodyLabel.SetValue(newsData.Subtitle);
		_dateLabel.SetValue(newsData.Timestamp);
		_arrow.enabled = true;
		_icon.enabled = true;
		_iconFrame.enabled = true;
		_icon.spriteName = newsData.IconType;
	}

	protected virtual void Awake()
	{
		// The slot starts cleared, so it shows nothing until the manager calls Set.
		Disable();

		UIEventListener.Get(_button).onClick += HandleOnClick;
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_button).onClick -= HandleOnClick;
	}

	private void Disable()
	{
		_newsData = null;
		_headerLabel.SetValue("");
		_bodyLabel.SetValue("");
		_dateLabel.SetValue("");
		_arrow.enabled = false;
		_icon.enabled = false;
		_iconFrame.enabled = false;
	}

	private void HandleOnClick(GameObject clickedObject)
	{
		// A cleared slot ignores clicks.
		if (_newsData == null)
		{
			return;
		}

		Dictionary<string, object> clickProperties = new Dictionary<string, object>();
		clickProperties["title"] = _newsData.Title;
		clickProperties["position"] = _index;
		Analytics.SendEvent("Lobby: News", clickProperties);

		_newsData.Action.Execute();
	}
}
