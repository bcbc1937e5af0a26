/*
 * Protobuf wrapper for in-match traffic: the request carries an incoming game update as opaque
 * bytes, and the response returns an outgoing update, also as bytes, tagged NewFrame.
 */
using ProtoBuf;
using TickShared;

namespace TickApi
{
	// Carries the match's game updates as serialized TickShared messages.
	[ProtoContract]
	public class TickReferee : ProtoMessage<TickReferee>
	{
		public enum FunctionEnum { IncomingGameUpdate = 1 }
		public enum ResponseEnum { NewFrame = 1 }

		[ProtoMember(1)] public FunctionEnum Function;
		[ProtoMember(2)] public byte[] IncomingGameUpdate;
	}

	[ProtoContract]
	public class TickRefereeResponse : ProtoMessage<TickRefereeResponse>
	{
		[ProtoMember(1)] public TickReferee.ResponseEnum Response;
		[ProtoMember(2)] public byte[] WrappedOutgoingGameUpdate;
	}
}
