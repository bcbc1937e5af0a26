/// <summary>
/// One config blob or language table each; the name is also the file name of its cached copy.
/// </summary>
public enum ConfigKey
{
	UpgradeConf,
	PricingConf,
	UnitConf,
	SinglePlayerMissions,
	IapConf,
	StoreConf,
	ClientStats,
	ArmyConstraintsConf,
	ConnectionConf,
	BannerNotices,
	NewsNotices,
	UnitLevelConf,
	GemConf,
	ChestConf,
	ServerFlagConf,
	English,
	French,
	German,
	Turkish,
	Russian
}
