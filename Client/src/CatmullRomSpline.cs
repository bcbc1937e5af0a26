using System;
using UnityEngine;

/// <summary>
/// A path that passes through every control point, built from Catmull-Rom sections between each
/// pair of neighbouring points.
/// </summary>
public class CatmullRomSpline
{
    private Vector3[] _points;

    /// <summary>
    /// Creates the spline.
    /// </summary>
    /// <param name="points">Control points. Path will intercept all of these.</param>
    public CatmullRomSpline(Vector3[] points)
    {
        // Two points are enough here, because missing neighbours at the ends are filled in by
        // Interpolate.
        if (points.Length < 2)
        {
            throw new ArgumentException("Catmull Rom spline requires >= 4 control points");
        }

        // The array is held by reference, so later changes to its elements move the path.
        _points = points;
    }

    /// <summary>
    /// Evaluates one section between start and end. At t = 0 it returns start and at t = 1 it
    /// returns end. Previous and next only shape the tangents.
    /// </summary>
    public static Vector3 CatmullRom(Vector3 previous, Vector3 start, Vector3 end, Vector3 next, float t)
    {
        // Clamping keeps the result within the section even for t outside [0, 1].
        t = Mathf.Clamp01(t);

        float t2 = t*t;
        float t3 = t2*t;

        return 0.5f * (   (-t3 + 2*t2 - t) * previous + 
                          (3*t3 - 5*t2 + 2) * start + 
                          (-3*t3 + 4*t2 + t) * end + 
                          (t3 - t2) * next);
    }

    /// <summary>
    /// Interpolate the spline. If t == 0, it returns the first point, if it's 1 it returns the last point.
    /// Values between 0 and 1 will interpolate between the control points. Values outside the range will
    /// snap to the closest end. Note that the end points of the path will always be reached at t = 0 and t = 1.
    /// </summary>
    /// <param name="t">T-value in [0, 1]</param>
    public Vector3 Interpolate(float t)
    {
        t = Mathf.Clamp01(t);

        // N points give N - 1 equal sections of t, so each section gets the same share of t
        // whatever its length.
        int numSections = _points.Length - 1;

        // determine which section we are within
        float currTs = t * numSections;
        // For example, with 5 points and t = 0.6, currTs is 2.4, so this is section 2 at local t
        // 0.4.
        float chunkT = currTs - Mathf.Floor(currTs);
        int indexStart = Mathf.FloorToInt(currTs);
        int indexEnd = indexStart + 1;

        // If we're at the end, just return the last point.
        Vector3 result = _points[indexStart];
        // Only t = 1 gives indexStart == Length - 1. There is no section beyond it, so the last
        // point is returned as is.
        if (indexStart < _points.Length - 1)
        {
            Vector3 next = _points[indexEnd];

            // Use the value at the segment's start for the previous and next point if we're at
            // either end of the path. This will make the path meet up if it is closed.
            // Otherwise, we'll end up with sudden changes in direction or jumps at the path endpoints.
            Vector3 previous = result;
            Vector3 afterNext = next;
            if (indexStart > 0)
            {
                previous = _points[indexStart - 1];
            }
            if (indexEnd < _points.Length - 1)
            {
                afterNext = _points[indexEnd + 1];
            }

            result = CatmullRom(previous, result, next, afterNext, chunkT);
        }

        return result;
    }
}
