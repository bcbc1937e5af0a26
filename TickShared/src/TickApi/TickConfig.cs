/*
 * Messages of the config module. A GetVersions request has no argument and returns a version
 * string per config, plus a Client value and feature toggles. A GetConfig request sets a flag per
 * wanted config and gets back each one. Fields 1 to 20 hold the same config names at the same
 * numbers in GetConfig, GetVersionsResponse and GetConfigResponse.
 */
using System.Collections.Generic;
using ProtoBuf;
using TickShared;

namespace TickApi
{
	[ProtoContract]
	public class TickConfig : ProtoMessage<TickConfig>
	{
		/// <summary>
		/// Starts at 1. ResponseEnum uses the same numbers, so a reply's Response can equal its
		/// request's Function.
		/// </summary>
		public enum FunctionEnum { GetVersions = 1, GetConfig }

		[ProtoMember(1)] public FunctionEnum Function;
		[ProtoMember(2)] public GetConfig GetConfig;
	}

	// Each flag asks for one config; IapConf names the market whose products are wanted.
	[ProtoContract]
	public class GetConfig : ProtoMessage<GetConfig>
	{
		[ProtoMember(1)] public bool UpgradeConf;
		[ProtoMember(2)] public bool PricingConf;
		[ProtoMember(3)] public bool UnitConf;
		[ProtoMember(4)] public bool SinglePlayerMissions;
		/// <summary>
		/// Unlike its neighbours, this is a MarketEnum, not a bool. Left unset, it decodes as 0,
		/// which is no market, while Google is 1.
		/// </summary>
		[ProtoMember(5)] public MarketEnum IapConf;
		[ProtoMember(6)] public bool StoreConf;
		[ProtoMember(7)] public bool ClientStats;
		[ProtoMember(8)] public bool ArmyConstraintsConf;
		[ProtoMember(9)] public bool ConnectionConf;
		[ProtoMember(10)] public bool BannerNotices;
		[ProtoMember(11)] public bool NewsNotices;
		[ProtoMember(12)] public bool UnitLevelConf;
		[ProtoMember(13)] public bool GemConf;
		[ProtoMember(14)] public bool ChestConf;
		[ProtoMember(15)] public bool ServerFlagConf;
		[ProtoMember(16)] public bool EnglishLangConf;
		[ProtoMember(17)] public bool FrenchLangConf;
		[ProtoMember(18)] public bool GermanLangConf;
		[ProtoMember(19)] public bool TurkishLangConf;
		[ProtoMember(20)] public bool RussianLangConf;
	}

	[ProtoContract]
	public class TickConfigResponse : ProtoMessage<TickConfigResponse>
	{
		public enum ResponseEnum { GetVersions = 1, GetConfig }

		[ProtoMember(1)] public ResponseEnum Response;
		[ProtoMember(2)] public GetVersionsResponse GetVersions;
		[ProtoMember(3)] public GetConfigResponse GetConfig;
	}

	// Version stamps of each config.
	[ProtoContract]
	public class GetVersionsResponse : ProtoMessage<GetVersionsResponse>
	{
		[ProtoMember(1)] public string UpgradeConf;
		[ProtoMember(2)] public string PricingConf;
		[ProtoMember(3)] public string UnitConf;
		[ProtoMember(4)] public string SinglePlayerMissions;
		[ProtoMember(5)] public string IapConf;
		[ProtoMember(6)] public string StoreConf;
		[ProtoMember(7)] public string ClientStats;
		[ProtoMember(8)] public string ArmyConstraintsConf;
		[ProtoMember(9)] public string ConnectionConf;
		[ProtoMember(10)] public string BannerNotices;
		[ProtoMember(11)] public string NewsNotices;
		[ProtoMember(12)] public string UnitLevelConf;
		[ProtoMember(13)] public string GemConf;
		[ProtoMember(14)] public string ChestConf;
		[ProtoMember(15)] public string ServerFlagConf;
		[ProtoMember(16)] public string EnglishLangConf;
		[ProtoMember(17)] public string FrenchLangConf;
		[ProtoMember(18)] public string GermanLangConf;
		[ProtoMember(19)] public string TurkishLangConf;
		[ProtoMember(20)] public string RussianLangConf;
		/// <summary>
		/// Client and Features have no counterpart in GetConfig or GetConfigResponse. Features
		/// lists named on/off toggles.
		/// </summary>
		[ProtoMember(21)] public string Client;
		[ProtoMember(22)] public List<ToggleFeatures> Features = new List<ToggleFeatures>();
	}

	// The IAP products and army constraints come inline; the other configs as URLs to fetch.
	[ProtoContract]
	public class GetConfigResponse : ProtoMessage<GetConfigResponse>
	{
		[ProtoMember(1)] public string UpgradeConf;
		[ProtoMember(2)] public string PricingConf;
		[ProtoMember(3)] public string UnitConf;
		[ProtoMember(4)] public string SinglePlayerMissions;
		/// <summary>
		/// Each IapProduct carries a Sku with a BaseValue and a BonusValue.
		/// </summary>
		[ProtoMember(5)] public List<IapProduct> IapConf = new List<IapProduct>();
		[ProtoMember(6)] public string StoreConf;
		[ProtoMember(7)] public string ClientStats;
		/// <summary>
		/// ArmyConstraints lists per-tier MaxUnitsByTier caps. Like other nested messages, it is
		/// null when absent from the reply.
		/// </summary>
		[ProtoMember(8)] public ArmyConstraints ArmyConstraintsConf;
		[ProtoMember(9)] public string ConnectionConf;
		[ProtoMember(10)] public string BannerNotices;
		[ProtoMember(11)] public string NewsNotices;
		[ProtoMember(12)] public string UnitLevelConf;
		[ProtoMember(13)] public string GemConf;
		[ProtoMember(14)] public string ChestConf;
		[ProtoMember(15)] public string ServerFlagConf;
		[ProtoMember(16)] public string EnglishLangConf;
		[ProtoMember(17)] public string FrenchLangConf;
		[ProtoMember(18)] public string GermanLangConf;
		[ProtoMember(19)] public string TurkishLangConf;
		[ProtoMember(20)] public string RussianLangConf;
	}
}
