/*
 * Draws a wire unit cube in the editor that follows this object's position, rotation and scale, in
 * GizmoColor.
 */
using UnityEngine;

// DEBUGGING SCRIPT TO ADD MARKERS
public class MrGizmo : MonoBehaviour {

	public Color GizmoColor = Color.magenta;
	
	void OnDrawGizmos() {
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = GizmoColor;
		Gizmos.DrawWireCube( Vector3.zero, Vector3.one );
		
	}

}
