/*
 * Protobuf contract for inventory and unit management. A TickManager request sets Function and
 * fills the sub-message that matches it; RetrieveInventory, RetrieveStats and RemoveUnit have no
 * request field here. TickManagerResponse mirrors this with a Response value and one reply field
 * per kind, plus MatchRecorded, a kind that FunctionEnum does not name. Most replies pair a Result
 * flag with their own ErrorEnum, while the inventory, stats and match replies return data instead.
 */
using System.Collections.Generic;
using ProtoBuf;
using TickShared;

namespace TickApi
{
	[ProtoContract]
	public class TickManager : ProtoMessage<TickManager>
	{
		/// <summary>
		/// Values run from 1 in declaration order (RetrieveInventory = 1, RetrieveStats = 2, up to
		/// SellGem = 10), and the first ten ResponseEnum values share these names and numbers.
		/// </summary>
		public enum FunctionEnum { RetrieveInventory = 1, RetrieveStats, AddUnit, RemoveUnit, LevelUnit, UpgradeUnit, AddChest, EquipGem, UnequipGem, SellGem }

		[ProtoMember(1)] public FunctionEnum Function;
		/// <summary>
		/// Field numbers 2 to 8 follow FunctionEnum order, skipping the kinds without a payload;
		/// renumbering a member breaks messages already encoded with the old number.
		/// </summary>
		[ProtoMember(2)] public AddUnit AddUnit;
		[ProtoMember(3)] public LevelUnit LevelUnit;
		[ProtoMember(4)] public UpgradeUnit UpgradeUnit;
		[ProtoMember(5)] public AddChest AddChest;
		[ProtoMember(6)] public EquipGem EquipGem;
		[ProtoMember(7)] public UnequipGem UnequipGem;
		[ProtoMember(8)] public SellGem SellGem;
	}

	[ProtoContract]
	public class AddUnit : ProtoMessage<AddUnit>
	{
		[ProtoMember(1)] public string UnitId;
		[ProtoMember(2)] public CurrencyEnum Currency;
	}

	[ProtoContract]
	public class LevelUnit : ProtoMessage<LevelUnit>
	{
		[ProtoMember(1)] public uint Index;
		[ProtoMember(2)] public CurrencyEnum Currency;
	}

	[ProtoContract]
	public class UpgradeUnit : ProtoMessage<UpgradeUnit>
	{
		/// <summary>
		/// Carries both an Index and a UnitId, whereas LevelUnit sends only the Index.
		/// </summary>
		[ProtoMember(1)] public uint Index;
		[ProtoMember(2)] public string UnitId;
		[ProtoMember(3)] public CurrencyEnum Currency;
	}

	[ProtoContract]
	public class AddChest : ProtoMessage<AddChest>
	{
		[ProtoMember(1)] public string ChestId;
		[ProtoMember(2)] public CurrencyEnum Currency;
	}

	[ProtoContract]
	public class EquipGem : ProtoMessage<EquipGem>
	{
		[ProtoMember(1)] public uint Index;
		/// <summary>
		/// Gems are named by raw bytes, while units and chests are named by strings.
		/// </summary>
		[ProtoMember(2)] public byte[] GemId;
	}

	[ProtoContract]
	public class UnequipGem : ProtoMessage<UnequipGem>
	{
		[ProtoMember(1)] public uint Index;
		[ProtoMember(2)] public byte[] GemId;
	}

	[ProtoContract]
	public class SellGem : ProtoMessage<SellGem>
	{
		[ProtoMember(1)] public byte[] GemId;
	}

	[ProtoContract]
	public class TickManagerResponse : ProtoMessage<TickManagerResponse>
	{
		/// <summary>
		/// MatchRecorded = 11 continues the shared numbering but has no request counterpart in
		/// FunctionEnum.
		/// </summary>
		public enum ResponseEnum { RetrieveInventory = 1, RetrieveStats, AddUnit, RemoveUnit, LevelUnit, UpgradeUnit, AddChest, EquipGem, UnequipGem, SellGem, MatchRecorded }

		[ProtoMember(1)] public ResponseEnum Response;
		[ProtoMember(2)] public RetrieveInventoryResponse RetrieveInventory;
		[ProtoMember(3)] public RetrieveStatsResponse RetrieveStats;
		[ProtoMember(4)] public AddUnitResponse AddUnit;
		[ProtoMember(5)] public RemoveUnitResponse RemoveUnit;
		[ProtoMember(6)] public LevelUnitResponse LevelUnit;
		[ProtoMember(7)] public UpgradeUnitResponse UpgradeUnit;
		[ProtoMember(8)] public AddChestResponse AddChest;
		[ProtoMember(9)] public EquipGemResponse EquipGem;
		[ProtoMember(10)] public UnequipGemResponse UnequipGem;
		[ProtoMember(11)] public SellGemResponse SellGem;
		[ProtoMember(12)] public MatchRecordedResponse MatchRecorded;
	}

