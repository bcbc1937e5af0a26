namespace TickLogic
{
	/// <summary>
	/// A yielded value to be used within coroutines, just like the Unity's 
	/// UnityEngine.WaitForSeconds, but must be similar to ensure the code can be
	/// used in both tick-logic and the os or non unity server.
	/// </summary>
	public class WaitForSeconds
	{
	    public float WaitSeconds
	    {
	        get { return _waitTime; }
	    }
	    
		/// <summary>
		/// Coroutine runners read WaitSeconds to know how long to pause.
		/// </summary>
		public WaitForSeconds (float inWaitTime)
		{
			_waitTime = inWaitTime;
		}

	    private float _waitTime;
	}
}
