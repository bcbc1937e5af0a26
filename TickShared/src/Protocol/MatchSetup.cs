/*
 * Describes a match to be started and what comes back from it, as protobuf-net contracts. Start
 * carries the match id, seed, map, a GameMode and Teams. Each Team holds Players, each Player
 * holds StartingUnits with Gems and UnitAttribute modifiers, and a Player may also hold an
 * AiSetting. TeamResponse, PlayerResponse and UnitResponse report energy spent per player and per
 * unit. Every type derives from ProtoMessage<T>, so it is read and written through that base's
 * static Deserialize and SerializeToBytes. List fields start as empty lists, so a decoded message
 * with no entries leaves them empty rather than null.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace TickShared
{
	/// <summary>Everything a game is created from.</summary>
	[ProtoContract]
	public class Start : ProtoMessage<Start>
	{
		[ProtoMember(1)] public string MatchId;
		[ProtoMember(2)] public GameMode GameMode;
		[ProtoMember(3)] public uint RandomSeed;
		[ProtoMember(4)] public string MapName;
		[ProtoMember(5)] public List<Team> Teams = new List<Team>();
	}

	[ProtoContract]
	public class GameMode : ProtoMessage<GameMode>
	{
		/// <summary>
		/// The capitalised names are aliases with the same numbers (Deathmatch = DEATHMATCH = 0,
		/// Tutorial = TUTORIAL = 2), so either spelling encodes identically; HARDCORE (1) has no
		/// alias.
		/// </summary>
		public enum Type { DEATHMATCH, HARDCORE, TUTORIAL, Deathmatch = DEATHMATCH, Tutorial = TUTORIAL }

		/// <summary>
		/// Left unset, type decodes as 0, which is DEATHMATCH. Only Deathmatch and Tutorial have a
		/// settings sub-message; HARDCORE has none here.
		/// </summary>
		[ProtoMember(1)] public Type type;
		[ProtoMember(2)] public DeathmatchGameMode Deathmatch;
		[ProtoMember(3)] public TutorialGameMode Tutorial;
	}

	[ProtoContract]
	public class DeathmatchGameMode : ProtoMessage<DeathmatchGameMode>
	{
		[ProtoMember(1)] public uint WinningScore;
	}

	[ProtoContract]
	public class TutorialGameMode : ProtoMessage<TutorialGameMode>
	{
		[ProtoMember(1)] public uint WinningScore;
	}

	[ProtoContract]
	public class Team : ProtoMessage<Team>
	{
		[ProtoMember(1)] public List<Player> Players = new List<Player>();
	}

	/// <summary>A player of a match; AiSetting null = human.</summary>
	[ProtoContract]
	public class Player : ProtoMessage<Player>
	{
		[ProtoMember(1)] public int Id;
		[ProtoMember(2)] public string Name;
		[ProtoMember(3)] public List<StartingUnit> Units = new List<StartingUnit>();
		[ProtoMember(4)] public AiSetting AiSetting;
	}

	[ProtoContract]
	public class StartingUnit : ProtoMessage<StartingUnit>
	{
		[ProtoMember(1)] public string Name;
		[ProtoMember(2)] public List<UnitAttribute> Attributes = new List<UnitAttribute>();
		[ProtoMember(3)] public List<Gem> Gems = new List<Gem>();
		[ProtoMember(4)] public uint Xp;
	}

	[ProtoContract]
	public class Gem : ProtoMessage<Gem>
	{
		[ProtoMember(1)] public List<UnitAttribute> Attributes = new List<UnitAttribute>();
		[ProtoMember(2)] public string GemType;
	}

	/// <summary>A relative modifier of one unit attribute; the client's spellings are aliases.</summary>
	[ProtoContract]
	public class UnitAttribute : ProtoMessage<UnitAttribute>
	{
		public enum UnitAttributeType
		{
			/// <summary>
			/// Values run from 0 to 11 in this order, so FireDefense is 4, Health is 8 and gainedXp
			/// is 11. The aliases below reuse those numbers: Attack and power are both 3, and
			/// PhysicalResist and DefenseNormal are both 4. On the wire and in comparisons, an
			/// alias can't be told from its target.
			/// </summary>
			FireDamage, AirDamage, WaterDamage, AllDamage, FireDefense, AirDefense, WaterDefense, AllDefense, Health, Spirit, speed, gainedXp,
			Attack = AllDamage, power = AllDamage, DefenseNormal = FireDefense, DefenseSpecial = AirDefense, DefenseAbility = WaterDefense,
			PhysicalResist = FireDefense, MagicalResist = AirDefense, TechnicalResist = WaterDefense, DefenseAll = AllDefense,
			MaxHealthBase = Health, maxHealth = Health
		}

		[ProtoMember(1)] public UnitAttributeType Id;
		[ProtoMember(2)] public float Modifier;
	}

	/// <summary>AI commander settings: ActionWeights (at most 3), delays in ms.</summary>
	[ProtoContract]
	public class AiSetting : ProtoMessage<AiSetting>
	{
		[ProtoMember(1)] public List<uint> ActionWeights = new List<uint>();
		[ProtoMember(2)] public uint MinDelay;
		[ProtoMember(3)] public uint MaxDelay;
	}

	[ProtoContract]
	public class TeamResponse : ProtoMessage<TeamResponse>
	{
		[ProtoMember(1)] public List<PlayerResponse> Players = new List<PlayerResponse>();
	}

	[ProtoContract]
	public class PlayerResponse : ProtoMessage<PlayerResponse>
	{
		[ProtoMember(1)] public int Id;
		/// <summary>
		/// EnergySpent is signed here, while the campaign's ReportMission and ReportMissionUnit use
		/// uint for energy.
		/// </summary>
		[ProtoMember(2)] public int EnergySpent;
		[ProtoMember(3)] public List<UnitResponse> Units = new List<UnitResponse>();
	}

	[ProtoContract]
	public class UnitResponse : ProtoMessage<UnitResponse>
	{
		[ProtoMember(1)] public int UnitIndex;
		[ProtoMember(2)] public int EnergySpent;
	}
}
