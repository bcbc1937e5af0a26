/*
 * Tracks whether each player is connected, loaded and present, and turns that into game state
 * changes. ProcessUpdate handles load, disconnect and reconnect reports; Step is called with a
 * running elapsed time and counts reconnect and load timers down. Both paths share the Player
 * fields and the game's state. They pause or resume the game, or end it with every other player as
 * winner. ConstructSnapshot lists the players still disconnected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TickShared;

namespace TickLogic {
public class PlayerPresenceManager : ISnapshotProvider
{
	/// <summary>
	/// When false, Step never calls Resume, so players becoming present again does not unpause the
	/// game.
	/// </summary>
	public bool EnableAutoResume = true;
	
	private Game _game;
	/// <summary>
	/// Step receives cumulative time, so the last value is kept to derive each step's delta.
	/// </summary>
	private float _previousElapsedRealTime = 0;
	
	public PlayerPresenceManager(Game game)
	{
		this._game = game;
	}
	
	//================================ Public Methods ============================

	public void ProcessUpdate(IncomingGameUpdate update, int playerId)
	{
		// A report about another player is dropped unless playerId is 0, which lets any player's
		// report through.
		switch (update.type)
		{
			case IncomingGameUpdate.Type.ReportLoadProgress:
				// Load progress is only accepted while the game is waiting, paused or preparing;
				// in other states it is ignored.
				if (_game.GameState != GameStateChange.State.WaitingForPlayers &&
					_game.GameState != GameStateChange.State.Paused &&
					_game.GameState != GameStateChange.State.PreparingGame)
				{
					break;
				}
				LoadProgress loadProgress = update.ReportLoadProgress;
				if (loadProgress == null) break;
				if (loadProgress.PlayerId != playerId && playerId != 0) break;
				{
					Player player = _game.GetPlayer(loadProgress.PlayerId);
					if (player != null)
					{
						player.LoadProgress = loadProgress.Progress;
						// The accepted progress is stored on the player and broadcast back out
						// unchanged.
						_game.QueueOutput(_game.WrapOutputUpdate(OutgoingGameUpdate.Type.PlayerLoadProgress, loadProgress));
					}
				}
				break;

			case IncomingGameUpdate.Type.ReportPlayerDisconnect:
				if (update.ReportPlayerDisconnect.PlayerId != playerId && playerId != 0) break;
				{
					Player player = _game.GetPlayer(update.ReportPlayerDisconnect.PlayerId);
					// With no attempts left, a disconnect ends the game. Otherwise it costs one
					// attempt: at 1 attempt, the first disconnect leaves 0 and the next one ends
					// the game.
					if (player.RemainingReconnectAttempts <= 0)
					{
						this.ChangeState(GameStateChange.State.RanOutOfTime, GameStateChange.Reason.PlayerDisconnected, player);
					}
					else
					{
						player.IsConnected = false;
						player.RemainingReconnectAttempts--;
						PlayerDisconnected playerDisconnected = new PlayerDisconnected();
						playerDisconnected.PlayerId = player.PlayerId;
						playerDisconnected.RemainingReconnectSeconds = player.RemainingReconnectSeconds;
						playerDisconnected.RemainingReconnectAttempts = player.RemainingReconnectAttempts;
						_game.QueueOutput(_game.WrapOutputUpdate(OutgoingGameUpdate.Type.PlayerDisconnected, playerDisconnected));
						this.Pause();
					}
				}
				break;

			case IncomingGameUpdate.Type.ReportPlayerReconnect:
				if (update.ReportPlayerReconnect.PlayerId != playerId && playerId != 0) break;
				{
					Player player = _game.GetPlayer(update.ReportPlayerReconnect.PlayerId);
					// A reconnect report for a player already marked connected still costs an
					// attempt. At 0 attempts this goes to -1 and ends the game.
					if (player.IsConnected)
					{
						player.RemainingReconnectAttempts--;
					}
					if (player.RemainingReconnectAttempts < 0)
					{
						this.ChangeState(GameStateChange.State.RanOutOfTime, GameStateChange.Reason.PlayerDisconnected, player);
					}
					else
					{
						player.IsConnected = true;
						PlayerReconnected playerReconnected = new PlayerReconnected();
						playerReconnected.PlayerId = player.PlayerId;
						playerReconnected.RemainingReconnectSeconds = player.RemainingReconnectSeconds;
						playerReconnected.RemainingReconnectAttempts = player.RemainingReconnectAttempts;
						_game.QueueOutput(_game.WrapOutputUpdate(OutgoingGameUpdate.Type.PlayerReconnected, playerReconnected));
						// Without game state the client has to reload, so its load timer and
						// progress restart and the game pauses until loading completes.
						if (!update.ReportPlayerReconnect.HasGameState)
						{
							player.RemainingLoadSeconds = GameDatabase.Instance.GlobalConfig.MaxLoadSeconds;
							player.LoadProgress = 0.0f;
							this.Pause();
						}
						// The snapshot follows the reconnect broadcast, so the returning player
						// gets the current state.
						_game.SendGameSnapshot(player.PlayerId);
					}
				}
				break;
		}
	}
	
	public void Step(float elapsedTime)
	{
		// Once the game has ended by timeout, the timers stop.
		if (_game.Players == null || _game.GameState == GameStateChange.State.RanOutOfTime) return;
		
		// Calls with 10.0 and then 10.5 give a delta of 0.5 seconds.
		float deltaTime = elapsedTime - _previousElapsedRealTime;
		_previousElapsedRealTime = elapsedTime;
		
		bool presenceGood = true;
		
		foreach (Player player in _game.Players)
		{
			if (!player.IsPresent)
			{
				// A disconnected player uses up reconnect time. A connected player still loading
				// uses up load time. A connected, loaded player who is not present only blocks
				// auto-resume.
				if (!player.IsConnected)
				{
					player.RemainingReconnectSeconds -= deltaTime;
					if (player.RemainingReconnectSeconds <= 0.0f)
					{
						this.ChangeState(GameStateChange.State.RanOutOfTime, GameStateChange.Reason.PlayerDisconnected, player);
					}
				}
				else if (player.LoadProgress < 1.0f)
				{
					player.RemainingLoadSeconds -= deltaTime;
					if (player.RemainingLoadSeconds <= 0.0f)
					{
						this.ChangeState(GameStateChange.State.RanOutOfTime, GameStateChange.Reason.FailedToLoad, player);
					}
				}
				presenceGood = false;
			}
			else
			{
				// A present player refills reconnect time at deltaTime / TimerRegeneration, capped
				// at MaxReconnectSeconds. With the defaults, one second adds 0.05, so refilling
				// from 10 to 30 takes 400 seconds.
				player.RemainingReconnectSeconds = Mathf.Min(GameDatabase.Instance.GlobalConfig.MaxReconnectSeconds, player.RemainingReconnectSeconds + deltaTime / GameDatabase.Instance.GlobalConfig.TimerRegeneration);
			}
		}
		
		// The game resumes only if every player was present in this step.
		if (EnableAutoResume && presenceGood) this.Resume();
	}
	
	/// <summary>
	/// Only disconnected players produce entries. If Players is null the list is empty.
	/// </summary>
	public List<OutgoingGameUpdate> ConstructSnapshot()
	{
		var snapshot = new List<OutgoingGameUpdate>();
		
		if (_game.Players != null)
		{
			foreach (Player player in _game.Players)
			{
				if (!player.IsConnected)
				{
					PlayerDisconnected playerDisconnected = new PlayerDisconnected();
					playerDisconnected.PlayerId = player.PlayerId;
					playerDisconnected.RemainingReconnectSeconds = player.RemainingReconnectSeconds;
					playerDisconnected.RemainingReconnectAttempts = player.RemainingReconnectAttempts;
					snapshot.Add(_game.WrapOutputUpdate(OutgoingGameUpdate.Type.PlayerDisconnected, playerDisconnected));
				}
			}
		}
		
		return snapshot;
	}
	
	//================================ Private Methods ===========================
	
	private void Pause()
	{
		// Playing becomes Paused and Resuming falls back to PreparingGame. Any other state is left
		// as it is.
		switch (_game.GameState)
		{
			case GameStateChange.State.WaitingForPlayers:
				return;
			
			case GameStateChange.State.Playing:
				this.ChangeState(GameStateChange.State.Paused, GameStateChange.Reason.PlayerDisconnected);
				break;
			
			case GameStateChange.State.Resuming:
				this.ChangeState(GameStateChange.State.PreparingGame, GameStateChange.Reason.PlayerDisconnected);
				break;
		}
	}
	
	private void Resume()
	{
		// Each state moves one step toward Playing: Waiting becomes Resuming, Preparing becomes
		// Resuming, and Paused becomes Playing.
		switch (_game.GameState)
		{
			case GameStateChange.State.WaitingForPlayers:
				this.ChangeState(GameStateChange.State.Resuming, GameStateChange.Reason.AllPlayersConnected);
				break;
			case GameStateChange.State.Playing:
			case GameStateChange.State.Resuming:
			case GameStateChange.State.RanOutOfTime:
				break;
			case GameStateChange.State.Paused:
				this.ChangeState(GameStateChange.State.Playing, GameStateChange.Reason.AutoResumed);
				break;
			case GameStateChange.State.PreparingGame:
				this.ChangeState(GameStateChange.State.Resuming, GameStateChange.Reason.AutoResumed);
				break;
		}
	}
	
	private void ChangeState(GameStateChange.State gameState, GameStateChange.Reason reason, Player loser = null)
	{
		// Running out of time ends the game, and every player except the loser wins. With no loser
		// given, the winner list is empty.
		if (gameState == GameStateChange.State.RanOutOfTime)
		{
			List<int> winnerPlayerIds = new List<int>();
			if (loser != null)
			{
				foreach (Player player in _game.Players)
				{
					if (player != loser)
					{
						winnerPlayerIds.Add(player.PlayerId);
					}
				}
			}
			_game.EndGameWithWinners(winnerPlayerIds, reason);
		}
		else
		{
			var stateChange = new GameStateChange();
			stateChange.TargetState = gameState;
			stateChange.StateChangeReason = reason;
			// Other targets are sent to the game as a state change that carries the current team
			// responses.
			stateChange.Teams = _game.GetTeamResponses();
			_game.ChangeState(stateChange);
		}
	}
}

}
