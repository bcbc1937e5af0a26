using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for custom gestures
/// </summary>
public abstract class Gesture
{
	/// <summary>
	/// List of touches assigned to this gesture
	/// </summary>
	public List<TouchInstance> Touches = new List<TouchInstance>();

	/// <summary>
	/// Examine new touches that need to be checked to see if they qualify
	/// to be assigned to this gesture and possibly start the gesture processing
	/// </summary>
	/// <param name="unassignedTouches"></param>
	public abstract void DetectNew( List<TouchInstance> unassignedTouches );

	/// <summary>
	/// Iterates through and processes all currently managed touches and checks
	/// to see if any need to be released from the gesture
	/// </summary>
	/// <param name="unassignedTouches"></param>
	public abstract void ProcessCurrent( List<TouchInstance> unassignedTouches );

	/// <summary>
	/// Cancel this gesture - releases all touches so they can be put towards other gestures
	/// </summary>
	public void Cancel()
	{
		// Released from the end so that index removal stays valid.
		for ( int i = Touches.Count - 1; i >= 0; i-- )
		{
			ReleaseTouchAtIndex( i );
		}
	}

	protected void RetainTouch( TouchInstance touch )
	{
		// ActiveGesture and Touches are always updated together, so a touch's owner and the list
		// agree.
		touch.ActiveGesture = this;
		Touches.Add( touch );
	}

	protected void ReleaseTouch( TouchInstance touch )
	{
		touch.ActiveGesture = null;
		Touches.Remove( touch );
	}

	protected void ReleaseTouchAtIndex( int index )
	{
		// An index out of range is logged instead of throwing.
		if ( index < Touches.Count )
		{
			TouchInstance touch = Touches[index];
			touch.ActiveGesture = null;
			Touches.RemoveAt( index );
		}
		else
		{
			Debug.LogError( "ReleaseTouchAtIndex with invalid index" );
		}
	}
}
