/*
 * Represents one clickable lobby destination as an action kind plus a single string argument, and
 * carries it out on Execute. A url kind opens the argument in the browser. A page kind splits the
 * argument on dashes and routes it to a store or play page, a match, a challenge overlay, the
 * offerwall, or a unit detail overlay.
 */
using UnityEngine;

public class LobbyAction
{
	/// <summary>
	/// These member names are the literal strings expected in the config action_type fields,
	/// because the data classes convert them with case-sensitive Enum.Parse.
	/// </summary>
	public enum Action
	{
		url,
		page
	}

	public Action ActionType;

	public string ActionAttribute;

	public LobbyAction(Action actionType, string actionAttribute)
	{
		ActionType = actionType;
		ActionAttribute = actionAttribute;
	}

	public void Execute()
	{
		switch (ActionType)
		{
			case Action.url:
				Application.OpenURL(ActionAttribute);
				break;
			case Action.page:
				GoToPage(ActionAttribute);
				break;
		}
	}

	private void GoToPage(string page)
	{
		// Only the first dash segment selects the destination, so "unitdescription-abc" gives the
		// key "unitdescription" and the argument "abc". A key that matches no case does nothing.
		string[] parts = page.Split(new char[] { '-' });
		switch (parts[0])
		{
		case "unitdescription":
			// A missing unit segment, or a unit the resource manager doesn't know, returns without
			// opening anything.
			if (parts.Length < 2)
			{
				return;
			}
			TickShared.ClientUnitStats unitStats = ResourceManager.GetClientUnitStats(parts[1]);
			if (unitStats == null)
			{
				return;
			}
			UnitDetailOverlay overlay = UnitDetailOverlay.Create(unitStats);
			UnitDetailPage unitDetailPage = UnitDetailPage.Create(unitStats, UnitDetailPage.StateEnum.Store, UnitDetailSidebar.TabIndex.Abilities);
			UnitDetailPage.SendAnalyticsEvent(unitStats, false, "Lobby");
			OverlayManager.PushOverlay(overlay, unitDetailPage, -4f);
			break;
		case "store":
			LobbyTopBar.TransitionToPage(ArmyManagementPageControl.Page.Store);
			break;
		case "qpstore":
			LobbyTopBar.ShowIapPage("lobby");
			break;
		case "playpage":
			LobbyTopBar.TransitionToPage(ArmyManagementPageControl.Page.Play);
			break;
		case "pvpmatch":
			MatchManager.EnterPvPGame();
			break;
		case "traininggrounds":
			MatchManager.EnterAiGame();
			break;
		case "challenge":
			OverlayManager.PushOverlay(BlankOverlay.Create(), ChallengeRequestPage.Create(), -3.5f);
			break;
		case "offerwall":
			OfferwallManager.ShowOfferwall();
			break;
		}
	}
}
