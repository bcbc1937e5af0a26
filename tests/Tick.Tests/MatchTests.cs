using System;
using System.Collections.Generic;
using System.IO;
using TickShared;
using UnityEngine;
using Xunit;

namespace Tick.Tests
{
	// Queue for a match against the mock server and play the mock's game: the engine and the
	// mock's GameDatabase are global, hence the collection.
	[Collection("GameDatabase")]
	public class MatchTests : IDisposable
	{
		int _matchReplies;
		readonly List<string> _levels = new List<string>();
		TickApi.MatchRecordedResponse _recorded;
		GameStateChange _ended;

		// A player past tutorial battle 1; a returning user has also finished the other tutorials and has a
		// saved login. When the lobby level loads, its objects (camera, ArmyManagement and, for the new
		// player, the army-management tutorial's) are created, as the scene holds them.
		void Launch(bool returningUser)
		{
			string data = Path.Combine(Path.GetTempPath(), "tick-match-" + Guid.NewGuid().ToString("N"));
			Application.persistentDataPath = data;
			Preferences.Opened = true;
			Preferences.TutorialBattle1Finished = true;
			if (returningUser)
			{
				Preferences.Username = "tester";
				Preferences.AuthToken = "savedtoken";
				Preferences.FirstLaunchDate = "2025-01-01T00:00:00Z";
				Preferences.ArmyManagementTutorialFinished = true;
				Preferences.SignUpEmailFinished = true;
			}
			PlayerPrefs.Save();
			ArmyManagement.Inventory = null;

			StartSceneHost.Launch(Path.Combine(AppContext.BaseDirectory, "Resources"), data);
			Engine.LevelLoaded += (level, additive) =>
			{
				_levels.Add(level);
				if (level == UI.PathByScreen("ArmyManagement"))
				{
					var lobby = new GameObject("ArmyManagement");
					lobby.AddComponent<Camera>();
					lobby.AddComponent<ArmyManagement>();
					if (!returningUser)
						AddTutorialObjects(lobby);
				}
			};
			GameSocket.FrameReceived += HandleFrame;
			GameSocket.GameUpdates.OutputReceived += HandleOutput;
		}

		void LaunchToLobby()
		{
			Launch(true);
			Assert.True(Engine.RunUntil(() => AuthenticationManager.IsAuthenticated && ArmyManagement.Inventory != null && !SceneManager.IsTransitioning, 3000), "lobby");
		}

		// Blank placeholders of the scene's page panels, click blocker and tutorial dialog, with the references
		// their inspectors set.
		static void AddTutorialObjects(GameObject lobby)
		{
			new GameObject("Store").AddComponent<StorePanel>();
			var pages = lobby.AddComponent<ArmyManagementPageControl>();
			foreach (string page in new[] { "armyManagementPage", "lobbyPage", "storePage", "scoreScreenPage", "_playPage" })
				StartSceneHost.SetReference(pages, page, new GameObject(page).AddComponent<UIPanel>());
			lobby.AddComponent<UiRestrictor>();
			var dialog = new GameObject("Dialog");
			var button = new GameObject("Button");
			button.AddComponent<BoxCollider>();
			var script = dialog.AddComponent<ArmyManagementTutorialDialog>();
			StartSceneHost.SetReference(script, "_button", button.AddComponent<UIImageButton>());
			StartSceneHost.SetReference(script, "_buttonPulse", dialog.AddComponent<UISprite>());
			StartSceneHost.SetReference(script, "_debugButton", new GameObject("DebugButton"));
			lobby.AddComponent<ArmyManagementTutorialManager>();
		}

