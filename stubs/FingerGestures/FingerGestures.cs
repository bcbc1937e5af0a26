// Stand-in for FingerGestures: a finger table whose fingers never go down, as the engine stand-in reports no touches.
using UnityEngine;

public class FingerGestures
{
	public class Finger
	{
		public Vector2 Position { get; private set; }
		public float DistanceFromStart { get; private set; }
		public float StartTime { get; private set; }
		public bool IsDown { get; private set; }
	}

	private static readonly Finger[] _fingers = { new Finger(), new Finger(), new Finger(), new Finger(), new Finger() };

	public static FingerGestures Instance { get; } = new FingerGestures();

	public int MaxFingers { get { return _fingers.Length; } }

	public static Finger GetFinger(int index) { return _fingers[index]; }

	public static void UpdateFingerPositions() { }
}
