/*
 * Shared data types that the module messages embed: currencies, market, owned units and gems,
 * chests, mission results, purchasable products, army limits, feature toggles, user identity, A/B
 * test settings and alerts. Inside namespace TickApi, the name Gem resolves to the Gem declared
 * here, not to TickShared.Gem, even in files that have a using directive for TickShared.
 */
using System.Collections.Generic;
using ProtoBuf;
using TickShared;

namespace TickApi
{
	/// <summary>
	/// Both enums start at 1, so 0 is what an unset field decodes to, and it names no currency or
	/// market.
	/// </summary>
	public enum CurrencyEnum { Bp = 1, Qp }

	public enum MarketEnum { Google = 1 }

	[ProtoContract]
	public class Unit : ProtoMessage<Unit>
	{
		[ProtoMember(1)] public string UnitId;
		[ProtoMember(2)] public int Xp;
		/// <summary>
		/// Each entry is a byte array of the same form as Gem.Id.
		/// </summary>
		[ProtoMember(3)] public List<byte[]> GemIds = new List<byte[]>();
		[ProtoMember(4)] public bool Deleted;
	}

	[ProtoContract]
	public class Gem : ProtoMessage<Gem>
	{
		[ProtoMember(1)] public byte[] Id;
		[ProtoMember(2)] public string Type;
		/// <summary>
		/// Unlike TickShared.Gem, which carries full UnitAttribute modifiers, this form lists
		/// attributes as bare uint ids.
		/// </summary>
		[ProtoMember(3)] public List<uint> AttributeIds = new List<uint>();
	}

	[ProtoContract]
	public class MysteryChest : ProtoMessage<MysteryChest>
	{
		[ProtoMember(1)] public string ChestId;
		[ProtoMember(2)] public List<Gem> Gems = new List<Gem>();
	}

	[ProtoContract]
	public class MissionResult : ProtoMessage<MissionResult>
	{
		[ProtoMember(1)] public string MissionId;
		[ProtoMember(2)] public bool Completed;
		[ProtoMember(3)] public uint Stars;
		[ProtoMember(4)] public uint HighScore;
		[ProtoMember(5)] public uint BpEarned;
		[ProtoMember(6)] public uint QpEarned;
	}

	[ProtoContract]
	public class IapProduct : ProtoMessage<IapProduct>
	{
		[ProtoMember(1)] public string Sku;
		[ProtoMember(2)] public uint BaseValue;
		[ProtoMember(3)] public uint BonusValue;
	}

	[ProtoContract]
	public class ArmyConstraints : ProtoMessage<ArmyConstraints>
	{
		/// <summary>
		/// Holds one entry per tier limit; nothing here stops two entries from naming the same
		/// Tier.
		/// </summary>
		[ProtoMember(1)] public List<MaxUnitsByTier> MaxUnits = new List<MaxUnitsByTier>();
	}

	[ProtoContract]
	public class MaxUnitsByTier : ProtoMessage<MaxUnitsByTier>
	{
		[ProtoMember(1)] public uint Tier;
		[ProtoMember(2)] public uint MaxUnits;
	}

	[ProtoContract]
	public class ToggleFeatures : ProtoMessage<ToggleFeatures>
	{
		[ProtoMember(1)] public string FeatureName;
		[ProtoMember(2)] public bool Status;
	}

	[ProtoContract]
	public class UserData : ProtoMessage<UserData>
	{
		[ProtoMember(1)] public byte[] Uid;
		[ProtoMember(2)] public string DisplayName;
		[ProtoMember(3)] public string Email;
		[ProtoMember(4)] public string AnalyticsId;
		[ProtoMember(5)] public string TestGroup;
	}

	[ProtoContract]
	public class ChallengeUser : ProtoMessage<ChallengeUser>
	{
		[ProtoMember(1)] public byte[] Uid;
		[ProtoMember(2)] public string Username;
	}

	[ProtoContract]
	public class TestConf : ProtoMessage<TestConf>
	{
		[ProtoMember(1)] public AbTest AbTest;
		[ProtoMember(2)] public List<ImplementedTest> ImplementedTests = new List<ImplementedTest>();
	}

	[ProtoContract]
	public class AbTest : ProtoMessage<AbTest>
	{
		[ProtoMember(1)] public string AbTestName;
		[ProtoMember(2)] public string AbTestGroup;
	}

	[ProtoContract]
	public class ImplementedTest : ProtoMessage<ImplementedTest>
	{
		[ProtoMember(1)] public string ImplementedTestName;
		[ProtoMember(2)] public string ImplementedTestConfiguration;
	}

	[ProtoContract]
	public class Alert : ProtoMessage<Alert>
	{
		/// <summary>
		/// popup (1) is the only kind, and its content travels in Popup. An unset alert_type
		/// decodes as 0.
		/// </summary>
		public enum AlertType { popup = 1 }

		[ProtoMember(1)] public AlertType alert_type;
		[ProtoMember(2)] public PopupAlert Popup;
	}

	[ProtoContract]
	public class PopupAlert : ProtoMessage<PopupAlert>
	{
		[ProtoMember(1)] public uint Id;
		[ProtoMember(2)] public string Title;
		[ProtoMember(3)] public string Text;
		[ProtoMember(4)] public string Action;
	}
}
