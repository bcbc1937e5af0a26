/*
 * Runs the debug launch screen: it ties the start buttons, a seconds-per-tick slider and a map
 * popup to Preferences, and starts a debug match of one of three kinds by building two players and
 * a MainGameSceneInfo for SceneManager.TransitionToMainGame. Start subscribes the handlers and
 * restores the saved choices, and OnDestroy unsubscribes the button, slider and preference
 * handlers. When _instantStart is set, Start replays the last saved game type by calling the
 * matching click handler with a null object, and that handler zeroes the countdown and drops the
 * minimum load time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using JsonFx.Json;
using System.Linq;

public class DebugUIManager : MonoBehaviour {
	/// <summary>
	/// The {0} is filled with Preferences.DebugSecondsPerTick, both at start and on each slider
	/// change.
	/// </summary>
	private const string kTickSliderFormat = "Seconds/tick:{0}";
	/// <summary>
	/// The slider's 0..1 value maps linearly onto this 1 to 25 second range.
	/// </summary>
	private const float kMinSecondsPerTick = 1;
	private const float kMaxSecondsPerTick = 25;

	public GameObject StartGameButton;
	public GameObject MapList;
	public GameObject ServerTickSlider;
	public UILabel ServerTickLabel;
	[SerializeField] private GameObject _debugMenuButton;
	[SerializeField] private GameObject _aiGameButton;
	[SerializeField] private GameObject _aiVersusAiButton;
	[SerializeField] private bool _instantStart;
	[SerializeField] private DebugUnitGems _p1UnitGems;
	[SerializeField] private DebugUnitGems _p2UnitGems;

		
	private UIPopupList _mapList;
	private UISlider _serverTickSlider;
	
	protected virtual void Start() {
		UIEventListener.Get(StartGameButton).onClick += HandleStartGameButtonClicked;

		_serverTickSlider = ServerTickSlider.GetComponent<UISlider>();
		// CeilToInt(25) gives 25 steps, so 24 intervals over a range of 24 seconds and each step
		// is exactly one second.
		_serverTickSlider.numberOfSteps = Mathf.CeilToInt(kMaxSecondsPerTick);
		// This is the inverse of HandleTickSliderChanged, clamped so the slider stays within 0..1;
		// a saved 13 seconds gives (13 - 1) / 24 = 0.5.
		_serverTickSlider.sliderValue = (Mathf.Clamp(Preferences.DebugSecondsPerTick, kMinSecondsPerTick, kMaxSecondsPerTick) - kMinSecondsPerTick) / (kMaxSecondsPerTick - kMinSecondsPerTick);
		_serverTickSlider.onValueChange += HandleTickSliderChanged;

		UIEventListener.Get(_aiVersusAiButton).onClick += HandleAiVersusAiButtonClicked;

		UIEventListener.Get(_debugMenuButton).onClick += HandleDebugMenuButtonClicked;
		Preferences.MainGameTopBarEnabledChanged += HandleMainGameTopBarEnabledChanged;
		// Applies the current preference now, not only on a later change.
		HandleMainGameTopBarEnabledChanged(Preferences.MainGameTopBarEnabled);

		UIEventListener.Get(_aiGameButton).onClick += HandleAiGameButtonClicked;

		_mapList = MapList.GetComponent<UIPopupList>();
        _mapList.items = ResourceManager.Maps;
		// A saved map that is empty or no longer in the list falls back to the first map; if the
		// list is empty, the saved value is kept as it is.
		if(string.IsNullOrEmpty(Preferences.DebugMapSelection) || _mapList.items.Contains(Preferences.DebugMapSelection) == false)
		{
			if(_mapList.items.Count > 0)
				Preferences.DebugMapSelection = _mapList.items[0];
		}
		_mapList.selection = Preferences.DebugMapSelection;
		_mapList.onSelectionChange += HandleMapSelectionChanged;
		
		ServerTickLabel.text = string.Format(kTickSliderFormat, Preferences.DebugSecondsPerTick);

		_debugMenuButton.SetActive(false);

		// The switch has no default, so any other saved game type starts nothing.
		if (_instantStart)
		{
			switch (Preferences.DebugGameType)
			{
				case MainGameSceneInfo.Type.Battle:
					HandleStartGameButtonClicked(null);
					break;
				case MainGameSceneInfo.Type.AiBattle:
					HandleAiGameButtonClicked(null);
					break;
				case MainGameSceneInfo.Type.AiVersusAi:
					HandleAiVersusAiButtonClicked(null);
					break;
			}
		}
	}
	
	protected virtual void OnDestroy() {
		UIEventListener.Get(StartGameButton).onClick -= HandleStartGameButtonClicked;

		_serverTickSlider.onValueChange -= HandleTickSliderChanged;

		UIEventListener.Get(_aiVersusAiButton).onClick -= HandleAiVersusAiButtonClicked;

		UIEventListener.Get(_debugMenuButton).onClick -= HandleDebugMenuButtonClicked;
		Preferences.MainGameTopBarEnabledChanged -= HandleMainGameTopBarEnabledChanged;

		UIEventListener.Get(_aiGameButton).onClick -= HandleAiGameButtonClicked;
	}

	private void HandleMainGameTopBarEnabledChanged(bool newValue) {
		_debugMenuButton.GetComponentInChildren<UISprite>().alpha = newValue ? 1 : 0;
	}

	private void HandleTickSliderChanged(float setVal) {
		float range = kMaxSecondsPerTick - kMinSecondsPerTick;		// 24
		// A slider value of 0.5 gives 0.5 * 24 + 1 = 13 seconds; the label shows the value
		// unrounded.
		Preferences.DebugSecondsPerTick = (setVal * range) + kMinSecondsPerTick;

		ServerTickLabel.text = string.Format(kTickSliderFormat, Preferences.DebugSecondsPerTick);
	}
	
	/// <summary>
	/// Battle mode puts both players under non-AI control and is the only mode that passes the gems
	/// chosen in the two DebugUnitGems panels.
	/// </summary>
	private void HandleStartGameButtonClicked(GameObject clickedObject) {
		Preferences.DebugGameType = MainGameSceneInfo.Type.Battle;
		TickShared.Player p1 = MainGameSceneInfo.CreatePlayer(1, Preferences.Username, Utility.CreateStartingUnits(new List<string>(Preferences.DebugPlayer1Units), _p1UnitGems.GetGemsForUnits()), false);
		TickShared.Player p2 = MainGameSceneInfo.CreatePlayer(2, "Dummy", Utility.CreateStartingUnits(new List<string>(Preferences.DebugPlayer2Units), _p2UnitGems.GetGemsForUnits()), false);
		MainGameSceneInfo sceneInfo = new MainGameSceneInfo(p1, p2, _mapList.selection, MainGameSceneInfo.Type.Battle, TickLogic.DeathmatchGame.kDefaultKillsToWin, false);
		sceneInfo.IsDebugMode = true;
		if (_instantStart)
		{
			sceneInfo.OfflineCountdownSeconds = 0;
			sceneInfo.UseMinimumLoadTime = false;
		}
		SceneManager.TransitionToMainGame(sceneInfo);
	}

	/// <summary>
	/// Both players are AI here, and no gems are passed.
	/// </summary>
	private void HandleAiVersusAiButtonClicked(GameObject clickedObject) {
		Preferences.DebugGameType = MainGameSceneInfo.Type.AiVersusAi;
		TickShared.Player p1 = MainGameSceneInfo.CreatePlayer(1, "Ai 1", Utility.CreateStartingUnits(new List<string>(Preferences.DebugPlayer1Units)), true);
		TickShared.Player p2 = MainGameSceneInfo.CreatePlayer(2, "Ai 2", Utility.CreateStartingUnits(new List<string>(Preferences.DebugPlayer2Units)), true);
		MainGameSceneInfo sceneInfo = new MainGameSceneInfo(p1, p2, _mapList.selection, MainGameSceneInfo.Type.AiVersusAi, TickLogic.DeathmatchGame.kDefaultKillsToWin, false);
		sceneInfo.IsDebugMode = true;
		// The single-player random seed is fixed at 0, so each run starts from the same seed.
		sceneInfo.SinglePlayerRandomSeed = 0;
		if (_instantStart)
		{
			sceneInfo.OfflineCountdownSeconds = 0;
			sceneInfo.UseMinimumLoadTime = false;
		}
		SceneManager.TransitionToMainGame(sceneInfo);
	}

	private void HandleDebugMenuButtonClicked(GameObject clickedObject) {
		OverlayManager.CreateStandalone(BlankOverlay.Create(), DebugMenu.Create(), -9);
	}

	/// <summary>
	/// The local user plays player 1 and player 2 is an AI named "Computer"; no gems are passed.
	/// </summary>
	private void HandleAiGameButtonClicked(GameObject clickedObject) {
		Preferences.DebugGameType = MainGameSceneInfo.Type.AiBattle;
		TickShared.Player p1 = MainGameSceneInfo.CreatePlayer(1, Preferences.Username, Utility.CreateStartingUnits(new List<string>(Preferences.DebugPlayer1Units)), false);
		TickShared.Player p2 = MainGameSceneInfo.CreatePlayer(2, "Computer", Utility.CreateStartingUnits(new List<string>(Preferences.DebugPlayer2Units)), true);
		MainGameSceneInfo sceneInfo = new MainGameSceneInfo(p1, p2, _mapList.selection, MainGameSceneInfo.Type.AiBattle, TickLogic.DeathmatchGame.kDefaultKillsToWin, false);
		sceneInfo.IsDebugMode = true;
		if (_instantStart)
		{
			sceneInfo.OfflineCountdownSeconds = 0;
			sceneInfo.UseMinimumLoadTime = false;
		}
		SceneManager.TransitionToMainGame(sceneInfo);
	}

	private void HandleMapSelectionChanged(string mapName)
	{
		// Saved so that the next Start restores this map.
		Preferences.DebugMapSelection = mapName;
	}
}
