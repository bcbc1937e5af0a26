using UnityEngine;
using System.Collections.Generic;
using static UI;

/// <summary>
/// Routes NGUI press events into per-finger TouchInstances and feeds touches no gesture has claimed
/// to each registered gesture every frame.
/// </summary>
public class GestureManager : MonoBehaviour
{
    public delegate void UnassignedTouchDelegate( TouchInstance touch );
    public event UnassignedTouchDelegate UnassignedTouchEnded;

    /// <summary>
    /// Caps tracked fingers even if FingerGestures reports more; touch IDs at or above the tracked
    /// count are ignored in OnPress.
    /// </summary>
    const int maxFingers = 5;
    List<TouchInstance> trackedTouches = new List<TouchInstance>( maxFingers );
    List<TouchInstance> unassignedTouches = new List<TouchInstance>( maxFingers );
    List<Gesture> gestures = new List<Gesture>();

    public void AddGesture( Gesture gesture )
    {
        // Null gestures are dropped so Update never has to check for them.
        if (gesture != null)
            gestures.Add( gesture );
    }

	// Use this for initialization
	void Start ()
    {
        // To cause children to be guaranteed to respond earlier than us
        UICamera.fallThrough = gameObject;
	    
        // One TouchInstance per finger index, so a touch ID indexes trackedTouches directly.
        for( int i = 0; i < maxFingers && i < FingerGestures.Instance.MaxFingers; i++ )
        {
            var finger = FingerGestures.GetFinger( i );
            var track = new TouchInstance( finger );
            trackedTouches.Add( track );
        }
	}

    void OnPress(bool isDown)
    {
        // Should we ignore this message?
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Grab the current finger - bail out if we don't know which one it is
        int fingerNumber = UICamera.currentTouchID;

        // Without multi-touch every press is treated as finger 0.
        if (!UICamera.allowMultiTouch)
        {
            fingerNumber = 0;
        }

        // Negative IDs (such as mouse buttons) and IDs beyond the tracked fingers are ignored.
        if ((fingerNumber >= 0) && (fingerNumber < trackedTouches.Count))
        {
            // Grab the instance
            TouchInstance instanceState = trackedTouches[fingerNumber];
        
            // Bit of work
            if (isDown)
            {
                unassignedTouches.Add(instanceState);
            }
            else
            {
                // Only touches still unassigned raise UnassignedTouchEnded; a touch a gesture
                // already claimed ends silently here.
                int index = unassignedTouches.IndexOf(instanceState);

                if (index >= 0)
                {
                    unassignedTouches.Remove(instanceState);
        
                    if (UnassignedTouchEnded != null)
                        UnassignedTouchEnded( instanceState );
                }
            }
        }
    }

    // Update is called once per frame
    void Update ()
    {
        // Positions must be refreshed before gestures read them this frame.
        FingerGestures.UpdateFingerPositions();

        // First go through tracked gestures that are currently active
        foreach (Gesture gesture in gestures)
        {
            // DetectNew may remove touches from the shared list, so earlier gestures in the list
            // get first claim.
            gesture.DetectNew( unassignedTouches );

            if (gesture.Touches.Count > 0)
            {
                gesture.ProcessCurrent(unassignedTouches);
            }
        }
	}
}
