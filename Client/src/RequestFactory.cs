/*
 * Each method builds one ServerInbound for one server module: it creates that module's message
 * with the asked function and allocates a body only for the functions its switch or if names. It
 * sets ApiModule in the same statement as the matching module field, so the tag and the filled
 * field always agree. Callers then fill the body and send it, as UsernameValidator does with
 * UserExists.Username before GameSocket.Send.
 */
using TickApi;

// Builds a request frame: the module set, its function set and that function's body allocated for the caller to fill.
public static class RequestFactory
{
	public static ServerInbound CreateUserRequest(MmppUser.FunctionEnum function)
	{
		var module = new MmppUser { Function = function };
		// A function with no case here leaves the module with only Function set and no body
		// allocated, so a caller that needs a body for such a function has to allocate it itself.
		switch (function)
		{
			case MmppUser.FunctionEnum.UserExists: module.UserExists = new UserExists(); break;
			case MmppUser.FunctionEnum.UserAuth: module.UserAuth = new UserAuth(); break;
			case MmppUser.FunctionEnum.UserCreate: module.UserCreate = new UserCreate(); break;
			case MmppUser.FunctionEnum.ResetPassword: module.ResetPassword = new ResetPassword(); break;
			case MmppUser.FunctionEnum.EmailVerify: module.EmailVerify = new EmailVerify(); break;
		}
		return new ServerInbound { ApiModule = ServerInbound.ApiModuleEnum.MmppUser, MmppUser = module };
	}

	public static ServerInbound CreateConfigRequest(TickConfig.FunctionEnum function)
	{
		var module = new TickConfig { Function = function };
		// GetConfig is the only config function given a body here; any other config function goes
		// out with just its Function.
		if (function == TickConfig.FunctionEnum.GetConfig)
			module.GetConfig = new GetConfig();
		return new ServerInbound { ApiModule = ServerInbound.ApiModuleEnum.TickConfig, TickConfig = module };
	}

	public static ServerInbound CreateManagerRequest(TickManager.FunctionEnum function)
	{
		var module = new TickManager { Function = function };
		// Manager functions outside these seven cases go out with Function alone.
		switch (function)
		{
			case TickManager.FunctionEnum.AddUnit: module.AddUnit = new AddUnit(); break;
			case TickManager.FunctionEnum.LevelUnit: module.LevelUnit = new LevelUnit(); break;
			case TickManager.FunctionEnum.UpgradeUnit: module.UpgradeUnit = new UpgradeUnit(); break;
			case TickManager.FunctionEnum.AddChest: module.AddChest = new AddChest(); break;
			case TickManager.FunctionEnum.EquipGem: module.EquipGem = new EquipGem(); break;
			case TickManager.FunctionEnum.UnequipGem: module.UnequipGem = new UnequipGem(); break;
			case TickManager.FunctionEnum.SellGem: module.SellGem = new SellGem(); break;
		}
		return new ServerInbound { ApiModule = ServerInbound.ApiModuleEnum.TickManager, TickManager = module };
	}

	public static ServerInbound CreateMatchmakerRequest(TickMatchmaker.FunctionEnum function)
	{
		var module = new TickMatchmaker { Function = function };
		switch (function)
		{
			case TickMatchmaker.FunctionEnum.RequestMatch: module.RequestMatch = new RequestMatch(); break;
			case TickMatchmaker.FunctionEnum.RequestChallenge: module.RequestChallenge = new RequestChallenge(); break;
			case TickMatchmaker.FunctionEnum.ReplyChallenge: module.ReplyChallenge = new ReplyChallenge(); break;
			case TickMatchmaker.FunctionEnum.CancelChallenge: module.CancelChallenge = new CancelChallenge(); break;
		}
		return new ServerInbound { ApiModule = ServerInbound.ApiModuleEnum.TickMatchmaker, TickMatchmaker = module };
	}

	public static ServerInbound CreateRefereeRequest(TickReferee.FunctionEnum function)
	{
		// Referee requests never get a body from this method; only the Function tag is set,
		// whatever its value.
		return new ServerInbound { ApiModule = ServerInbound.ApiModuleEnum.TickReferee, TickReferee = new TickReferee { Function = function } };
	}

	public static ServerInbound CreateIapRequest(TickIap.FunctionEnum function)
	{
		var module = new TickIap { Function = function };
		// SubmitPurchase is the only IAP function with a body allocated here.
		if (function == TickIap.FunctionEnum.SubmitPurchase)
			module.SubmitPurchase = new SubmitPurchase();
		return new ServerInbound { ApiModule = ServerInbound.ApiModuleEnum.TickIap, TickIap = module };
	}

	public static ServerInbound CreateCampaignRequest(TickCampaign.FunctionEnum function)
	{
		var module = new TickCampaign { Function = function };
		// Only StartMission and ReportMission get a body; other campaign functions carry just the
		// tag.
		switch (function)
		{
			case TickCampaign.FunctionEnum.StartMission: module.StartMission = new StartMission(); break;
			case TickCampaign.FunctionEnum.ReportMission: module.ReportMission = new ReportMission(); break;
		}
		return new ServerInbound { ApiModule = ServerInbound.ApiModuleEnum.TickCampaign, TickCampaign = module };
	}
}