		void HandleFrame(TickApi.ServerOutbound frame)
		{
			if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickMatchmaker && frame.TickMatchmaker.Response == TickApi.TickMatchmakerResponse.ResponseEnum.RequestMatch)
				_matchReplies++;
			if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickManager && frame.TickManager.Response == TickApi.TickManagerResponse.ResponseEnum.MatchRecorded)
				_recorded = frame.TickManager.MatchRecorded;
		}

		void HandleOutput(OutgoingGameUpdate update, int playerId)
		{
			if (update.type == OutgoingGameUpdate.Type.GameStateChanged && update.GameStateChanged.TargetState == GameStateChange.State.Ended)
				_ended = update.GameStateChanged;
		}

		// EnterAiGame up to InMatch: the mock's GameLoad read from the game queue, the MainGame level requested.
		void EnterAiGameToInMatch()
		{
			MatchManager.EnterAiGame();
			Assert.Equal(MatchManager.ReadyStateEnum.RequestingMatch, MatchManager.ReadyState);
			Assert.True(Engine.RunUntil(() => MatchManager.MatchState == MatchManager.MatchStateEnum.WaitingForMatch, 100), "waiting");
			Assert.True(Engine.RunUntil(() => MatchManager.InMatch, 300), "in match");
			Assert.True(Engine.RunUntil(() => _levels.Contains(UI.PathByScreen("MainGame")), 300), "MainGame requested");
			Assert.Equal("DM003", SceneManager.MainGameInfo.MapId);
			Assert.Equal(1, SceneManager.MainGameInfo.PlayerId);
		}

		[Fact]
		public void EnterAiGame_PlaysTheMockMatchToItsRecordedEnd()
		{
			LaunchToLobby();
			EnterAiGameToInMatch();

			// The load report as GameModel.DoSendProgressUpdates writes it.
			var report = new IncomingGameUpdate { type = IncomingGameUpdate.Type.ReportLoadProgress };
			report.ReportLoadProgress = new LoadProgress { PlayerId = SceneManager.MainGameInfo.PlayerId, Progress = 1f };
			GameSocket.GameUpdates.WriteGameInput(report);

			// Nobody plays the player's side (GameModel is not written) and the computer keeps off its base,
			// so the game ends by its own draw after an hour of game time.
			Assert.True(Engine.RunUntil(() => _recorded != null, 30 * 3700), "match recorded");
			Assert.Equal(GameStateChange.Reason.CONSENSUS, _ended.StateChangeReason);
			Assert.Equal(1337u, _recorded.Award);
			Assert.Equal("1", _recorded.MatchId);
			Assert.Equal(MatchManager.MatchStateEnum.Ready, MatchManager.MatchState);
		}

		[Fact]
		public void EnterAiGame_WithoutLoadReport_EndsByLoadTimeout()
		{
			LaunchToLobby();
			EnterAiGameToInMatch();

			// GlobalConfig's MaxLoadSeconds (60) of game time. MatchManager's load-timeout prompt then needs the
			// MainGame scene's UI camera, which is not written, so its return to Ready is not checked here.
			Assert.True(Engine.RunUntil(() => _recorded != null, 30 * 120), "match recorded");
			Assert.Equal(GameStateChange.Reason.LoadTimeout, _ended.StateChangeReason);
			Assert.DoesNotContain(1, _ended.VictorPlayerIds);
			Assert.Equal(TickApi.MatchRecordedResponse.ResultEnum.Loss, _recorded.Result);
		}

		[Fact]
		public void EnterAiGame_Refusals()
		{
			LaunchToLobby();

			// An army with an empty slot: CanEnterGame refuses it and opens the invalid-army prompt, which needs
			// the lobby's page control and prompt prefabs (not written) and throws there.
			Preferences.SetActiveArmyIndex(3, -1);
			Assert.Contains("ShowInvalidArmy", Assert.ThrowsAny<Exception>(() => MatchManager.EnterAiGame()).StackTrace);
			Assert.Equal(MatchManager.ReadyStateEnum.None, MatchManager.ReadyState);
			Engine.RunSeconds(1);
			Assert.Equal(MatchManager.MatchStateEnum.Ready, MatchManager.MatchState);
			Assert.Equal(0, _matchReplies);

			// A second request while waiting.
			Preferences.SetActiveArmyIndex(3, 3);
			MatchManager.EnterAiGame();
			Assert.True(Engine.RunUntil(() => MatchManager.MatchState == MatchManager.MatchStateEnum.WaitingForMatch, 100), "waiting");
			MatchManager.EnterAiGame();
			Engine.RunSeconds(1);
			Assert.Equal(1, _matchReplies);
		}

		[Fact]
		public void ArmyManagementTutorial_PointsAtPlayUntilThePlayPageOpens()
		{
			// After tutorial battle 1 a new player enters army management with its tutorial unfinished.
			Launch(false);
			Assert.True(Engine.RunUntil(() => ArmyManagementTutorialManager.Step is ArmyManagementTutorialManager.PlayButtonStep, 600), "play step");
			Assert.True(ArmyManagementTutorialManager.IsTutorialActive);
			Assert.True(SceneManager.IsShowingTutorial);
			Engine.RunFrames(2);
			Assert.True(ArmyManagementTutorialManager.IsTutorialActive);

			// The play button's page change, as LobbyTopBar.FinishTransitionToPage makes it.
			ArmyManagementPageControl.Instance.CurrentPage = ArmyManagementPageControl.Page.Play;
			Engine.Step();
			Assert.True(Preferences.ArmyManagementTutorialFinished);
			Assert.False(SceneManager.IsShowingTutorial);
			Assert.False(ArmyManagementTutorialManager.IsTutorialActive);
		}

		public void Dispose()
		{
			GameSocket.FrameReceived -= HandleFrame;
			GameSocket.GameUpdates.OutputReceived -= HandleOutput;
			Engine.Reset();
			Directory.Delete(Application.persistentDataPath, true);
		}
	}
}
