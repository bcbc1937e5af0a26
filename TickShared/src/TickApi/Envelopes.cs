/*
 * Top-level envelopes for every exchange with the server: ServerInbound carries one request and
 * ServerOutbound carries one reply. In each, ApiModule names which module field holds the payload.
 * ServerOutbound adds GeneralError for failures not tied to a module.
 */
using ProtoBuf;
using TickShared;

namespace TickApi
{
	[ProtoContract]
	public class ServerInbound : ProtoMessage<ServerInbound>
	{
		/// <summary>
		/// Numbering starts at 1, so an unset ApiModule decodes as 0 and names no module. Each
		/// value's payload sits at field number value + 1; for example, TickReferee (5) is at field
		/// 6.
		/// </summary>
		public enum ApiModuleEnum { MmppUser = 1, TickConfig, TickManager, TickMatchmaker, TickReferee, TickIap, TickCampaign }

		[ProtoMember(1)] public ApiModuleEnum ApiModule;
		[ProtoMember(2)] public MmppUser MmppUser;
		[ProtoMember(3)] public TickConfig TickConfig;
		[ProtoMember(4)] public TickManager TickManager;
		[ProtoMember(5)] public TickMatchmaker TickMatchmaker;
		[ProtoMember(6)] public TickReferee TickReferee;
		[ProtoMember(7)] public TickIap TickIap;
		[ProtoMember(8)] public TickCampaign TickCampaign;
	}

	[ProtoContract]
	public class ServerOutbound : ProtoMessage<ServerOutbound>
	{
		/// <summary>
		/// Values 1 to 7 match the inbound enum, so a reply can carry its request's module number.
		/// GeneralError is 8, with its payload at field 9.
		/// </summary>
		public enum ApiModuleEnum { MmppUser = 1, TickConfig, TickManager, TickMatchmaker, TickReferee, TickIap, TickCampaign, GeneralError }

		[ProtoMember(1)] public ApiModuleEnum ApiModule;
		[ProtoMember(2)] public MmppUserResponse MmppUser;
		[ProtoMember(3)] public TickConfigResponse TickConfig;
		[ProtoMember(4)] public TickManagerResponse TickManager;
		[ProtoMember(5)] public TickMatchmakerResponse TickMatchmaker;
		[ProtoMember(6)] public TickRefereeResponse TickReferee;
		[ProtoMember(7)] public TickIapResponse TickIap;
		[ProtoMember(8)] public TickCampaignResponse TickCampaign;
		[ProtoMember(9)] public GeneralError GeneralError;
	}

	[ProtoContract]
	public class GeneralError : ProtoMessage<GeneralError>
	{
		public enum ReasonEnum { NotAuthenticated = 1 }

		[ProtoMember(1)] public ReasonEnum Reason;
	}
}
