using UnityEngine;
using System.Collections.Generic;

public class DragGesture : Gesture
{
	public delegate void DragDelegate( TouchInstance touch );

	public event DragDelegate Began, Moved, Ended;

	public float MoveThreshold;

	public bool EndOnMultitouch;

	public float WaitTime = 0.1f;

	public override void DetectNew( List<TouchInstance> unassignedTouches )
	{
		// only one active touch supported
		if ( Touches.Count > 0 )
		{
			// if there's a new touch and we're supposed to end on multitouch...
			if ( unassignedTouches.Count > 0 && EndOnMultitouch )
			{
				// Cancel this gesture and let the NEW touch be used by other gestures
				// note that we only cancel if the new touch is added - this wont get cancelled if
				// we're polling multiple times before new touches are found in Update()
				TouchInstance t = Touches[0];
				// The held touch is returned to the pool before Cancel, so other gestures can
				// claim it together with the new one.
				unassignedTouches.Add( t );
				Cancel();
			}

			return;
		}

		// The list is walked backwards so that RemoveAt does not shift entries still to be
		// checked.
		for ( int i = unassignedTouches.Count - 1; i >= 0; i-- )
		{
			TouchInstance t = unassignedTouches[i];
			float timeSinceStart = Time.time - t.Finger.StartTime;
			// A touch must be at least WaitTime old and have moved at least MoveThreshold before
			// the drag claims it.
			if ( timeSinceStart >= WaitTime && t.Finger.DistanceFromStart >= MoveThreshold )
			{
				RetainTouch( t );
				unassignedTouches.RemoveAt( i );

				if ( Began != null )
				{
					Began( t );
				}

				return;
			}
		}
	}

	public override void ProcessCurrent( List<TouchInstance> unassignedTouches )
	{
		for ( int i = Touches.Count - 1; i >= 0; i-- )
		{
			if ( !Touches[i].Finger.IsDown )
			{
				// finished
				if ( Ended != null )
				{
					// Ended fires before release, so handlers still see the touch in Touches.
					Ended( Touches[i] );
				}
				ReleaseTouchAtIndex( i );
			}
			else if ( Moved != null )
			{
				Moved( Touches[i] );
			}
		}
	}
}
