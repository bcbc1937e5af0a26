/*
 * Protobuf contract for in-app purchases. A TickIap request names its function and carries a
 * SubmitPurchase, which pairs a market with the Google purchase data and signature.
 * TickIapResponse answers with a SubmitPurchaseResponse holding a result flag, an error and a
 * client index.
 */
using ProtoBuf;
using TickShared;

namespace TickApi
{
	[ProtoContract]
	public class TickIap : ProtoMessage<TickIap>
	{
		public enum FunctionEnum { SubmitPurchase = 1 }
		public enum ResponseEnum { Success = 1 }

		[ProtoMember(1)] public FunctionEnum Function;
		[ProtoMember(2)] public SubmitPurchase SubmitPurchase;
	}

	[ProtoContract]
	public class SubmitPurchase : ProtoMessage<SubmitPurchase>
	{
		[ProtoMember(1)] public MarketEnum Market;
		[ProtoMember(2)] public GooglePurchase GooglePurchase;
	}

	[ProtoContract]
	public class GooglePurchase : ProtoMessage<GooglePurchase>
	{
		[ProtoMember(1)] public string PurchaseData;
		[ProtoMember(2)] public string PurchaseSignature;
		/// <summary>
		/// Has a field of the same name in SubmitPurchaseResponse.
		/// </summary>
		[ProtoMember(3)] public uint ClientIndex;
	}

	[ProtoContract]
	public class TickIapResponse : ProtoMessage<TickIapResponse>
	{
		[ProtoMember(1)] public TickIap.ResponseEnum Response;
		[ProtoMember(2)] public SubmitPurchaseResponse SubmitPurchase;
	}

	[ProtoContract]
	public class SubmitPurchaseResponse : ProtoMessage<SubmitPurchaseResponse>
	{
		/// <summary>
		/// Values start at 1, so an unset Error reads as 0, which matches none of these names.
		/// </summary>
		public enum ErrorEnum { BadMarket = 1, InvalidReceipt, DuplicateReceipt }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
		[ProtoMember(3)] public uint ClientIndex;
	}
}
