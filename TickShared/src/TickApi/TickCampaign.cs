/*
 * Messages of the single-player campaign module. A request names RetrieveStatus, StartMission or
 * ReportMission in Function and fills the matching argument, and the response mirrors that choice
 * with the same numbering. RetrieveStatus has no argument and is answered with a list of
 * MissionResult.
 */
using System.Collections.Generic;
using ProtoBuf;
using TickShared;

namespace TickApi
{
	[ProtoContract]
	public class TickCampaign : ProtoMessage<TickCampaign>
	{
		public enum FunctionEnum { RetrieveStatus = 1, StartMission, ReportMission }

		[ProtoMember(1)] public FunctionEnum Function;
		[ProtoMember(2)] public StartMission StartMission;
		[ProtoMember(3)] public ReportMission ReportMission;
	}

	[ProtoContract]
	public class StartMission : ProtoMessage<StartMission>
	{
		[ProtoMember(1)] public string MissionId;
		/// <summary>
		/// Army is a list of uint values, the same form that ReportMission.Army uses.
		/// </summary>
		[ProtoMember(2)] public List<uint> Army = new List<uint>();
		[ProtoMember(3)] public string ClientStatsVersion;
	}

	[ProtoContract]
	public class ReportMission : ProtoMessage<ReportMission>
	{
		/// <summary>
		/// Starts at 1, so an unset Result decodes as 0, which is none of Win, Loss or Draw.
		/// </summary>
		public enum ResultEnum { Win = 1, Loss, Draw }

		[ProtoMember(1)] public string MissionId;
		[ProtoMember(2)] public ResultEnum Result;
		[ProtoMember(3)] public uint Score;
		[ProtoMember(4)] public uint MaxScore;
		[ProtoMember(5)] public uint EnergySpent;
		[ProtoMember(6)] public List<uint> Army = new List<uint>();
		/// <summary>
		/// Per-unit energy is unsigned here, whereas TickShared.UnitResponse uses int for the same
		/// pair of fields, so values passing between them need a cast.
		/// </summary>
		[ProtoMember(7)] public List<ReportMissionUnit> Units = new List<ReportMissionUnit>();
	}

	[ProtoContract]
	public class ReportMissionUnit : ProtoMessage<ReportMissionUnit>
	{
		[ProtoMember(1)] public uint UnitIndex;
		[ProtoMember(2)] public uint EnergySpent;
	}

	[ProtoContract]
	public class TickCampaignResponse : ProtoMessage<TickCampaignResponse>
	{
		public enum ResponseEnum { RetrieveStatus = 1, StartMission, ReportMission }

		[ProtoMember(1)] public ResponseEnum Response;
		[ProtoMember(2)] public RetrieveStatusResponse RetrieveStatus;
		[ProtoMember(3)] public StartMissionResponse StartMission;
		[ProtoMember(4)] public ReportMissionResponse ReportMission;
	}

	[ProtoContract]
	public class RetrieveStatusResponse : ProtoMessage<RetrieveStatusResponse>
	{
		[ProtoMember(1)] public List<MissionResult> MissionResults = new List<MissionResult>();
	}

	[ProtoContract]
	public class StartMissionResponse : ProtoMessage<StartMissionResponse>
	{
		/// <summary>
		/// AlreadyInMatch appears only when starting a mission. Both error enums begin at 1, so
		/// Error 0 means it was not set.
		/// </summary>
		public enum ErrorEnum { InvalidUnit = 1, MissingPrereq, AlreadyInMatch }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
	}

	[ProtoContract]
	public class ReportMissionResponse : ProtoMessage<ReportMissionResponse>
	{
		public enum ErrorEnum { InvalidUnit = 1, MissingPrereq }

		[ProtoMember(1)] public bool Result;
		[ProtoMember(2)] public ErrorEnum Error;
	}
}
