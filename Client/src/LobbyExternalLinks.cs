/*
 * Wires the lobby's three link buttons. Two of them always open fixed web pages, and the top
 * button's look and behaviour are chosen once at Start: either an offerwall entry or a
 * strategy-guide link. Each web-link click logs a "Lobby: Community" analytics event with a title
 * naming the button; the offerwall path just opens the offerwall.
 */
using System.Collections.Generic;
using UnityEngine;

public class LobbyExternalLinks : MonoBehaviour
{
	[SerializeField]
	private GameObject _topButton;
	[SerializeField]
	private GameObject _communityButton;
	[SerializeField]
	private GameObject _facebookButton;
	[SerializeField]
	private UISprite _topSprite;
	[SerializeField]
	private UILabel _topLabel;

	protected virtual void Start()
	{
		UIEventListener.Get(_communityButton).onClick += HandleOnClick;
		UIEventListener.Get(_facebookButton).onClick += HandleOnClick;
		UIEventListener.Get(_topButton).onClick += HandleOnClick;
		UpdateTopButton();
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_communityButton).onClick -= HandleOnClick;
		UIEventListener.Get(_facebookButton).onClick -= HandleOnClick;
		UIEventListener.Get(_topButton).onClick -= HandleOnClick;
	}

	/// <summary>
	/// Set by UpdateTopButton and read on click, so the click behaviour matches what the button
	/// shows.
	/// </summary>
	private bool _showOffers = false;

	private void UpdateTopButton()
	{
		// The flag config supplies the default, which is true only when the flag exists and is
		// set. An A/B toggle with the same key, when present, overrides it either way.
		_showOffers = FlagConf.ContainsFlag("offers.hooks.lobby") && FlagConf.GetBooleanFlag("offers.hooks.lobby");
		if (AbTestManager.ContainsToggle("offers.hooks.lobby"))
		{
			_showOffers = AbTestManager.GetBooleanToggle("offers.hooks.lobby");
		}

		// With offers on, the button uses the offer background, icon and label key. With offers
		// off, it uses an invisible background with the strategy icon and label.
		string buttonState = _showOffers ? "social_qp_bg" : "button_invisible";
		Utility.UpdateUIImageButton(_topButton.GetComponent<UIImageButton>(), buttonState, buttonState, "social_bg_1");
		_topSprite.spriteName = _showOffers ? "social_qp_icon" : "social_wiki_icon";
		_topLabel.SetFormat(_showOffers ? "iap_page_free_qp_title" : "lobby_page_strategies");
	}

	private void HandleOnClick(GameObject clickedObject)
	{
		if (_communityButton == clickedObject)
		{
			Dictionary<string, object> clickProperties = new Dictionary<string, object>();
			clickProperties["title"] = "Community";
			Analytics.SendEvent("Lobby: Community", clickProperties);

			Application.OpenURL("http://studio.example/champs/community");
		}
		else if (_facebookButton == clickedObject)
		{
			Dictionary<string, object> clickProperties = new Dictionary<string, object>();
			clickProperties["title"] = "Facebook";
			Analytics.SendEvent("Lobby: Community", clickProperties);
			
			Application.OpenURL("http://on.fb.me/169cnJD");
		}
		else if (_topButton == clickedObject)
		{
			if (_showOffers == true)
			{
				OfferwallManager.ShowOfferwall();
			}
			else
			{
				Dictionary<string, object> clickProperties = new Dictionary<string, object>();
				clickProperties["title"] = "Strategies";
				Analytics.SendEvent("Lobby: Community", clickProperties);

				Application.OpenURL("http://champsbattlegrounds.gamepedia.com/Category:Strategy_Guides");
			}
		}
	}
}
