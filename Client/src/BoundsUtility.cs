/*
 * Returns the overlap box of two Bounds, with size clamped to zero on any axis where they miss
 * each other.
 */
using UnityEngine;

public class BoundsUtility {

	public static Bounds Intersection(Bounds a, Bounds b) {
		Bounds inter = new Bounds(Vector3.zero, Vector3.zero);
		inter.SetMinMax(Vector3.Max(a.min, b.min), Vector3.Min(a.max, b.max));
		inter.size = Vector3.Max(Vector3.zero, inter.size);
		return inter;
	}
}
