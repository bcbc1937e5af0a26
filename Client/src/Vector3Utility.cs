using TickShared;
using UnityEngine;

/// <summary>
/// Copies of a Vector3 with one component replaced, and conversion from the shared wire vector.
/// </summary>
public static class Vector3Utility
{
	public static Vector3 ModifyX(this Vector3 v, float x)
	{
		v.x = x;
		return v;
	}

	public static Vector3 ModifyY(this Vector3 v, float y)
	{
		v.y = y;
		return v;
	}

	public static Vector3 ModifyZ(this Vector3 v, float z)
	{
		v.z = z;
		return v;
	}

	public static Vector3 FromSerial(SerialVector3 v)
	{
		return new Vector3(v.X, v.Y, v.Z);
	}
}
