/*
 * Shows the end-of-match result popup and routes the player onward once they continue. A game-end
 * event or a server match-recorded frame fills the score data. ShowScreen skins the popup for a
 * win, draw or loss and fades it in after a delay, and Update reapplies the shared alpha each
 * frame. Continue either reports an offline campaign mission over the socket, opens a
 * mystery-chest overlay, or moves to the score screen, while socket events manage a connectivity
 * overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TickApi;
using TickShared;
using UnityEngine;

public class EndGamePopup : MonoBehaviour
{
	public delegate void ButtonClickedDelegate();

	private const string kVictoryBackgroundSprite = "bg_victory";

	private const string kVictoryButtonSprite = "button_continue_gold";

	private const string kVictoryButtonDepressedSprite = "button_continue_gold_d";

	private const string kVictoryButtonGlowSprite = "button_continue_gold_glow";

	private const string kDefeatBackgroundSprite = "bg_defeat";

	private const string kDefeatButtonSprite = "button_continue_red";

	private const string kDefeatButtonDepressedSprite = "button_continue_red_d";

	private const string kDefeatButtonGlowSprite = "button_continue_red_glow";

	private const string kDrawBackgroundSprite = "bg_draw";

	private const string kDrawButtonSprite = "button_continue_blue";

	private const string kDrawButtonDepressedSprite = "button_continue_blue_d";

	private const string kDrawButtonGlowSprite = "button_continue_blue_glow";

	public const float ShowDelay = 2f;

	private const float kFadeDuration = 0.5f;

	private const float kRecordDuration = 1.5f;

	private const float glowDuration = 1f;

	public static EndGamePopup Instance;

	[SerializeField]
	private UILabel mainLabel;

	[SerializeField]
	private UISprite background;

	[SerializeField]
	private UILabel rewardLabel;

	[SerializeField]
	private GameObject _continueButton;

	/// <summary>
	/// Limits the time-out analytics event to once per popup; only Awake resets it.
	/// </summary>
	private bool _failedToConnect;

	public MysteryChest Chest;

	/// <summary>
	/// Fade level applied to the whole popup by UpdateAlpha each frame; iTween fades drive it
	/// through HandleFadeUpdate.
	/// </summary>
	private float alpha;

	[SerializeField]
	private UITexture screenTint;

	[SerializeField]
	private UISprite glowSprite;

	private ScoreScreenInfo _scoreScreenInfo;

	/// <summary>
	/// Start sets it; the first click clears it and nothing here sets it back, so only one click is
	/// ever handled.
	/// </summary>
	private bool _clickable;

	private Overlay _disconnectOverlay;

	/// <summary>
	/// Kept from HandleGameEnded so SendCampaignReport can work out the result and scores later.
	/// </summary>
	private GameStateChange _stateChange;

	/// <summary>
	/// A chest counts only when one was received and its id is not the empty-chest placeholder.
	/// </summary>
	private bool _hasChest => !(Chest == null) && !Chest.ChestId.Equals("empty_chest");

	public event ButtonClickedDelegate ButtonClicked;

	/// <summary>
	/// Opens army management on the score-screen page with the stored score info, so
	/// _scoreScreenInfo must be set first.
	/// </summary>
	public void TransitionToScoreScreen()
	{
		ArmyManagementSceneInfo info = new ArmyManagementSceneInfo(ArmyManagementPageControl.Page.ScoreScreen, doIntro: false, _scoreScreenInfo);
		SceneManager.TransitionToArmyManagement(info);
	}

	protected virtual void Awake()
	{
		Instance = this;
		_failedToConnect = false;
	}

	protected virtual void Start()
	{
		// Handlers are wired before the object hides itself, so they stay subscribed while it is
		// inactive and Update is not running; ShowScreen reactivates it.
		GameModel.Instance.GameEnded += HandleGameEnded;
		GameSocket.FrameReceived += HandleFrameReceived;
		UIEventListener.Get(_continueButton).onClick += HandleOnClick;
		base.gameObject.SetActive(value: false);
		_clickable = true;
	}

	protected virtual void Update()
	{
		UpdateAlpha();
	}

	/// <summary>
	/// Removes every handler this class may add; the socket open and time-out handlers are added
	/// only by SendCampaignReport, and removing one never added does nothing.
	/// </summary>
	protected virtual void OnDestroy()
	{
		GameModel.Instance.GameEnded -= HandleGameEnded;
		UIEventListener.Get(_continueButton).onClick -= HandleOnClick;
		GameSocket.SocketOpened -= HandleSocketOpened;
		GameSocket.SocketTimedOut -= HandleSocketTimedOut;
		GameSocket.FrameReceived -= HandleFrameReceived;
	}

	/// <summary>
	/// Only offline, non-tutorial games that did not end by quitting show the popup from here;
	/// otherwise this handler just records the state change.
	/// </summary>
	private void HandleGameEnded(GameStateChange stateChange)
	{
		_stateChange = stateChange;
		MainGameSceneInfo mainGameInfo = SceneManager.MainGameInfo;
		if (mainGameInfo != null && mainGameInfo.GameType != MainGameSceneInfo.Type.TutorialBattle && mainGameInfo.IsOffline && stateChange.StateChangeReason != GameStateChange.Reason.QuitMatch)
		{
			MatchRecordedResponse.ResultEnum result = MatchRecordedResponse.ResultEnum.Loss;
			// A timeout or an empty or missing victor list is a draw; otherwise it is a win if the
			// local player is among the victors, else a loss.
			if (stateChange.StateChangeReason == GameStateChange.Reason.GameTimeout || stateChange.VictorPlayerIds == null || stateChange.VictorPlayerIds.Count == 0)
			{
				result = MatchRecordedResponse.ResultEnum.Draw;
			}
			else if (stateChange.VictorPlayerIds.Contains(mainGameInfo.PlayerId))
			{
				result = MatchRecordedResponse.ResultEnum.Win;
			}
			MatchRecordedResponse matchRecordedResponse = new MatchRecordedResponse();
			matchRecordedResponse.Result = result;
			ShowScreen(matchRecordedResponse, 0, 2f, 0);
		}
	}

	/// <summary>
	/// Called by HandleGameEnded or from outside with server values. It builds the score info first
	/// because the reward line and the later stinger choice read it.
	/// </summary>
	public void ShowScreen(MatchRecordedResponse matchRecordedResponse, int awardAmount, float delay, int tpEarned)
	{
		_scoreScreenInfo = MainGameAnalytics.CreateScoreScreenInfo(matchRecordedResponse, awardAmount, 0, tpEarned, 0);
		base.gameObject.SetActive(value: true);
		// Starts fully transparent and applies that at once, so the popup stays invisible during
		// the delay.
		alpha = 0f;
		UpdateAlpha();
		// Any result other than Win or Draw gets the loss text and red skin.
		switch (matchRecordedResponse.Result)
		{
		case MatchRecordedResponse.ResultEnum.Win:
			mainLabel.SetFormat("score_victory");
			background.spriteName = "bg_victory";
			background.MakePixelPerfect();
			Utility.UpdateUIImageButton(_continueButton.GetComponent<UIImageButton>(), "button_continue_gold", "button_continue_gold", "button_continue_gold_d");
			glowSprite.spriteName = "button_continue_gold_glow";
			break;
		case MatchRecordedResponse.ResultEnum.Draw:
			mainLabel.SetFormat("score_draw");
			background.spriteName = "bg_draw";
			background.MakePixelPerfect();
			Utility.UpdateUIImageButton(_continueButton.GetComponent<UIImageButton>(), "button_continue_blue", "button_continue_blue", "button_continue_blue_d");
			glowSprite.spriteName = "button_continue_blue_glow";
			break;
		default:
			mainLabel.SetFormat("score_loss");
			background.spriteName = "bg_defeat";
			background.MakePixelPerfect();
			Utility.UpdateUIImageButton(_continueButton.GetComponent<UIImageButton>(), "button_continue_red", "button_continue_red", "button_continue_red_d");
			glowSprite.spriteName = "button_continue_red_glow";
			break;
		}
		// Campaign wins show a congratulation line. Other campaign results show kills-losses, e.g.
		// 5 killed and 3 lost gives 5-3. Other match types show an icon tag followed by the award
		// amount.
		if (MatchManager.Type == MatchManager.MatchType.Campaign)
		{
			if (matchRecordedResponse.Result == MatchRecordedResponse.ResultEnum.Win)
			{
				rewardLabel.SetFormat("score_good_job");
			}
			else
			{
				rewardLabel.SetFormat("{0}-{1}", _scoreScreenInfo.UnitsKilled, _scoreScreenInfo.UnitsLost);
			}
		}
		else
		{
			rewardLabel.SetFormat("{0}{1}", "[ep_icon]", awardAmount);
		}
		AudioManager.FadeMusic(2f);
		StartCoroutine(ShowAfterDelay(delay));
	}

	/// <summary>
	/// Waits the delay, plays the win stinger or, for draws and losses, the lose stinger, then
	/// fades alpha from 0 to 1 over half a second, ignoring time scale.
	/// </summary>
	private IEnumerator ShowAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (_scoreScreenInfo.MatchRecordedResponse.Result == MatchRecordedResponse.ResultEnum.Win)
		{
			AudioManager.PlayMusic("Audio/Music/Stingers/stg_game_win");
		}
		else
		{
			AudioManager.PlayMusic("Audio/Music/Stingers/stg_game_lose");
		}
		Hashtable hash = new Hashtable();
		hash.Add("name", "EndGameFadeIn");
		hash.Add("from", 0f);
		hash.Add("to", 1f);
		hash.Add("time", kFadeDuration);
		hash.Add("easetype", iTween.EaseType.linear);
		hash.Add("onupdate", "HandleFadeUpdate");
		hash.Add("ignoretimescale", true);
		iTween.ValueTo(base.gameObject, hash);
		// Any active recording is stopped two seconds after the fade starts.
		yield return new WaitForSeconds(2f);
		if (Kamcord.IsRecording())
		{
			Kamcord.StopRecording();
		}
	}

	/// <summary>
	/// Same tween as the fade-in but from 1 to 0; the popup stays active at alpha 0.
	/// </summary>
	private void FadeOut()
	{
		Hashtable args = new Hashtable();
		args.Add("name", "EndGameFadeOut");
		args.Add("from", 1f);
		args.Add("to", 0f);
		args.Add("time", kFadeDuration);
		args.Add("easetype", iTween.EaseType.linear);
		args.Add("onupdate", "HandleFadeUpdate");
		args.Add("ignoretimescale", true);
		iTween.ValueTo(base.gameObject, args);
	}

	/// <summary>
	/// Rederives every child's alpha from the fade level each frame, so the extra multipliers below
	/// do not compound from frame to frame.
	/// </summary>
	private void UpdateAlpha()
	{
		UI.SetAlphaRecursively(base.gameObject, alpha);
		screenTint.alpha *= 0.65f;
		// Pulse with a one-second period between 0 and 1: at Time.time 0.25 the sine is 1, so glow
		// is 1; at 0.75 it is 0.
		float glow = Mathf.Sin(Time.time * 3.14159274f * 2f / 1f) / 2f + 0.5f;
		glowSprite.alpha *= glow;
	}

	private void HandleFadeUpdate(float value)
	{
		alpha = value;
	}

	/// <summary>
	/// Any click clears _clickable, but only a continue-button click acts; ButtonClicked
	/// subscribers are told before routing.
	/// </summary>
	private void HandleOnClick(GameObject clickedObject)
	{
		if (_clickable)
		{
			_clickable = false;
			if (clickedObject == _continueButton)
			{
				if (this.ButtonClicked != null)
				{
					this.ButtonClicked();
				}
				// Offline campaign games report the mission first; otherwise a chest takes
				// priority over going straight to the score screen.
				if (MatchManager.Type == MatchManager.MatchType.Campaign && SceneManager.MainGameInfo.IsOffline)
				{
					StartCoroutine(SendCampaignReport());
				}
				else if (_hasChest)
				{
					ShowChest();
				}
				else
				{
					TransitionToScoreScreen();
				}
			}
		}
	}

	/// <summary>
	/// Fades out, opens the socket with connection handlers attached, and polls each frame until
	/// authenticated before sending the report. The next screen is chosen in HandleFrameReceived
	/// when a reply arrives, not here.
	/// </summary>
	private IEnumerator SendCampaignReport()
	{
		FadeOut();
		GameSocket.SocketOpened += HandleSocketOpened;
		GameSocket.SocketTimedOut += HandleSocketTimedOut;
		GameSocket.Activate();
		while (!AuthenticationManager.IsAuthenticated)
		{
			yield return null;
		}
		MainGameSceneInfo info = SceneManager.MainGameInfo;
		ReportMission.ResultEnum result;
		// Same draw, win and loss rule as HandleGameEnded, applied to the stored state change.
		if (_stateChange.StateChangeReason == GameStateChange.Reason.GameTimeout || _stateChange.VictorPlayerIds == null || _stateChange.VictorPlayerIds.Count == 0)
		{
			result = ReportMission.ResultEnum.Draw;
		}
		else if (_stateChange.VictorPlayerIds.Contains(info.PlayerId))
		{
			result = ReportMission.ResultEnum.Win;
		}
		else
		{
			result = ReportMission.ResultEnum.Loss;
		}
		List<uint> army = new List<uint>();
		foreach (int index in MatchManager.ActiveArmy)
		{
			army.Add((uint)index);
		}
		ServerInbound message = RequestFactory.CreateCampaignRequest(TickCampaign.FunctionEnum.ReportMission);
		message.TickCampaign.ReportMission.Army = army;
		// Energy and unit figures come from the first player of the first team.
		message.TickCampaign.ReportMission.EnergySpent = (uint)_stateChange.Teams[0].Players[0].EnergySpent;
		message.TickCampaign.ReportMission.MaxScore = _stateChange.MaxScore;
		message.TickCampaign.ReportMission.MissionId = MatchManager.MissionId;
		message.TickCampaign.ReportMission.Result = result;
		message.TickCampaign.ReportMission.Score = _stateChange.ScoreReceived;
		List<UnitResponse> units = _stateChange.Teams[0].Players[0].Units;
		List<ReportMissionUnit> energyPerUnit = new List<ReportMissionUnit>();
		foreach (UnitResponse unit in units)
		{
			ReportMissionUnit energyForUnit = new ReportMissionUnit();
			energyForUnit.UnitIndex = (uint)unit.UnitIndex;
			energyForUnit.EnergySpent = (uint)unit.EnergySpent;
			energyPerUnit.Add(energyForUnit);
		}
		message.TickCampaign.ReportMission.Units = energyPerUnit;
		GameSocket.Send(message);
	}

	/// <summary>
	/// On each time-out, logs at most one disconnect analytics event per popup and, while
	/// unauthenticated, shows a single connectivity overlay if none is open.
	/// </summary>
	private void HandleSocketTimedOut()
	{
		if (!_failedToConnect)
		{
			_failedToConnect = true;
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["multitasking"] = GameSocket.IsApplicationPaused;
			dictionary["match_type"] = MatchManager.MatchType.Campaign.ToString();
			dictionary["ping"] = GameSocket.RecentLatencyMilliseconds;
			dictionary["connection_authenticated"] = AuthenticationManager.AuthenticatedConnection;
			dictionary["connection_status"] = ApplicationGlobal.CurrentConnection;
			dictionary["reason"] = "Timed Out: Campaign Submit";
			Dictionary<string, object> props = dictionary;
			Analytics.SendEvent("Disconnect: Match", props);
		}
		if (!AuthenticationManager.IsAuthenticated && _disconnectOverlay == null)
		{
			_disconnectOverlay = OverlayManager.CreateStandalone(LockedOverlay.Create(), ConnectivityOverlayPage.Create(), -9.1f);
		}
	}

	/// <summary>
	/// Closes the connectivity overlay once the socket opens and clears the reference so a later
	/// time-out can open a new one.
	/// </summary>
	private void HandleSocketOpened()
	{
		if (_disconnectOverlay != null)
		{
			_disconnectOverlay.Close();
			_disconnectOverlay = null;
		}
	}

	/// <summary>
	/// Handles two server replies: a failed mission report, and a match-recorded result that fills
	/// score data and the chest.
	/// </summary>
	private void HandleFrameReceived(ServerOutbound frame)
	{
		if (frame.ApiModule == ServerOutbound.ApiModuleEnum.TickCampaign)
		{
			if (frame.TickCampaign.Response == TickCampaignResponse.ResponseEnum.ReportMission && !frame.TickCampaign.ReportMission.Result)
			{
				// Only invalid-unit and missing-prerequisite errors get a toast; every failure
				// returns to the army management play page.
				switch (frame.TickCampaign.ReportMission.Error)
				{
				case ReportMissionResponse.ErrorEnum.InvalidUnit:
					ToastManager.ShowMessage("notification_error_img", "toast_request_match_invalid_unit");
					break;
				case ReportMissionResponse.ErrorEnum.MissingPrereq:
					ToastManager.ShowMessage("notification_error_img", "toast_start_mission_missing_prereq");
					break;
				}
				ArmyManagementSceneInfo info = new ArmyManagementSceneInfo(ArmyManagementPageControl.Page.Play, doIntro: false, null);
				SceneManager.TransitionToArmyManagement(info);
			}
		}
		else
		{
			if (frame.ApiModule != ServerOutbound.ApiModuleEnum.TickManager || frame.TickManager.Response != TickManagerResponse.ResponseEnum.MatchRecorded)
			{
				return;
			}
			MatchRecordedResponse matchRecorded = frame.TickManager.MatchRecorded;
			// With a mission result, the award is its BP earned and QP and stars come from it;
			// without one, the match award is used and QP and stars are 0.
			int awardAmount = (matchRecorded.MissionResult == null) ? ((int)matchRecorded.Award) : ((int)matchRecorded.MissionResult.BpEarned);
			int qp = (matchRecorded.MissionResult == null) ? 0 : ((int)matchRecorded.MissionResult.QpEarned);
			int stars = (matchRecorded.MissionResult == null) ? 0 : ((int)matchRecorded.MissionResult.Stars);
			_scoreScreenInfo = MainGameAnalytics.CreateScoreScreenInfo(matchRecorded, awardAmount, qp, stars, (int)matchRecorded.TpEarned);
			Chest = frame.TickManager.MatchRecorded.Chest;
			// The chest is stored either way, but only offline games move on from here.
			if (!SceneManager.MainGameInfo.IsOffline)
			{
				return;
			}
			if (_hasChest)
			{
				ShowChest();
			}
			else
			{
				TransitionToScoreScreen();
			}
		}
	}

	/// <summary>
	/// Pushes a locked overlay holding the chest page at depth -4 and logs the earned chest with
	/// the match type.
	/// </summary>
	private void ShowChest()
	{
		Overlay overlay = LockedOverlay.Create();
		ChestPage page = ChestPage.Create(Chest.ChestId, Chest.Gems);
		OverlayManager.PushOverlay(overlay, page, -4f);
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["match_type"] = MatchManager.Type;
		dictionary["chest_name"] = Chest.ChestId;
		Dictionary<string, object> props = dictionary;
		Analytics.SendEvent("Mystery Chest Earned", props);
	}
}
