/*
 * On Awake, sets the child particle system's start rotation to one of four values, chosen by the
 * 90-degree quadrant that this object's world yaw falls in.
 */
using UnityEngine;

public class ParticleFollowRotation : MonoBehaviour
{
    public ParticleSystem FXPrefabChild;
	public float Rotation0;
	public float Rotation90;
	public float Rotation180;
	public float Rotation270;
	
	void Awake()
	{
		if (null != FXPrefabChild)
		{
			float RotationY = this.gameObject.transform.rotation.eulerAngles.y;
			Debug.Log("Rot: " + RotationY);
			// For example, a yaw of 135 falls in the second range and selects Rotation90.
			if(RotationY >= 0.0f && RotationY < 90.0f)
			{
				FXPrefabChild.startRotation = Rotation0;
			}
			else if(RotationY >= 90.0f && RotationY < 180.0f)
			{
				FXPrefabChild.startRotation = Rotation90;
			}
			else if(RotationY >= 180.0f && RotationY < 270.0f)
			{
				FXPrefabChild.startRotation = Rotation180;
			}
			else if(RotationY >= 270.0f && RotationY < 360.0f)
			{
				FXPrefabChild.startRotation = Rotation270;
			}
		}
	}
}
