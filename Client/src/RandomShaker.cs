using UnityEngine;

// This is an effect on the camera
public class RandomShaker : MonoBehaviour 
{
	public float ShakeAmount = 0.3f;
	
	//Modifies the regular Shake Values based on how severe you want the shake to be
	private float ShakeDecay;
	private float ShakeIntensity;
	
	//Gets the initial rotation of the object
	private Quaternion OriginalRot;

	void Update () 
	{
		if(ShakeIntensity > 0)
		{
			// The quaternion components are jittered directly and the result is not normalized,
			// with each component moving by at most 0.15 times the intensity.
			transform.rotation = new Quaternion(	OriginalRot.x + Random.Range(-ShakeIntensity,ShakeIntensity)*.15f,
			                                     	OriginalRot.y+Random.Range(-ShakeIntensity,ShakeIntensity)*.15f,
			                                     	OriginalRot.z+Random.Range(-ShakeIntensity,ShakeIntensity)*.15f,
			                                     	OriginalRot.w+Random.Range(-ShakeIntensity,ShakeIntensity)*.15f
			                                     	);
			// At the default amount of 0.3 and decay of 0.2, the intensity drops to 0.1, then to
			// zero or below, so a shake lasts two frames.
			ShakeIntensity -= ShakeDecay;
			if(ShakeIntensity <= 0)
				transform.rotation = OriginalRot;
		}
	}

	void Start ()
	{
		// This runs once, so the shake starts from the initial rotation.
		DoShake();
	}

	public void DoShake()
	{
		OriginalRot = transform.rotation;
		ShakeIntensity = ShakeAmount;
		ShakeDecay = 0.2f;
		
	}
}
