/*
 * Offers a static front for scene changes, backed by one instance that runs its coroutines. A
 * transition creates a ScreenFader that lives across loads and fades out. The fade-out callback
 * loads an empty scene, adds the target screen, sets CurrentScene (which raises SceneChanged), and
 * then fades in. EndTransition clears the fader. While the fader exists, any new transition
 * request is ignored. The tutorial battle loads asynchronously and waits for the game model to
 * start running before fading in.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using TickShared;

public class SceneManager : MonoBehaviour
{
	/// <summary>
	/// Before Awake runs, _currentScene holds the default value, Uninitialized.
	/// </summary>
	public enum Scene
	{
		Uninitialized,
		StartScene,
		ArmyManagement,
		MainGame
	}
	
	public const float kFadeDuration = 1.0f;

	#region "Events"
	// Scene changed.
	public delegate void SceneChangedDelegate(Scene currentScene);
	public static event SceneChangedDelegate SceneChanged;
	#endregion

	#region Private members

	private static SceneManager _instance = null;

	private static ArmyManagementSceneInfo _armyManagementInfo = null;
	private static MainGameSceneInfo _mainGameInfo = null;
	
	private static Scene _currentScene;

	private static ScreenFader _fader = null;
	
	#endregion
	
	#region Public members
	
	public static bool IsShowingTutorial = false;
	
	#endregion
	
	#region Properties
	
	/// <summary>
	/// The setter raises SceneChanged only when the value actually changes; setting the same scene
	/// again notifies no one.
	/// </summary>
	public static Scene CurrentScene
	{
		get
		{
			return _currentScene;
		}
		set
		{
			if (_currentScene != value)
			{
				_currentScene = value;
				if (SceneManager.SceneChanged != null)
				{
					SceneManager.SceneChanged(_currentScene);
				}
			}
		}
	}
	
	/// <summary>
	/// True from fader creation until EndTransition destroys it.
	/// </summary>
	public static bool IsTransitioning
	{
		get
		{
			return _fader != null;
		}
	}

	public static MainGameSceneInfo MainGameInfo
	{
		get
		{
			return _mainGameInfo;
		}
	}

	public static ArmyManagementSceneInfo ArmyManagementInfo
	{
		get
		{
			return _armyManagementInfo;
		}
	}

	public static bool IsInMatchScene
	{
		get
		{
			return MainGameInfo != null && !MainGameInfo.IsTutorial;
		}
	}

	#endregion

	#region Static public methods
	
	/// <summary>
	/// Runs on _instance's coroutine runner, so Awake must have run; the fade-in starts one frame
	/// later.
	/// </summary>
	public static void FinishFadeTransition(float duration = kFadeDuration)
	{
		_instance.StartCoroutine(_instance.DoFinishFadeTransition(duration));
	}

	/// <summary>
	/// If the army management tutorial isn't finished, opens the ArmyManagement page instead of the
	/// Lobby and marks the tutorial as showing.
	/// </summary>
	public static void EnterArmyManagement()
	{ 
		IsShowingTutorial = !Preferences.ArmyManagementTutorialFinished;
		
		if (Preferences.ArmyManagementTutorialFinished)
		{
			TransitionToArmyManagement(new ArmyManagementSceneInfo(ArmyManagementPageControl.Page.Lobby, true, null));
		}
		else
		{
			TransitionToArmyManagement(new ArmyManagementSceneInfo(ArmyManagementPageControl.Page.ArmyManagement, false, null));
		}
	}
	
	/// <summary>
	/// After battle 1, if army management is already loaded, only the authentication overlay closes
	/// and no transition starts.
	/// </summary>
	public static void EnterNextFTUE()
	{
		if (Preferences.TutorialBattle1Finished)
		{
			// Turn the socket back on for army setup after battle 1 tutorial.
			GameSocket.Activate();

			if(SceneManager.CurrentScene != SceneManager.Scene.ArmyManagement)
			{
				EnterArmyManagement();
			}
			else
			{
				if(AuthenticationManager.Instance.Overlay != null)
				{
					AuthenticationManager.Instance.Overlay.Close();
					AuthenticationManager.Instance.Overlay = null;
				}
			}
		}
		else
		{
			Analytics.SendEvent("Open: To Tutorial 1");

			MainGameSceneInfo info = TutorialBattle1Manager.GetSceneInfo(false);
			TransitionToMainGame(info);
		}
	}
	#endregion
	#region Static public transition methods
	
	/// <summary>
	/// Fades fast only when leaving the start scene with no overlay open. The fader survives
	/// LoadLevel so that the callback can fade back in.
	/// </summary>
	public static void TransitionToMainGame(MainGameSceneInfo info)
	{
		if (IsTransitioning)
		{
			return;
		}

		if(Kamcord.IsRecording())
		{
			Kamcord.StopRecording();
		}

		IsShowingTutorial = (info.GameType == MainGameSceneInfo.Type.TutorialBattle);
		
		bool shouldFadeFast = CurrentScene == Scene.StartScene && AuthenticationManager.Instance.Overlay == null;
		
		_mainGameInfo = info;
		_fader = ScreenFader.Create(shouldFadeFast);
		_fader.FadeOut(kFadeDuration, FinishTransitionToMainGame, -10);
		
		DontDestroyOnLoad(_fader.gameObject);
		
		AudioManager.FadeMusic(kFadeDuration, null);
	}

	public static void TransitionToArmyManagement(ArmyManagementSceneInfo info)
	{
		if (IsTransitioning)
		{
			return;
		}

		if(Kamcord.IsRecording())
		{
			Kamcord.StopRecording();
		}

		bool shouldFadeFast = CurrentScene == Scene.StartScene && AuthenticationManager.Instance.Overlay == null;
		
		_armyManagementInfo = info;
		// Clearing the main game info turns IsInMatchScene false and makes ResourceManager's stats
		// lookups use the online tables.
		_mainGameInfo = null;
		_fader = ScreenFader.Create(shouldFadeFast);
		_fader.FadeOut(kFadeDuration, FinishTransitionToArmyManagement, -10);
		
		DontDestroyOnLoad(_fader.gameObject);
		
		AudioManager.FadeMusic(kFadeDuration, null);
	}
	#endregion
	
	#region Unity methods
	
	// Use this for initialization
	protected virtual void Awake()
	{
		// Resets the fader and sets StartScene, which raises SceneChanged if the scene was
		// different before.
		_instance = this;
		_fader = null;
		
		CurrentScene = Scene.StartScene;
	}
	
	#endregion
	
	#region Private static methods

	/// <summary>
	/// Destroys the static _fader, whatever fader the callback passes in.
	/// </summary>
	private static void EndTransition(ScreenFader fader)
	{
		Destroy(_fader.gameObject);
		_fader = null;
	}
	
	private static void FinishTransitionToArmyManagement(ScreenFader screenFader)
	{
		CleanUpSceneStatics();
		
		// Loading EmptyScene first removes the previous scene's objects, except those kept by
		// DontDestroyOnLoad, before the screen is added on top.
		Application.LoadLevel("EmptyScene");
		Application.LoadLevelAdditive(UI.PathByScreen("ArmyManagement"));
				
		AudioManager.PlayMusic("Audio/Music/mus_mainmenu", true);
		
		CurrentScene = Scene.ArmyManagement;
		
		FinishFadeTransition();
	}

	private static void FinishTransitionToMainGame(ScreenFader screenFader)
	{
		CleanUpSceneStatics();
		
		Application.LoadLevel("EmptyScene");

		if (MainGameInfo.IsTutorial)
		{
			// Turn the socket off for battle 1 tutorial.
			GameSocket.Deactivate();
			_instance.StartCoroutine(FinishTransitionToMainGameTutorial());
		}
		else
		{
			Application.LoadLevelAdditive(UI.PathByScreen("MainGame"));
			AudioManager.PlayMusic("Audio/Music/mus_battle_field", true);
			CurrentScene = Scene.MainGame;

			FinishFadeTransition();
		}
	}
	
	/// <summary>
	/// Campaign tutorials start their fade-in right after loading. Every tutorial type then polls
	/// once a frame until the game reaches Running or Ejecting, and only then sets MainGame and
	/// calls FinishFadeTransition.
	/// </summary>
	private static IEnumerator FinishTransitionToMainGameTutorial()
	{
		DateTime loadingStartTime = DateTime.Now;
		
		if (_mainGameInfo.GameType == MainGameSceneInfo.Type.TutorialBattle)
		{
			Analytics.SendEvent("Open: Loading Tutorial 1");
		}

		CleanUpSceneStatics();

		// Wait on adding the battle until loading is finished.
		yield return Application.LoadLevelAdditiveAsync(UI.PathByScreen("MainGame"));
		
		if (_mainGameInfo.GameType == MainGameSceneInfo.Type.TutorialBattle)
		{
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("loading_time", (DateTime.Now - loadingStartTime).TotalSeconds);
			Analytics.SendEvent("Open: Loaded Tutorial 1", properties);
		}
		
		// Now that things are set up, we can start the fade in. Wait on heading to match scene until the fade-in is finished.
		if (_mainGameInfo.GameType == MainGameSceneInfo.Type.CampaignTutorial)
		{
			FinishFadeTransition();
		}
		
		// Wait to start playing until the game is running
		while (true)
		{
			if (GameModel.Instance.GameState == GameStateChange.State.Running ||
				GameModel.Instance.GameState == GameStateChange.State.Ejecting)
			{
				AudioManager.PlayMusic("Audio/Music/tutorial_wip", true);
				CurrentScene = Scene.MainGame;
				FinishFadeTransition();
				yield break;
			}
			
			yield return null;
		}
	}

	#endregion
	#region Private static methods

	/// <summary>
	/// Stops all running iTween animations before scene content is replaced.
	/// </summary>
	private static void CleanUpSceneStatics()
	{
		iTween.Stop();
	}

	#endregion
	
	#region Coroutines

	/// <summary>
	/// Waits one frame; if the fader has already been cleared, nothing happens.
	/// </summary>
	private IEnumerator DoFinishFadeTransition(float duration)
	{
		yield return null;

		if (_fader != null)
		{
			_fader.FadeIn(duration, EndTransition, -10);
		}
	}
	#endregion
}
