/*
 * Tracks up to two fingers as one gesture and reports their shared movement. DetectNew claims
 * fingers from the unassigned list but delays a lone finger until it has been down long enough and
 * moved far enough. ProcessCurrent raises the moved or ended event and then releases the lifted
 * fingers. Each TouchInstance keeps its finger's position from the last processed frame, and the
 * midpoint, distance and angle properties compare that position with the current one.
 */
using System.Collections.Generic;

using UnityEngine;


public class TouchInstance
{
    public Gesture ActiveGesture;
    public FingerGestures.Finger Finger;
    /// <summary>
    /// Position at the last DetectNew or ProcessCurrent, used as the baseline for per-frame
    /// changes.
    /// </summary>
    public UnityEngine.Vector2 PreviousPosition;

    public TouchInstance( FingerGestures.Finger fingerToTrack )
    {
        Finger = fingerToTrack;
    }
}

public class TwoFingerGesture : Gesture
{
    public delegate void TwoFingerDelegate(TwoFingerGesture gesture);

    public event TwoFingerDelegate TouchBegan;
    public event TwoFingerDelegate TouchMoved;
    public event TwoFingerDelegate TouchEnded;

    public float FirstFingerWaitTime = 0.15f;
    public float FirstFingerMoveThreshold = 20f;

    public Vector2 Midpoint
    {
        get
        {
            Vector2 midpoint = Vector2.zero;

            foreach (TouchInstance instance in Touches)
            {
                midpoint += instance.Finger.Position;
            }

            midpoint /= Touches.Count;
            return midpoint;
        }
    }

    public Vector2 PreviousMidpoint
    {
        get
        {
            Vector2 midpoint = Vector2.zero;

            foreach (TouchInstance instance in Touches)
            {
                midpoint += instance.PreviousPosition;
            }

            midpoint /= Touches.Count;
            return midpoint;
        }
    }

    public Vector2 MidpointChange
    {
        get { return Midpoint - PreviousMidpoint; }
    }

    /// <summary>
    /// Change in finger separation since the previous frame; it is 0 with fewer than two touches.
    /// </summary>
    public float DistanceChange
    {
        get
        {
            float distance = 0f;

            if (Touches.Count > 1)
            {
                float previousDistance = (Touches[0].PreviousPosition - Touches[1].PreviousPosition).magnitude;
                float distanceNow = (Touches[0].Finger.Position - Touches[1].Finger.Position).magnitude;

                distance = distanceNow - previousDistance;
            }

            return distance;
        }
    }

    /// <summary>
    /// Ratio of the current separation to the previous one, so a gap going from 100 to 120 gives
    /// 1.2. It stays 1 with fewer than two touches or with a previous gap under float.Epsilon.
    /// </summary>
    public float DistancePercentChange
    {
        get
        {
            float distance = 1f;

            if (Touches.Count > 1)
            {
                float previousDistance = (Touches[0].PreviousPosition - Touches[1].PreviousPosition).magnitude;
                float distanceNow = (Touches[0].Finger.Position - Touches[1].Finger.Position).magnitude;

                if (previousDistance >= float.Epsilon)
                {
                    distance = distanceNow / previousDistance;
                }
            }

            return distance;
        }
    }

    public float AngleChange
    {
        get
        {
            float angle = 0f;

            if (Touches.Count > 1)
            {
                Vector2 previousFingerVector = Touches[0].PreviousPosition - Touches[1].PreviousPosition;
                Vector2 currentFingerVector = Touches[0].Finger.Position - Touches[1].Finger.Position;

                // Vector2.Angle is unsigned, from 0 to 180, and a positive cross z (a
                // counterclockwise turn) negates it, so a previous vector of (1,0) and a current
                // one of (0,1) give -90.
                angle = Vector2.Angle(previousFingerVector, currentFingerVector);

                // Checking which side of the 0-360 threshold we are along
                if (Vector3.Cross(previousFingerVector, currentFingerVector).z > 0)
                {
                    angle *= -1;
                }
            }

            return angle;
        }
    }

    public override void DetectNew(List<TouchInstance> unassignedTouches)
    {
        if (Touches.Count >= 2)
            return;

        // a lone finger is only claimed once it has been down long enough and moved far enough
        bool isExpectingSecondFinger = (Touches.Count == 0) && (unassignedTouches.Count == 1);

        // Walks the unassigned touches from the end so that RemoveAt(u) does not shift the lower
        // indices still to be visited; i counts held slots, so no more than two touches are held.
        for (int i = Touches.Count, u = unassignedTouches.Count - 1; u >= 0 && i < 2; u--, i++)
        {
            var t = unassignedTouches[u];

            if (isExpectingSecondFinger)
            {
                float elapsedTimeSinceTouch = Time.time - t.Finger.StartTime;
                
                if ((elapsedTimeSinceTouch >= FirstFingerWaitTime) && (t.Finger.DistanceFromStart >= FirstFingerMoveThreshold))
                {
                    RetainTouch(t);
                    unassignedTouches.RemoveAt(u);

                    if (TouchBegan != null)
                        TouchBegan(this);
                }
                else
                {
                    // An unclaimed lone finger still has its baseline refreshed, and continue
                    // still runs the loop's increments.
                    t.PreviousPosition = t.Finger.Position;
                    continue;
                }
            }
            else
            {
                // With a finger already held, or with several unassigned, each touch is claimed at
                // once and TouchBegan fires for each claim.
                RetainTouch(t);
                unassignedTouches.RemoveAt(u);

                if (TouchBegan != null)
                    TouchBegan(this);
            }

            // The baseline is set when a touch is claimed, so the first reported change is zero.
            t.PreviousPosition = t.Finger.Position;
        }
    }

    public override void ProcessCurrent(List<TouchInstance> unassignedTouches)
    {
        int touchesDown = Touches.Count; // optimistic

        for (int i = Touches.Count-1;i>=0;i--)
        {
            TouchInstance t = Touches[i];

            if (!t.Finger.IsDown)
            {
                touchesDown--;
            }
        }

        // TouchMoved fires while any retained finger is down and TouchEnded only when all are up.
        // Both fire before the lifted fingers are released, so handlers still see them.
        if( touchesDown > 0 )
        {
            if (TouchMoved != null)
                TouchMoved(this);
        }
        else
        {
            if (TouchEnded != null)
                TouchEnded(this);
        }

        for(int i = Touches.Count-1; i>=0; i--)
        {
            if (!Touches[i].Finger.IsDown)
            {
                ReleaseTouchAtIndex(i);
            }
        }

        // Copies the current positions into the baselines so that the next frame's changes are
        // per-frame deltas.
        for (int i = 0; i < Touches.Count; i++)
        {
            var t = Touches[i];
            t.PreviousPosition = t.Finger.Position;
        }
    }
}
