/*
 * Request and response messages for the user-account module, carried in the envelopes' MmppUser
 * fields. A request sets Function and fills the matching argument message; a response sets
 * Response and fills the matching result message. GetToken, RetrieveAlerts, EmailAvailable and
 * AbTestGroup have no argument field in MmppUser, so those requests carry only Function.
 */
using System.Collections.Generic;
using ProtoBuf;
using TickShared;

namespace TickApi
{
	[ProtoContract]
	public class MmppUser : ProtoMessage<MmppUser>
	{
		/// <summary>
		/// Starts at 1, so an unset Function decodes as 0 and names no call. The first nine values
		/// match ResponseEnum.
		/// </summary>
		public enum FunctionEnum { UserExists = 1, UserAuth, UserCreate, ResetPassword, EmailVerify, GetToken, RetrieveAlerts, EmailAvailable, AbTestGroup }

		[ProtoMember(1)] public FunctionEnum Function;
		[ProtoMember(2)] public UserExists UserExists;
		[ProtoMember(3)] public UserAuth UserAuth;
		[ProtoMember(4)] public UserCreate UserCreate;
		[ProtoMember(5)] public ResetPassword ResetPassword;
		[ProtoMember(6)] public EmailVerify EmailVerify;
	}

	[ProtoContract]
	public class UserExists : ProtoMessage<UserExists>
	{
		[ProtoMember(1)] public string Username;
	}

	[ProtoContract]
	public class UserAuth : ProtoMessage<UserAuth>
	{
		/// <summary>
		/// Holds both a username/password pair and a Token. The response's errors distinguish a bad
		/// pair from a bad or missing token.
		/// </summary>
		[ProtoMember(1)] public string Username;
		[ProtoMember(2)] public string Password;
		[ProtoMember(3)] public string Token;
		[ProtoMember(4)] public string MatchId;
	}

	[ProtoContract]
	public class UserCreate : ProtoMessage<UserCreate>
	{
		[ProtoMember(1)] public string DisplayName;
		[ProtoMember(2)] public string Password;
		[ProtoMember(3)] public string AnalyticsId;
		[ProtoMember(4)] public AbTest AbTest;
	}

	[ProtoContract]
	public class ResetPassword : ProtoMessage<ResetPassword>
	{
		[ProtoMember(1)] public string Username;
	}

	[ProtoContract]
	public class EmailVerify : ProtoMessage<EmailVerify>
	{
		[ProtoMember(1)] public string Email;
	}

	[ProtoContract]
	public class MmppUserResponse : ProtoMessage<MmppUserResponse>
	{
		/// <summary>
		/// RetrieveUserInfo (10) exists only in responses. Field numbers stop tracking the value
		/// after EmailVerify: GetToken (6) is field 7 and RetrieveAlerts (7) is field 8, while
		/// AbTestGroup (9) is field 9 and RetrieveUserInfo (10) is field 10.
		/// </summary>
		public enum ResponseEnum { UserExists = 1, UserAuth, UserCreate, ResetPassword, EmailVerify, GetToken, RetrieveAlerts, EmailAvailable, AbTestGroup, RetrieveUserInfo }

		[ProtoMember(1)] public ResponseEnum Response;
		[ProtoMember(2)] public UserExistsResponse UserExists;
		[ProtoMember(3)] public UserAuthResponse UserAuth;
		[ProtoMember(4)] public UserCreateResponse UserCreate;
		[ProtoMember(5)] public ResetPasswordResponse ResetPassword;
		[ProtoMember(6)] public EmailVerifyResponse EmailVerify;
		[ProtoMember(7)] public GetTokenResponse GetToken;
		[ProtoMember(8)] public RetrieveAlertsResponse RetrieveAlerts;
		[ProtoMember(9)] public AbTestGroupResponse AbTestGroup;
		[ProtoMember(10)] public RetrieveUserInfoResponse RetrieveUserInfo;
	}

	[ProtoContract]
	public class UserExistsResponse : ProtoMessage<UserExistsResponse>
	{
		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public string Username;
	}

	[ProtoContract]
	public class UserAuthResponse : ProtoMessage<UserAuthResponse>
	{
		/// <summary>
		/// Numbered from 1, so a response that leaves Error unset decodes Error as 0, which matches
		/// no named error. Check Result before reading Error.
		/// </summary>
		public enum ErrorEnum { BadUserPass = 1, BadToken, MissingToken }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
		[ProtoMember(3)] public UserData UserData;
		/// <summary>
		/// The same TestConf type that AbTestGroupResponse carries.
		/// </summary>
		[ProtoMember(4)] public TestConf TestConfiguration;
		[ProtoMember(5)] public bool InGame;
	}

	[ProtoContract]
	public class UserCreateResponse : ProtoMessage<UserCreateResponse>
	{
		[ProtoMember(1)] public bool Result;
	}

	[ProtoContract]
	public class ResetPasswordResponse : ProtoMessage<ResetPasswordResponse>
	{
		/// <summary>
		/// As in UserAuthResponse, errors start at 1, so Error 0 means none was set.
		/// </summary>
		public enum ErrorEnum { BadUser = 1, BadEmail, MaxAttempts }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
	}

	[ProtoContract]
	public class EmailVerifyResponse : ProtoMessage<EmailVerifyResponse>
	{
		[ProtoMember(1)] public bool Result;
	}

	[ProtoContract]
	public class GetTokenResponse : ProtoMessage<GetTokenResponse>
	{
		[ProtoMember(1)] public string Token;
	}

	[ProtoContract]
	public class RetrieveAlertsResponse : ProtoMessage<RetrieveAlertsResponse>
	{
		[ProtoMember(1)] public List<Alert> Alerts = new List<Alert>();
	}

	[ProtoContract]
	public class AbTestGroupResponse : ProtoMessage<AbTestGroupResponse>
	{
		[ProtoMember(1)] public TestConf TestConfiguration;
	}

	[ProtoContract]
	public class RetrieveUserInfoResponse : ProtoMessage<RetrieveUserInfoResponse>
	{
		[ProtoMember(1)] public UserData UserData;
	}
}
