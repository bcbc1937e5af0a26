/*
 * Protobuf contracts for integer 2D, float 2D and float 3D vectors. The float ones convert
 * implicitly from Unity's Vector2 and Vector3 by copying each component into a new object. No
 * conversion back to Unity types is defined here.
 */
using ProtoBuf;
using UnityEngine;

namespace TickShared
{
	/// <summary>
	/// Wire forms of the vectors that messages carry.
	/// </summary>
	[ProtoContract]
	public class SerialVector2i
	{
		[ProtoMember(1)] public int X;
		[ProtoMember(2)] public int Y;
	}

	[ProtoContract]
	public class SerialVector2
	{
		[ProtoMember(1)] public float X;
		[ProtoMember(2)] public float Y;

		public static implicit operator SerialVector2(Vector2 v) { return new SerialVector2 { X = v.x, Y = v.y }; }
	}

	[ProtoContract]
	public class SerialVector3
	{
		[ProtoMember(1)] public float X;
		[ProtoMember(2)] public float Y;
		[ProtoMember(3)] public float Z;

		public static implicit operator SerialVector3(Vector3 v) { return new SerialVector3 { X = v.x, Y = v.y, Z = v.z }; }
	}
}
