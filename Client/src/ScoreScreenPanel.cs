using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ScoreScreenPanel : MonoBehaviour {
	[SerializeField]
	private GameObject lobbyButton;

	[SerializeField]
	private GameObject _rematchButton;

    [SerializeField]
    private GameObject _replayButton;

    [SerializeField]
    private UILabel _resultLabel;

    [SerializeField]
    private UILabel _durationLabel;

    [SerializeField]
	private UILabel _scoreLabel;

	[SerializeField]
	private UILabel _rewardLabel;

    [SerializeField]
    private UILabel _rewardDetailsLabel;

	[SerializeField]
	private GameObject _victoryBackground;

	[SerializeField]
	private GameObject _statsOffset;

	[SerializeField]
	private UILabel _rematchErrorLabel;

	[SerializeField]
	private UnitLevelDisplay[] _levelDisplays;

	private static ScoreScreenPanel _instance;

	public static UnitLevelDisplay[] LevelDisplays
	{
		get { return _instance != null ? _instance._levelDisplays : null; }
	}

	protected virtual void Awake()
	{
		_instance = this;
	}

	protected virtual void Start()
	{
		UIEventListener.Get(lobbyButton).onClick += HandleButtonClicked;
		UIEventListener.Get(_rematchButton).onClick += HandleButtonClicked;
        UIEventListener.Get(_replayButton).onClick += HandleButtonClicked;
		GameSocket.FrameReceived += HandleFrameReceived;
		ArmyManagementPageControl.Instance.PreviousPageChanged += HandlePreviousPageChanged;
		ArmyManagement.InventoryChanged += HandleInventoryChanged;

		if ( MatchManager.Type == MatchManager.MatchType.PvP )
		{
			_rematchButton.GetComponentInChildren<UILabel>().SetFormat("score_page_rematch", MatchManager.MostRecentOpponentName);
		}
		else
		{
			_rematchButton.GetComponentInChildren<UILabel>().SetFormat("score_page_play_again");
		}

		_rematchErrorLabel.SetFormat(string.Empty);

		if ( SceneManager.ArmyManagementInfo == null ||
			 SceneManager.ArmyManagementInfo.ScoreScreenInfo == null )
		{
			return;
		}

		var scoreScreenInfo = SceneManager.ArmyManagementInfo.ScoreScreenInfo;

		switch ( scoreScreenInfo.MatchRecordedResponse.Result )
		{
			case TickApi.MatchRecordedResponse.ResultEnum.Win:
				_resultLabel.SetFormat("[FFFFFF]{0}[-]", "score_victory");
				break;

			case TickApi.MatchRecordedResponse.ResultEnum.Draw:
				_resultLabel.SetFormat("[019EF1]{0}[-]", "score_draw");
				break;

			default:
				_resultLabel.SetFormat("[FF0000]{0}[-]", "score_loss");
				break;
		}

		_scoreLabel.SetFormat("{0} - {1}", scoreScreenInfo.UnitsKilled, scoreScreenInfo.UnitsLost);

		if ( scoreScreenInfo.QpChange > 0 )
		{
            _rewardLabel.SetFormat("score_page_reward_qp", "[ep_icon]", scoreScreenInfo.BpChange, "[qp_icon]", scoreScreenInfo.QpChange);
		}
		else
		{
			_rewardLabel.SetFormat("score_page_reward_bp", "[ep_icon]", scoreScreenInfo.BpChange);
		}

		TimeSpan matchDuration = new TimeSpan(0, 0, (int)Mathf.Round(scoreScreenInfo.MatchDuration));
		_durationLabel.SetFormat("score_page_mode_time", matchDuration.Minutes, matchDuration.Seconds);

		float victoryBackgroundHeight = UI.IsForMobile ? 175f : 200f;
		int stars = scoreScreenInfo.Stars;

		MissionData missionData = CampaignManager.Instance.MissionDataForId(MatchManager.MissionId);
		string rewardDetailsFormat = "   ";
		List<object> rewardDetailsList = new List<object>();

		if ( missionData != null && stars > 0 )
		{
			int earnedRewards = 0;
			int startingStars = missionData.Stars;
			Dictionary<string, object>[] starRewards = missionData.StarRewards;

			for ( int i = startingStars;  i < Mathf.Min(stars, starRewards.Length);  i++ )
			{
				Dictionary<string,object> rewardMap = starRewards[i];
				int bp = Utility.GetValue<int>(rewardMap, "bp", 0);
				int qp = Utility.GetValue<int>(rewardMap, "qp", 0);

				if ( bp > 0 || qp > 0 )
				{
					string starLangPostfix = i == 0 ? "first" : ( i == 1 ? "second" : "third" );
					string starLangKey = string.Format("score_page_{0}_star", starLangPostfix);
					string langFormat = "{0}: {1}{2}";

					if ( bp > 0 && qp > 0 )
					{
						langFormat += " + {3}{4}";
					}
					else if ( qp > 0 )
					{
						langFormat = "{0}: {3}{4}";
					}

                    if (earnedRewards > 0)
                    {
                        rewardDetailsFormat += "   ";
                    }
					rewardDetailsFormat += "{" + earnedRewards + "}";
					rewardDetailsList.Add(new LanguageFormat(langFormat, starLangKey, bp, "bp", qp, "qp"));
					earnedRewards++;
				}
			}

			if ( earnedRewards > 0 )
			{
				float stepHeight = UI.IsForMobile ? 25f : 50f;
				float extraHeight = UI.IsForMobile ? 26f : 15f;
				victoryBackgroundHeight += stepHeight + extraHeight;
			}
		}
		else if ( MatchManager.Type == MatchManager.MatchType.PvP &&
				  scoreScreenInfo.TpChange != 0 )
		{
			rewardDetailsFormat = "{0}: {1}";
			rewardDetailsList.Add("score_page_tp_earned");
			rewardDetailsList.Add(scoreScreenInfo.TpChange);

			float stepHeight = UI.IsForMobile ? 25f : 50f;
			float extraHeight = UI.IsForMobile ? 26f : 15f;
			victoryBackgroundHeight += stepHeight + extraHeight;
		}

		_rewardDetailsLabel.SetFormat(rewardDetailsFormat, rewardDetailsList.ToArray());
		_victoryBackground.transform.localScale = Vector3Utility.ModifyY(_victoryBackground.transform.localScale, victoryBackgroundHeight);
		_statsOffset.transform.localPosition = Vector3Utility.ModifyY(_statsOffset.transform.localPosition, -victoryBackgroundHeight);
		
		List<TickShared.StartingUnit> playerUnits = scoreScreenInfo.Player.Units;
		int armyCount = Mathf.Min(playerUnits.Count, _levelDisplays.Length);

		for ( int i = 0; i < armyCount; i++ )
		{
			UnitLevelDisplay levelDisplay = _levelDisplays[i];
			levelDisplay.UnitIndex = Preferences.GetActiveArmyIndex(i);
			levelDisplay.UpdateUnitStats(ResourceManager.GetClientUnitStats(playerUnits[i].Name));
			levelDisplay.UpdateXp((int)playerUnits[i].Xp, false);
            levelDisplay.SetGemsForUnit(playerUnits[i]);
		}

        _replayButton.SetActive(SupportedDevices.IsKamcordEnabled());
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(lobbyButton).onClick -= HandleButtonClicked;
		UIEventListener.Get(_rematchButton).onClick -= HandleButtonClicked;
		GameSocket.FrameReceived -= HandleFrameReceived;
		ArmyManagementPageControl.Instance.PreviousPageChanged -= HandlePreviousPageChanged;
		ArmyManagement.InventoryChanged -= HandleInventoryChanged;
	}

	private void HandleInventoryChanged()
	{
		ArmyManagement.InventoryChanged -= HandleInventoryChanged;
        if ( ArmyManagementPageControl.Instance.CurrentPage == ArmyManagementPageControl.Page.ScoreScreen )
		{
			StartCoroutine(UpdateUnitsXp());
		}

		if ( SceneManager.ArmyManagementInfo != null &&
			 SceneManager.ArmyManagementInfo.ScoreScreenInfo != null )
		{
			ScoreScreenInfo info = SceneManager.ArmyManagementInfo.ScoreScreenInfo;

			int xpDifference = 0;

			List<TickShared.StartingUnit> playerUnits = info.Player.Units;
			int armyCount = Mathf.Min(playerUnits.Count, _levelDisplays.Length);

			for ( int i = 0; i < armyCount; i++ )
			{
				int index = MatchManager.ActiveArmy[i];
				TickApi.Unit updatedUnit = ArmyManagement.Inventory.Units[index];
				xpDifference += (int)(updatedUnit.Xp - playerUnits[i].Xp);

				int previousLevel = UnitLevelData.CurrentLevelForXp(ResourceManager.GetClientUnitStats(playerUnits[i].Name).Tier, (int)playerUnits[i].Xp);
				int newLevel = UnitLevelData.CurrentLevelForXp(ResourceManager.GetClientUnitStats(updatedUnit.UnitId).Tier, (int)updatedUnit.Xp);

				if ( newLevel > previousLevel )
				{
					Dictionary<string, object> dict = new Dictionary<string, object>();
					dict["unit"] = ResourceManager.GetClientUnitStats(playerUnits[i].Name).TickObjectName;
					dict["champ_level"] = newLevel;
					Analytics.SendEvent("Champ: Level Up", dict);
				}
			}

			// Send MainGameAnalytics
			MainGameAnalytics.SendStats(info.MatchRecordedResponse, MatchManager.Type, xpDifference);
		}
	}

	private IEnumerator UpdateUnitsXp()
	{
		yield return new WaitForSeconds(1f);

		ScoreScreenInfo info = SceneManager.ArmyManagementInfo.ScoreScreenInfo;
		List<TickShared.StartingUnit> playerUnits = info.Player.Units;
		int armyCount = Mathf.Min(playerUnits.Count, _levelDisplays.Length);
		List<Pair<float,int>> fxData = new List<Pair<float,int>>();

		for ( int i = 0; i < armyCount; i++ )
		{
			UnitLevelDisplay levelDisplay = _levelDisplays[i];
			int index = MatchManager.ActiveArmy[i];
			TickApi.Unit updatedUnit = ArmyManagement.Inventory.Units[index];

			fxData.AddRange(levelDisplay.UpdateXp((int)updatedUnit.Xp, true));
		}

		LevelUpFxManager.QueueLevelupFx(fxData);
	}
	
	private void HandlePreviousPageChanged(ArmyManagementPageControl.Page page)
	{
        int gamesForFirstPrompt = Preferences.VersionRateTriggerCount > 0 ? 10 : Preferences.NewAccount ? 3 : 5;
        int totalTriggers = 3;
        if (page == ArmyManagementPageControl.Page.ScoreScreen &&
			Preferences.VersionRateTriggerCount < totalTriggers && Preferences.VersionVictoryCount >= gamesForFirstPrompt)
		{
			string message = "prompt_rate_us_text";

#if UNITY_ANDROID
			message = "prompt_rate_us_android_text";
#endif

			Analytics.SendEvent("Rate Us");
			Preferences.VersionVictoryCount = 0;
			Preferences.VersionRateTriggerCount++;

		    GenericPrompt prompt =
		        GenericPrompt.Create("prompt_rate_us_title", message, "rate_now", (GenericPrompt closedPrompt) => {
                    
                    Preferences.VersionRateTriggerCount = totalTriggers; // Trigger it no more if they say yes!!!!

                    GenericPrompt.LaunchAppStoreCallback(closedPrompt);

		            Analytics.SendEvent("Rate Us: Accept");
                    closedPrompt.ParentOverlay.Close();
		        }, "rate_later", (GenericPrompt closedPrompt) => {
		            Analytics.SendEvent("Rate Us: Decline");
                    closedPrompt.ParentOverlay.Close();
		        });

            OverlayManager.PushOverlay(BlankOverlay.Create(), prompt, -5f, true);
        }
	}

	private void HandleButtonClicked(GameObject clickedObject)
	{
		string opponent = MatchManager.MostRecentOpponentName;

		if ( clickedObject == lobbyButton )
		{
			LobbyTopBar.TransitionToPage(ArmyManagementPageControl.Page.Play);
		}
		else if ( clickedObject == _rematchButton )
		{
			_rematchErrorLabel.SetFormat(string.Empty);

			// Accept challenge from other player
			if ( MatchManager.ReadyState == MatchManager.ReadyStateEnum.ReceivedChallenge &&
				 opponent.ToLower() == MatchManager.ChallengeOpponent.Username.ToLower() )
			{
				MatchManager.RespondToChallenge(true);
			}
			// Challenge other player
			else
			{
				MatchManager.RematchGame();
			}
		}
        else if (clickedObject == _replayButton)
        {
            Kamcord.ShowView();
        }
	}

	private void HandleFrameReceived(TickApi.ServerOutbound frame)
	{
		string opponent = MatchManager.MostRecentOpponentName != null ? MatchManager.MostRecentOpponentName : "Opponent";
		
		if ( frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickMatchmaker )
		{
			switch ( frame.TickMatchmaker.Response )
			{
				case TickApi.TickMatchmakerResponse.ResponseEnum.RequestChallenge:
					if ( !frame.TickMatchmaker.RequestChallenge.Result )
					{
						switch ( frame.TickMatchmaker.RequestChallenge.Error )
						{
							case TickApi.RequestChallengeResponse.ErrorEnum.PendingChallenge:
								_rematchErrorLabel.SetFormat("error_request_challenge_pending_challenge", opponent);
								break;
							case TickApi.RequestChallengeResponse.ErrorEnum.InGame:
								_rematchErrorLabel.SetFormat("error_request_challenge_in_game", opponent);
								break;
							case TickApi.RequestChallengeResponse.ErrorEnum.Offline:
								_rematchErrorLabel.SetFormat("error_request_challenge_offline", opponent);
								break;
							case TickApi.RequestChallengeResponse.ErrorEnum.InQueue:
								_rematchErrorLabel.SetFormat("error_request_challenge_in_queue", opponent);
								break;
							case TickApi.RequestChallengeResponse.ErrorEnum.Blocked:
								_rematchErrorLabel.SetFormat("error_request_challenge_blocked", opponent);
								break;
							default:
								_rematchErrorLabel.SetFormat("error_request_challenge_error");
								break;
						}
					}
					break;
			}
		}
	}
}
