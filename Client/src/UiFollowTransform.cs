/*
 * Each frame, moves this object to track a target, then adds UiOffset in local space. A UI
 * target's position is copied with z lowered by one. A world target is offset by WorldOffset and
 * converted to UI space through Coords.
 */
using UnityEngine;

public class UiFollowTransform : MonoBehaviour 
{
    public Transform TargetTransform;
    public bool IsTargetUi;
    public Vector3 UiOffset;
    public Vector3 WorldOffset;

	// Use this for initialization
	protected virtual void Start() 
    {
        // Places the object once at start so it is not drawn at its old position for a frame.
        Update();
	}

    // Update is called once per frame
    protected virtual void Update()
    {
        if (TargetTransform == null) {
            return;
        }

        Vector3 targetPosition = TargetTransform.position;

        if (IsTargetUi) {
            transform.position = Vector3Utility.ModifyZ(targetPosition, targetPosition.z - 1);
        }
        else {
            transform.position = Coords.WorldToUiWithZ(targetPosition + WorldOffset);
        }

        // Added after the world placement, so UiOffset is in the parent's local units.
        transform.localPosition += UiOffset;
    }
}
