/*
 * Defines match traffic in protobuf form: inputs to the game wrapped per player and match, outputs
 * wrapped the same way, and one payload message per kind of update. IncomingGameUpdate and
 * OutgoingGameUpdate work as tagged unions, where the type enum says which payload field is meant.
 * Enum aliases reuse the numbers of the upper-case members, so only the number travels on the wire
 * and an alias reads back as its upper-case member. Some payloads serve both directions, such as
 * GameStateChange and LoadProgress.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace TickShared
{
	/// <summary>
	/// Match input from a client or an AI to the game. The upper-case names are the set; the others are aliases callers use.
	/// </summary>
	[ProtoContract]
	public class IncomingGameUpdate : ProtoMessage<IncomingGameUpdate>
	{
		/// <summary>
		/// Explicit numbers keep each value fixed on the wire whatever the listing order; aliases
		/// only name existing numbers, e.g. Surrender is TYPE_SURRENDER (1) and Heartbeat is
		/// HEARTBEAT (9).
		/// </summary>
		public enum Type
		{
			CHANGE_GAME_STATE = 0,
			/// <summary>
			/// TYPE_SURRENDER, CONSENSUS_FLAG_REQUEST, DRAW_REJECTION_FLAG_REQUEST, DRAW_REQUEST
			/// and HEARTBEAT have no payload field in this message, so the type alone is the whole
			/// input.
			/// </summary>
			TYPE_SURRENDER = 1,
			CONSENSUS_FLAG_REQUEST = 2,
			DRAW_REJECTION_FLAG_REQUEST = 3,
			DRAW_REQUEST = 4,
			USE_ABILITY = 5,
			REPORT_LOAD_PROGRESS = 6,
			REPORT_PLAYER_DISCONNECT = 7,
			REPORT_PLAYER_RECONNECT = 8,
			HEARTBEAT = 9,
			GameStateChange = CHANGE_GAME_STATE, GameStateChanged = CHANGE_GAME_STATE, Surrender = TYPE_SURRENDER,
			UseAbility = USE_ABILITY, ReportLoadProgress = REPORT_LOAD_PROGRESS, ReportPlayerDisconnect = REPORT_PLAYER_DISCONNECT,
			ReportPlayerReconnect = REPORT_PLAYER_RECONNECT, Heartbeat = HEARTBEAT
		}

		/// <summary>
		/// Tags 2 to 6 pair with the types that carry data: CHANGE_GAME_STATE uses ChangeGameState
		/// (tag 2), USE_ABILITY uses UseAbility (3), REPORT_LOAD_PROGRESS uses ReportLoadProgress
		/// (4), and the disconnect and reconnect reports use tags 5 and 6.
		/// </summary>
		[ProtoMember(1)] public Type type;
		[ProtoMember(2)] public GameStateChange ChangeGameState;
		[ProtoMember(3)] public UseAbility UseAbility;
		[ProtoMember(4)] public LoadProgress ReportLoadProgress;
		[ProtoMember(5)] public ReportPlayerDisconnect ReportPlayerDisconnect;
		[ProtoMember(6)] public ReportPlayerReconnect ReportPlayerReconnect;
	}

	/// <summary>
	/// One game output; the payload field named after the type is set. Upper-case names are the set, the others aliases.
	/// </summary>
	[ProtoContract]
	public class OutgoingGameUpdate : ProtoMessage<OutgoingGameUpdate>
	{
		/// <summary>
		/// Every value from LOAD_PROGRESS 0 to VISUAL_FX_MOVED 27 is three below the tag of its
		/// payload field, e.g. UNIT_SPAWNED 2 goes with UnitSpawned at tag 5 and VISUAL_FX_MOVED 27
		/// with VisualFxMoved at tag 30.
		/// </summary>
		public enum Type
		{
			LOAD_PROGRESS = 0,
			GAME_STATE_CHANGED = 1,
			UNIT_SPAWNED = 2,
			UNIT_MOVING = 3,
			UNIT_MOVED = 4,
			UNIT_ATTRIBUTE_CHANGED = 5,
			UNIT_REMOVED = 6,
			UNIT_WILL_RESPAWN = 7,
			ABILITY_USED = 8,
			ABILITY_FINISHED = 9,
			VISUAL_FX_APPLIED_UNIT = 10,
			VISUAL_FX_APPLIED_LOCATION = 11,
			VISUAL_FX_REMOVED = 12,
			PROJECTILE_SPAWNED_FROM_UNIT = 13,
			PROJECTILE_SPAWNED_FROM_TILE = 14,
			TEAM_SCORED = 15,
			EFFECT_APPLIED_TILE = 16,
			EFFECT_APPLIED_UNIT = 17,
			EFFECT_REMOVED = 18,
			GAME_LOAD = 19,
			PLAYER_DISCONNECTED = 20,
			PLAYER_RECONNECTED = 21,
			TEXT_EVENT = 22,
			DRAW_REQUESTED = 23,
			DRAW_REJECTED = 24,
			VISUAL_FX_ANIMATE = 25,
			UNIT_ABILITY_CHANGED = 26,
			VISUAL_FX_MOVED = 27,
			/// <summary>
			/// Several values have two aliases, such as UnitMoving and UnitStartedMove for 3, and
			/// ProjectileSpawnedFromUnit and ProjectileSpawnedFromUnToUn for 13; any of them
			/// compares equal to the upper-case member.
			/// </summary>
			PlayerLoadProgress = LOAD_PROGRESS, ReportLoadProgress = LOAD_PROGRESS, GameStateChanged = GAME_STATE_CHANGED,
			UnitSpawned = UNIT_SPAWNED, UnitMoving = UNIT_MOVING, UnitStartedMove = UNIT_MOVING, UnitMoved = UNIT_MOVED,
			UnitFinishedMove = UNIT_MOVED, UnitAttributeChanged = UNIT_ATTRIBUTE_CHANGED, UnitAttributesChanged = UNIT_ATTRIBUTE_CHANGED,
			UnitRemoved = UNIT_REMOVED, UnitWillRespawn = UNIT_WILL_RESPAWN, AbilityUsed = ABILITY_USED, UnitAbilityCommand = ABILITY_USED,
			AbilityFinished = ABILITY_FINISHED, VisualFxAppliedUnit = VISUAL_FX_APPLIED_UNIT, VisualFxAppliedLocation = VISUAL_FX_APPLIED_LOCATION,
			VisualFxRemoved = VISUAL_FX_REMOVED, ProjectileSpawnedFromUnit = PROJECTILE_SPAWNED_FROM_UNIT,
			ProjectileSpawnedFromUnToUn = PROJECTILE_SPAWNED_FROM_UNIT, ProjectileSpawnedFromTile = PROJECTILE_SPAWNED_FROM_TILE,
			ProjectileSpawnedFromTileToUn = PROJECTILE_SPAWNED_FROM_TILE, TeamScored = TEAM_SCORED, EffectAppliedTile = EFFECT_APPLIED_TILE,
			EffectApplied_Tile = EFFECT_APPLIED_TILE, EffectAppliedUnit = EFFECT_APPLIED_UNIT, EffectApplied = EFFECT_APPLIED_UNIT,
			EffectRemoved = EFFECT_REMOVED, GameLoad = GAME_LOAD, PlayerDisconnected = PLAYER_DISCONNECTED, PlayerReconnected = PLAYER_RECONNECTED,
			TextEvent = TEXT_EVENT, DrawRequested = DRAW_REQUESTED, DrawRejected = DRAW_REJECTED, VisualFxAnimate = VISUAL_FX_ANIMATE,
			UnitAbilityChanged = UNIT_ABILITY_CHANGED, VisualFxMoved = VISUAL_FX_MOVED
		}

		[ProtoMember(1)] public Type type;
		/// <summary>
		/// GameTime sits outside the payload tags 3 to 30, so it belongs to every type of update.
		/// </summary>
		[ProtoMember(2)] public float GameTime;
		[ProtoMember(3)] public LoadProgress LoadProgress;
		[ProtoMember(4)] public GameStateChange GameStateChanged;
		[ProtoMember(5)] public UnitSpawned UnitSpawned;
		[ProtoMember(6)] public UnitMoving UnitMoving;
		[ProtoMember(7)] public UnitMoved UnitMoved;
		[ProtoMember(8)] public UnitAttributeChanged UnitAttributeChanged;
		[ProtoMember(9)] public UnitRemoved UnitRemoved;
		[ProtoMember(10)] public UnitWillRespawn UnitWillRespawn;
		[ProtoMember(11)] public AbilityUsed AbilityUsed;
		[ProtoMember(12)] public AbilityFinished AbilityFinished;
		[ProtoMember(13)] public VisualFxAppliedUnit VisualFxAppliedUnit;
		[ProtoMember(14)] public VisualFxAppliedLocation VisualFxAppliedLocation;
		[ProtoMember(15)] public VisualFxRemoved VisualFxRemoved;
		[ProtoMember(16)] public ProjectileSpawnedFromUnit ProjectileSpawnedFromUnit;
		[ProtoMember(17)] public ProjectileSpawnedFromTile ProjectSpawnedFromTile;
		[ProtoMember(18)] public TeamScored TeamScored;
		[ProtoMember(19)] public EffectAppliedTile EffectAppliedTile;
		[ProtoMember(20)] public EffectAppliedUnit EffectAppliedUnit;
		[ProtoMember(21)] public EffectRemoved EffectRemoved;
		[ProtoMember(22)] public GameLoad GameLoad;
		[ProtoMember(23)] public PlayerDisconnected PlayerDisconnected;
		[ProtoMember(24)] public PlayerReconnected PlayerReconnected;
		[ProtoMember(25)] public TextEvent TextEvent;
		[ProtoMember(26)] public DrawRequested DrawRequested;
		[ProtoMember(27)] public DrawRejected DrawRejected;
		[ProtoMember(28)] public VisualFxAnimate VisualFxAnimate;
		[ProtoMember(29)] public UnitAbilityChanged UnitAbilityChanged;
		[ProtoMember(30)] public VisualFxMoved VisualFxMoved;
	}

	/// <summary>Inputs of one player (0 = the server) for one match.</summary>
	[ProtoContract]
	public class WrappedIncomingGameUpdate : ProtoMessage<WrappedIncomingGameUpdate>
	{
		[ProtoMember(1)] public string MatchId;
		[ProtoMember(2)] public int PlayerId;
		[ProtoMember(3)] public List<IncomingGameUpdate> Updates = new List<IncomingGameUpdate>();
	}

	/// <summary>Outputs of one game frame, for one player (0 = everyone).</summary>
	[ProtoContract]
	public class WrappedOutgoingGameUpdate : ProtoMessage<WrappedOutgoingGameUpdate>
	{
		[ProtoMember(1)] public string MatchId;
		[ProtoMember(2)] public int PlayerId;
		[ProtoMember(3)] public List<OutgoingGameUpdate> Updates = new List<OutgoingGameUpdate>();
	}

	/// <summary>
	/// A game state change, asked for or announced. State: the upper-case set is the game's; the presence manager's and
	/// the client's names are aliases (WaitingForPlayers NONE, PreparingGame LOADING, Resuming COUNTDOWN, Playing RUNNING).
	/// </summary>
	[ProtoContract]
	public class GameStateChange : ProtoMessage<GameStateChange>
	{
		/// <summary>
		/// An alias is only its number, whatever its wording: CountdownPaused is LOADING (1),
		/// WaitingForPlayersToLoad is COUNTDOWN (2) and SuddenPaused is PAUSED (4), so a switch on
		/// State sees them as those upper-case values and cannot list an alias and its upper-case
		/// member as separate cases.
		/// </summary>
		public enum State
		{
			NONE = 0,
			LOADING = 1,
			COUNTDOWN = 2,
			RUNNING = 3,
			PAUSED = 4,
			FINISHED = 5,
			WaitingForPlayers = NONE, PreparingGame = LOADING, Resuming = COUNTDOWN, Playing = RUNNING, Paused = PAUSED,
			RanOutOfTime = FINISHED, Ended = FINISHED,
			None = NONE, WaitingForPlayersToConnect = LOADING, CountdownPaused = LOADING, WaitingForPlayersToLoad = COUNTDOWN,
			Countdown = COUNTDOWN, Ready = COUNTDOWN, Running = RUNNING, RunningLive = RUNNING, Sudden = RUNNING, EXECUTION = RUNNING,
			Game = RUNNING, SuddenPaused = PAUSED, GameOver = FINISHED, GameEnd = FINISHED, Decided = FINISHED, Ejecting = FINISHED
		}

		/// <summary>
		/// DIRECTIVE to VICTOR have upper-case names; values 5 to 14 exist only in this spelling,
		/// and the five aliases at the end, such as Victory for VICTOR (4), add no new numbers.
		/// </summary>
		public enum Reason
		{
			DIRECTIVE = 0,
			ERROR = 1,
			SURRENDER = 2,
			CONSENSUS = 3,
			VICTOR = 4,
			PlayerDisconnected = 5,
			FailedToLoad = 6,
			AllPlayersConnected = 7,
			AutoResumed = 8,
			GameTimeout = 9,
			GameConcluded = 10,
			RematchRequired = 11,
			FinalBossDeath = 12,
			LastBaseTowerDeath = 13,
			LastHalfBaseTowersDeath = 14,
			OpponentDisconnect = PlayerDisconnected, LoadTimeout = FailedToLoad, Victory = VICTOR, ServerError = ERROR, QuitMatch = SURRENDER
		}

		[ProtoMember(1)] public State TargetState;
		[ProtoMember(2)] public Reason StateChangeReason;
		/// <summary>
		/// A list, so a result can name several victors or none.
		/// </summary>
		[ProtoMember(3)] public List<int> VictorPlayerIds = new List<int>();
		/// <summary>
		/// ScoreReceived and MaxScore are unsigned here, while TeamScored sends its scores as int.
		/// </summary>
		[ProtoMember(4)] public uint ScoreReceived;
		[ProtoMember(5)] public uint MaxScore;
		[ProtoMember(6)] public List<TeamResponse> Teams = new List<TeamResponse>();
		[ProtoMember(7)] public int CountDownSeconds;
	}

	/// <summary>
	/// Shared by both directions: IncomingGameUpdate.ReportLoadProgress and
	/// OutgoingGameUpdate.LoadProgress both use this message.
	/// </summary>
	[ProtoContract]
	public class LoadProgress : ProtoMessage<LoadProgress>
	{
		[ProtoMember(1)] public int PlayerId;
		[ProtoMember(2)] public float Progress;
	}

	/// <summary>
	/// The input form of a dropped connection; the output is the separate PlayerDisconnected
	/// message, which adds the remaining reconnect seconds and attempts.
	/// </summary>
	[ProtoContract]
	public class ReportPlayerDisconnect : ProtoMessage<ReportPlayerDisconnect>
	{
		[ProtoMember(1)] public int PlayerId;
	}

	[ProtoContract]
	public class ReportPlayerReconnect : ProtoMessage<ReportPlayerReconnect>
	{
		[ProtoMember(1)] public int PlayerId;
		[ProtoMember(2)] public bool HasGameState;
	}

	[ProtoContract]
	public class UseAbility : ProtoMessage<UseAbility>
	{
		[ProtoMember(1)] public int PlayerId;
		[ProtoMember(2)] public int UnitId;
		[ProtoMember(3)] public int AbilityIndex;
		/// <summary>
		/// Integer tile coordinates (SerialVector2i), unlike the float SerialVector2 positions in
		/// the visual-effect and projectile messages.
		/// </summary>
		[ProtoMember(4)] public SerialVector2i TargetLocation;
	}

	[ProtoContract]
	public class GameLoad : ProtoMessage<GameLoad>
	{
		[ProtoMember(1)] public Start Start;
		[ProtoMember(2)] public ReconnectConfig ReconnectConfig;
		/// <summary>
		/// Holds outgoing updates of its own, so a GAME_LOAD update nests one level of further
		/// updates inside it.
		/// </summary>
		[ProtoMember(3)] public List<OutgoingGameUpdate> Updates = new List<OutgoingGameUpdate>();
	}

	/// <summary>
	/// Limits for loading and reconnecting: the time limits are float seconds and the attempt limit
	/// an int count.
	/// </summary>
	[ProtoContract]
	public class ReconnectConfig : ProtoMessage<ReconnectConfig>
	{
		[ProtoMember(1)] public float MaxLoadSeconds;
		[ProtoMember(2)] public float MaxReconnectSeconds;
		[ProtoMember(3)] public int MaxReconnectAttempts;
		[ProtoMember(4)] public float TimerRegeneration;
	}

	[ProtoContract]
	public class UnitSpawned : ProtoMessage<UnitSpawned>
	{
		[ProtoMember(1)] public int PlayerId;
		[ProtoMember(2)] public int UnitId;
		[ProtoMember(3)] public string UnitName;
		[ProtoMember(4)] public bool PlayerControllable;
		[ProtoMember(5)] public SerialVector2i Location;
		[ProtoMember(6)] public string PrefabId;
	}

	[ProtoContract]
	public class UnitMoving : ProtoMessage<UnitMoving>
	{
		[ProtoMember(1)] public int PlayerId;
		[ProtoMember(2)] public int UnitId;
		[ProtoMember(3)] public SerialVector2i NextTile;
		[ProtoMember(4)] public float ArrivalDeltaSeconds;
		[ProtoMember(5)] public bool OwnsMovement;
		[ProtoMember(6)] public Animation Animation;
	}

	[ProtoContract]
	public class UnitMoved : ProtoMessage<UnitMoved>
	{
		[ProtoMember(1)] public int PlayerId;
		[ProtoMember(2)] public int UnitId;
		[ProtoMember(3)] public SerialVector2i CurrentTile;
	}

	/// <summary>One changed unit attribute; the client's spellings are aliases.</summary>
	[ProtoContract]
	public class UnitAttributeChanged : ProtoMessage<UnitAttributeChanged>
	{
		/// <summary>
		/// Values count by position from MaxHealth 0 to MaxEnergy 8; Disabled and Visible are the
		/// same numbers as IsDisabled (6) and IsVisible (7).
		/// </summary>
		public enum AttributeType { MaxHealth, Defense, Energy, Health, Speed, Spirit, IsDisabled, IsVisible, MaxEnergy, Disabled = IsDisabled, Visible = IsVisible }

		[ProtoMember(1)] public int PlayerId;
		[ProtoMember(2)] public int UnitId;
		[ProtoMember(3)] public AttributeType Attribute;
		/// <summary>
		/// There is a float, a vector and a bool form of the value, with deltas only for the float
		/// and vector forms.
		/// </summary>
		[ProtoMember(4)] public float FloatValue;
		[ProtoMember(5)] public float FloatDelta;
		[ProtoMember(6)] public SerialVector3 Vector3Value;
		[ProtoMember(7)] public SerialVector3 Vector3Delta;
		[ProtoMember(8)] public bool BoolValue;
	}

	[ProtoContract]
	public class UnitRemoved : ProtoMessage<UnitRemoved>
	{
		[ProtoMember(1)] public int PlayerId;
		[ProtoMember(2)] public int UnitId;
	}

	[ProtoContract]
	public class UnitWillRespawn : ProtoMessage<UnitWillRespawn>
	{
		[ProtoMember(1)] public int PlayerId;
		[ProtoMember(2)] public int UnitId;
		[ProtoMember(3)] public float RespawnTime;
	}

	[ProtoContract]
	public class AbilityUsed : ProtoMessage<AbilityUsed>
	{
		[ProtoMember(1)] public int AbilityIndex;
		[ProtoMember(2)] public int SourcePlayerId;
		[ProtoMember(3)] public int SourceUnitId;
		[ProtoMember(4)] public SerialVector2i TargetLocation;
		[ProtoMember(5)] public bool DidHit;
		[ProtoMember(6)] public string AbilityName;
	}

	[ProtoContract]
	public class AbilityFinished : ProtoMessage<AbilityFinished>
	{
		[ProtoMember(1)] public int PlayerId;
		[ProtoMember(2)] public int UnitId;
		[ProtoMember(3)] public int AbilityIndex;
	}

	[ProtoContract]
	public class UnitAbilityChanged : ProtoMessage<UnitAbilityChanged>
	{
		/// <summary>
		/// Tag 1 is UnitId and tag 2 PlayerId here, the reverse of the messages around it, and
		/// AbilityIndex is uint here but int in UseAbility and AbilityFinished.
		/// </summary>
		[ProtoMember(1)] public int UnitId;
		[ProtoMember(2)] public int PlayerId;
		[ProtoMember(3)] public uint AbilityIndex;
		[ProtoMember(4)] public bool Enabled;
		[ProtoMember(5)] public string AbilityName;
	}

	[ProtoContract]
	public class VisualFxAppliedUnit : ProtoMessage<VisualFxAppliedUnit>
	{
		/// <summary>
		/// FxId is also the only field of VisualFxRemoved and the first field of VisualFxMoved.
		/// </summary>
		[ProtoMember(1)] public int FxId;
		[ProtoMember(2)] public string PrefabId;
		[ProtoMember(3)] public int PlayerId;
		[ProtoMember(4)] public int UnitId;
		[ProtoMember(5)] public float Duration;
		[ProtoMember(6)] public VisualFxSpawnSlot FxSlot;
		[ProtoMember(7)] public List<string> AudioIds = new List<string>();
	}

	[ProtoContract]
	public class VisualFxAppliedLocation : ProtoMessage<VisualFxAppliedLocation>
	{
		[ProtoMember(1)] public int FxId;
		[ProtoMember(2)] public string PrefabId;
		[ProtoMember(3)] public SerialVector2 Location;
		[ProtoMember(4)] public SerialVector2 FacingDirection;
		[ProtoMember(5)] public float Duration;
		[ProtoMember(6)] public List<string> AudioIds = new List<string>();
	}

	[ProtoContract]
	public class VisualFxRemoved : ProtoMessage<VisualFxRemoved>
	{
		[ProtoMember(1)] public int FxId;
	}

	[ProtoContract]
	public class VisualFxAnimate : ProtoMessage<VisualFxAnimate>
	{
		/// <summary>
		/// Keyed by StaticId rather than FxId; EffectAppliedTile carries a StaticFxId field of the
		/// same int type.
		/// </summary>
		[ProtoMember(1)] public int StaticId;
		[ProtoMember(2)] public Animation AnimateType;
	}

	[ProtoContract]
	public class VisualFxMoved : ProtoMessage<VisualFxMoved>
	{
		[ProtoMember(1)] public int FxId;
		[ProtoMember(2)] public SerialVector2 TileLocation;
		[ProtoMember(3)] public SerialVector2 FacingDirection;
	}

	[ProtoContract]
	public class ProjectileSpawnedFromUnit : ProtoMessage<ProjectileSpawnedFromUnit>
	{
		[ProtoMember(1)] public int FxId;
		[ProtoMember(2)] public string PrefabId;
		[ProtoMember(3)] public VisualFxSpawnSlot ProjectileSlot;
		[ProtoMember(4)] public int SourcePlayerId;
		[ProtoMember(5)] public int SourceUnitId;
		[ProtoMember(6)] public SerialVector2 TargetLocation;
		[ProtoMember(7)] public float Duration;
		[ProtoMember(8)] public float ElapsedDuration;
	}

	[ProtoContract]
	public class ProjectileSpawnedFromTile : ProtoMessage<ProjectileSpawnedFromTile>
	{
		[ProtoMember(1)] public int FxId;
		[ProtoMember(2)] public string PrefabId;
		[ProtoMember(3)] public VisualFxSpawnSlot ProjectileSlot;
		[ProtoMember(4)] public SerialVector2 SourceLocation;
		[ProtoMember(5)] public SerialVector2 TargetLocation;
		[ProtoMember(6)] public float Duration;
		[ProtoMember(7)] public float ElapsedDuration;
		/// <summary>
		/// Only the tile-launched projectile carries an EffectId; the unit-launched one has none.
		/// </summary>
		[ProtoMember(8)] public int EffectId;
	}

	[ProtoContract]
	public class TeamScored : ProtoMessage<TeamScored>
	{
		[ProtoMember(1)] public int TeamId;
		[ProtoMember(2)] public int TeamScore;
		[ProtoMember(3)] public int MaxScore;
	}

	[ProtoContract]
	public class EffectAppliedTile : ProtoMessage<EffectAppliedTile>
	{
		[ProtoMember(1)] public int EffectId;
		[ProtoMember(2)] public string EffectName;
		[ProtoMember(3)] public SerialVector2i Location;
		/// <summary>
		/// CurrentHealth and HealthDelta are ints here, while UnitAttributeChanged sends its values
		/// as float.
		/// </summary>
		[ProtoMember(4)] public int CurrentHealth;
		[ProtoMember(5)] public int HealthDelta;
		[ProtoMember(6)] public int StaticFxId;
		[ProtoMember(7)] public int SourcePlayerId;
		[ProtoMember(8)] public int SourceUnitId;
	}

	[ProtoContract]
	public class EffectAppliedUnit : ProtoMessage<EffectAppliedUnit>
	{
		[ProtoMember(1)] public int EffectId;
		[ProtoMember(2)] public string EffectName;
		[ProtoMember(3)] public int PlayerId;
		[ProtoMember(4)] public int UnitId;
		[ProtoMember(5)] public float Duration;
		[ProtoMember(6)] public int CurrentCharge;
		[ProtoMember(7)] public int SourcePlayerId;
		[ProtoMember(8)] public int SourceUnitId;
	}

	[ProtoContract]
	public class EffectRemoved : ProtoMessage<EffectRemoved>
	{
		/// <summary>
		/// Carries only the id, with no tile, unit or name.
		/// </summary>
		[ProtoMember(1)] public int EffectId;
	}

	[ProtoContract]
	public class PlayerDisconnected : ProtoMessage<PlayerDisconnected>
	{
		[ProtoMember(1)] public int PlayerId;
		/// <summary>
		/// Remaining time is float seconds and remaining attempts an int, the same types as
		/// ReconnectConfig's limits.
		/// </summary>
		[ProtoMember(2)] public float RemainingReconnectSeconds;
		[ProtoMember(3)] public int RemainingReconnectAttempts;
	}

	[ProtoContract]
	public class PlayerReconnected : ProtoMessage<PlayerReconnected>
	{
		[ProtoMember(1)] public int PlayerId;
		[ProtoMember(2)] public float RemainingReconnectSeconds;
		[ProtoMember(3)] public int RemainingReconnectAttempts;
	}

	/// <summary>A floating text at a tile; the client's spellings are aliases.</summary>
	[ProtoContract]
	public class TextEvent : ProtoMessage<TextEvent>
	{
		/// <summary>
		/// Values count by position, UnitBlocked 0 to Custom 5; the five aliases reuse those
		/// numbers, e.g. Pull is Up (3).
		/// </summary>
		public enum Message { UnitBlocked, Dodge, Push, Up, AbsorbPanel, Custom, Blocked = UnitBlocked, Dodged = Dodge, Knocked = Push, Pull = Up, Absorbed = AbsorbPanel }

		[ProtoMember(1)] public SerialVector2i Location;
		[ProtoMember(2)] public Message MessageType;
		[ProtoMember(3)] public string CustomText;
	}

	[ProtoContract]
	public class DrawRequested : ProtoMessage<DrawRequested>
	{
		/// <summary>
		/// A single requester here, while DrawRejected lists several ids along with a float block
		/// time.
		/// </summary>
		[ProtoMember(1)] public int RequesterId;
	}

	[ProtoContract]
	public class DrawRejected : ProtoMessage<DrawRejected>
	{
		[ProtoMember(1)] public List<int> RequesterIds = new List<int>();
		[ProtoMember(2)] public float BlockTime;
	}
}