	[ProtoContract]
	public class RetrieveInventoryResponse : ProtoMessage<RetrieveInventoryResponse>
	{
		/// <summary>
		/// Lists start empty rather than null, so a reply decoded with no units or gems still gives
		/// empty lists.
		/// </summary>
		[ProtoMember(1)] public List<Unit> Units = new List<Unit>();
		[ProtoMember(2)] public List<Gem> Gems = new List<Gem>();
	}

	[ProtoContract]
	public class RetrieveStatsResponse : ProtoMessage<RetrieveStatsResponse>
	{
		[ProtoMember(1)] public uint Bp;
		[ProtoMember(2)] public uint Qp;
		/// <summary>
		/// The same WinLossDraw shape is reused for three modes of play.
		/// </summary>
		[ProtoMember(3)] public WinLossDraw Pvp;
		[ProtoMember(4)] public WinLossDraw Ai;
		[ProtoMember(5)] public WinLossDraw Campaign;
		[ProtoMember(6)] public TournamentPoints TournamentPoints;
		[ProtoMember(7)] public UserElo Elo;
	}

	[ProtoContract]
	public class WinLossDraw : ProtoMessage<WinLossDraw>
	{
		[ProtoMember(1)] public uint Wins;
		[ProtoMember(2)] public uint Losses;
		[ProtoMember(3)] public uint Draws;
	}

	[ProtoContract]
	public class TournamentPoints : ProtoMessage<TournamentPoints>
	{
		[ProtoMember(1)] public uint Score;
		[ProtoMember(2)] public uint Rank;
	}

	[ProtoContract]
	public class UserElo : ProtoMessage<UserElo>
	{
		[ProtoMember(1)] public uint PvpElo;
	}

	[ProtoContract]
	public class AddUnitResponse : ProtoMessage<AddUnitResponse>
	{
		/// <summary>
		/// As with every ErrorEnum in this file, values start at 1, so the default 0 of an unset
		/// Error names no error.
		/// </summary>
		public enum ErrorEnum { NotPurchasable = 1, Unaffordable }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
	}

	[ProtoContract]
	public class RemoveUnitResponse : ProtoMessage<RemoveUnitResponse>
	{
		[ProtoMember(1)] public bool Result;
	}

	[ProtoContract]
	public class LevelUnitResponse : ProtoMessage<LevelUnitResponse>
	{
		public enum ErrorEnum { BadUnit = 1, DeletedUnit, MaxLevel, Unaffordable }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
	}

	[ProtoContract]
	public class UpgradeUnitResponse : ProtoMessage<UpgradeUnitResponse>
	{
		public enum ErrorEnum { DeletedUnit = 1, Requirements, Unaffordable }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
	}

	[ProtoContract]
	public class AddChestResponse : ProtoMessage<AddChestResponse>
	{
		public enum ErrorEnum { NotPurchasable = 1, Unaffordable, MaxGems }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
		/// <summary>
		/// Like the inventory lists, this starts empty, so a reply with no gems decodes to an empty
		/// list.
		/// </summary>
		[ProtoMember(3)] public List<Gem> Gems = new List<Gem>();
	}

	[ProtoContract]
	public class EquipGemResponse : ProtoMessage<EquipGemResponse>
	{
		public enum ErrorEnum { BadUnit = 1, BadGemId, AlreadyEquipped, MaxGems }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
	}

	[ProtoContract]
	public class UnequipGemResponse : ProtoMessage<UnequipGemResponse>
	{
		public enum ErrorEnum { BadUnit = 1, NotEquipped }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
	}

	[ProtoContract]
	public class SellGemResponse : ProtoMessage<SellGemResponse>
	{
		public enum ErrorEnum { BadGemId = 1, InvalidPrice }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
	}

	[ProtoContract]
	public class MatchRecordedResponse : ProtoMessage<MatchRecordedResponse>
	{
		public enum ResultEnum { Win = 1, Loss, Draw }

		[ProtoMember(1)] public string MatchId;
		[ProtoMember(2)] public ResultEnum Result;
		[ProtoMember(3)] public uint Award;
		[ProtoMember(4)] public uint TpEarned;
		[ProtoMember(5)] public MysteryChest Chest;
		[ProtoMember(6)] public MissionResult MissionResult;
	}
}
