/*
 * Protobuf contract for matchmaking and player challenges. A TickMatchmaker request sets Function
 * and, for RequestMatch, RequestChallenge, ReplyChallenge or CancelChallenge, fills the matching
 * field; CancelMatch carries no payload. Each request that can start a match sends an Army list of
 * uint values with a ClientStatsVersion string. TickMatchmakerResponse has one field per reply
 * kind, except CancelChallenge and ChallengeCancelPing, which carry no body, and ChallengePing and
 * ChallengeResult, which no request names.
 */
using System.Collections.Generic;
using ProtoBuf;
using TickShared;

namespace TickApi
{
	[ProtoContract]
	public class TickMatchmaker : ProtoMessage<TickMatchmaker>
	{
		public enum FunctionEnum { RequestMatch = 1, CancelMatch, RequestChallenge, ReplyChallenge, CancelChallenge }

		[ProtoMember(1)] public FunctionEnum Function;
		[ProtoMember(2)] public RequestMatch RequestMatch;
		[ProtoMember(3)] public RequestChallenge RequestChallenge;
		[ProtoMember(4)] public ReplyChallenge ReplyChallenge;
		[ProtoMember(5)] public CancelChallenge CancelChallenge;
	}

	[ProtoContract]
	public class RequestMatch : ProtoMessage<RequestMatch>
	{
		/// <summary>
		/// Starts empty, so a request decoded without an army gives an empty list, not null.
		/// </summary>
		[ProtoMember(1)] public List<uint> Army = new List<uint>();
		[ProtoMember(2)] public bool AiMatch;
		[ProtoMember(3)] public string ClientStatsVersion;
	}

	[ProtoContract]
	public class RequestChallenge : ProtoMessage<RequestChallenge>
	{
		[ProtoMember(1)] public string Username;
		[ProtoMember(2)] public List<uint> Army = new List<uint>();
		[ProtoMember(3)] public string ClientStatsVersion;
	}

	[ProtoContract]
	public class ReplyChallenge : ProtoMessage<ReplyChallenge>
	{
		public enum ReplyEnum { Accept = 1, Decline }

		/// <summary>
		/// Names the challenge by a ChallengeUser, whereas CancelChallenge uses a raw Uid byte
		/// array.
		/// </summary>
		[ProtoMember(1)] public ChallengeUser User;
		[ProtoMember(2)] public ReplyEnum Reply;
		[ProtoMember(3)] public List<uint> Army = new List<uint>();
		[ProtoMember(4)] public string ClientStatsVersion;
	}

	[ProtoContract]
	public class CancelChallenge : ProtoMessage<CancelChallenge>
	{
		[ProtoMember(1)] public byte[] Uid;
	}

	[ProtoContract]
	public class TickMatchmakerResponse : ProtoMessage<TickMatchmakerResponse>
	{
		public enum ResponseEnum { RequestMatch = 1, CancelMatch, RequestChallenge, ReplyChallenge, CancelChallenge, ChallengePing, ChallengeCancelPing, ChallengeResult }

		[ProtoMember(1)] public ResponseEnum Response;
		[ProtoMember(2)] public RequestMatchResponse RequestMatch;
		[ProtoMember(3)] public CancelMatchResponse CancelMatch;
		[ProtoMember(4)] public RequestChallengeResponse RequestChallenge;
		[ProtoMember(5)] public ReplyChallengeResponse ReplyChallenge;
		[ProtoMember(6)] public ChallengePing ChallengePing;
		[ProtoMember(7)] public ChallengeResult ChallengeResult;
	}

	[ProtoContract]
	public class RequestMatchResponse : ProtoMessage<RequestMatchResponse>
	{
		/// <summary>
		/// ClientStatsVersionMismatch is the error tied to the ClientStatsVersion string each
		/// request sends.
		/// </summary>
		public enum ErrorEnum { InvalidUnit = 1, AlreadyInQueue, AlreadyInMatch, ClientStatsVersionMismatch, ArmyCompositionFailure }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
	}

	[ProtoContract]
	public class CancelMatchResponse : ProtoMessage<CancelMatchResponse>
	{
		[ProtoMember(1)] public bool Result;
	}

	[ProtoContract]
	public class RequestChallengeResponse : ProtoMessage<RequestChallengeResponse>
	{
		public enum ErrorEnum { BadUsername = 1, Offline, InGame, InQueue, PendingChallenge, Blocked, InvalidArmy }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
		[ProtoMember(3)] public ChallengeUser User;
		[ProtoMember(4)] public uint Expiry;
	}

	[ProtoContract]
	public class ReplyChallengeResponse : ProtoMessage<ReplyChallengeResponse>
	{
		public enum Reply { Accepted = 1 }

		[ProtoMember(1)] public bool Result;
		/// <summary>
		/// Only the field number 2 goes on the wire, so the lowercase name does not affect
		/// encoding.
		/// </summary>
		[ProtoMember(2)] public Reply reply;
	}

	// Tells the challenged user of a pending challenge.
	[ProtoContract]
	public class ChallengePing : ProtoMessage<ChallengePing>
	{
		[ProtoMember(1)] public ChallengeUser User;
		[ProtoMember(2)] public uint Expiry;
	}

	[ProtoContract]
	public class ChallengeResult : ProtoMessage<ChallengeResult>
	{
		/// <summary>
		/// Starts at 1, so an unset Response reads as 0 and names no outcome.
		/// </summary>
		public enum ResponseEnum { Accepted = 1, Declined, Expired }

		[ProtoMember(1)] public ResponseEnum Response;
	}
}
