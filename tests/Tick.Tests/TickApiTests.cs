/*
 * Serializes a request built for each of seven API modules, plus one response frame, to bytes and
 * decodes them back, checking that the decoded copies read the same. Each request comes from the
 * module's factory with its function and gets one or two fields set. It is paired with a reader
 * that flattens the function and those fields into a string, so one string comparison covers both.
 * The response half builds a manager inventory frame with a nested unit and gem and checks them
 * field by field.
 */
using System;
using TickApi;
using Xunit;

public class TickApiTests
{
	[Fact]
	public void RequestOfEachModuleAndResponseFrameSurviveTheWire()
	{
		var user = RequestFactory.CreateUserRequest(MmppUser.FunctionEnum.UserAuth);
		user.MmppUser.UserAuth.Username = "ann";
		var config = RequestFactory.CreateConfigRequest(TickConfig.FunctionEnum.GetConfig);
		config.TickConfig.GetConfig.IapConf = MarketEnum.Google;
		var manager = RequestFactory.CreateManagerRequest(TickManager.FunctionEnum.EquipGem);
		manager.TickManager.EquipGem.GemId = new byte[] { 1, 2 };
		manager.TickManager.EquipGem.Index = 3;
		var matchmaker = RequestFactory.CreateMatchmakerRequest(TickMatchmaker.FunctionEnum.RequestMatch);
		matchmaker.TickMatchmaker.RequestMatch.Army.AddRange(new uint[] { 0, 4 });
		var referee = RequestFactory.CreateRefereeRequest(TickReferee.FunctionEnum.IncomingGameUpdate);
		referee.TickReferee.IncomingGameUpdate = new byte[] { 9 };
		var iap = RequestFactory.CreateIapRequest(TickIap.FunctionEnum.SubmitPurchase);
		iap.TickIap.SubmitPurchase.GooglePurchase = new GooglePurchase { PurchaseData = "receipt", ClientIndex = 2 };
		var campaign = RequestFactory.CreateCampaignRequest(TickCampaign.FunctionEnum.ReportMission);
		campaign.TickCampaign.ReportMission.Units.Add(new ReportMissionUnit { UnitIndex = 1, EnergySpent = 5 });

		// Each reader starts with the function enum, so a decoded function that differs changes
		// the string as surely as a wrong value. Byte arrays and lists are comma-joined because
		// they would otherwise compare by reference.
		var cases = new (ServerInbound Request, Func<ServerInbound, string> Read)[]
		{
			(user, r => r.MmppUser.Function + r.MmppUser.UserAuth.Username),
			(config, r => r.TickConfig.Function + " " + r.TickConfig.GetConfig.IapConf),
			(manager, r => r.TickManager.Function + string.Join(",", r.TickManager.EquipGem.GemId) + "/" + r.TickManager.EquipGem.Index),
			(matchmaker, r => r.TickMatchmaker.Function + string.Join(",", r.TickMatchmaker.RequestMatch.Army)),
			(referee, r => r.TickReferee.Function + string.Join(",", r.TickReferee.IncomingGameUpdate)),
			(iap, r => r.TickIap.Function + r.TickIap.SubmitPurchase.GooglePurchase.PurchaseData + r.TickIap.SubmitPurchase.GooglePurchase.ClientIndex),
			(campaign, r => r.TickCampaign.Function + " " + r.TickCampaign.ReportMission.Units[0].UnitIndex + "/" + r.TickCampaign.ReportMission.Units[0].EnergySpent),
		};
		foreach (var c in cases)
		{
			var received = ServerInbound.Deserialize(ServerInbound.SerializeToBytes(c.Request));
			// The module tag is checked on its own before the reader runs, since each reader only
			// touches the submessage of its own module.
			Assert.Equal(c.Request.ApiModule, received.ApiModule);
			Assert.Equal(c.Read(c.Request), c.Read(received));
		}

		var frame = new ServerOutbound { ApiModule = ServerOutbound.ApiModuleEnum.TickManager, TickManager = new TickManagerResponse() };
		frame.TickManager.Response = TickManagerResponse.ResponseEnum.RetrieveInventory;
		frame.TickManager.RetrieveInventory = new RetrieveInventoryResponse();
		frame.TickManager.RetrieveInventory.Units.Add(new TickApi.Unit { UnitId = "squire", Xp = 120 });
		frame.TickManager.RetrieveInventory.Units[0].GemIds.Add(new byte[] { 7 });
		frame.TickManager.RetrieveInventory.Gems.Add(new Gem { Id = new byte[] { 7 }, Type = "blue", AttributeIds = { 11, 12 } });
		var back = ServerOutbound.Deserialize(ServerOutbound.SerializeToBytes(frame));
		Assert.Equal(ServerOutbound.ApiModuleEnum.TickManager, back.ApiModule);
		Assert.Equal(TickManagerResponse.ResponseEnum.RetrieveInventory, back.TickManager.Response);
		// Assert.Single also fails if decoding dropped or duplicated a unit.
		var unit = Assert.Single(back.TickManager.RetrieveInventory.Units);
		// The unit's one gem id, the bytes {7}, joins to "7", so the expected text is "squire 120
		// 7".
		Assert.Equal("squire 120 7", unit.UnitId + " " + unit.Xp + " " + string.Join(",", Assert.Single(unit.GemIds)));
		var gem = Assert.Single(back.TickManager.RetrieveInventory.Gems);
		// Gem id {7} and attribute ids 11 and 12 give "blue 7 11,12", so the order of the
		// attribute ids is checked too.
		Assert.Equal("blue 7 11,12", gem.Type + " " + string.Join(",", gem.Id) + " " + string.Join(",", gem.AttributeIds));
	}
}
