using UnityEngine;

/// <summary>
/// Shows the lock overlay whenever the match state is anything other than Ready.
/// </summary>
public class ArmyLock : MonoBehaviour
{

    [SerializeField]
    GameObject child;

	// Use this for initialization
	void Start ()
	{
        // Starts hidden; from the first Update on, the match state decides.
        child.SetActive(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
        child.SetActive(MatchManager.MatchState != MatchManager.MatchStateEnum.Ready);
	}
}
