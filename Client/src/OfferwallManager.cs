using UnityEngine;

/**
 * Manager for popping up, closing, and receiving confirmation messages from
 * offerwalls.
 */
public class OfferwallManager : MonoBehaviour
{
	static OfferwallManager _instance = null;

	// For muting the music while offerwalls are open
	bool _musicEnabled = false;

	/// <summary>
	/// TrialPay offerwall id passed to openOfferwall.
	/// </summary>
	const string vic = "YOUR_TRIALPAY_TPW_ID";	// Offerwall tpw_id

	/// <summary>
	/// Requires an Awake to have run first; until one has, _instance is null and this call fails.
	/// </summary>
	public static void ShowOfferwall()
	{
		// The current music setting is saved before muting so it can be put back when the wall
		// closes.
		_instance._musicEnabled = Preferences.MusicEnabled;
		Preferences.MusicEnabled = false;

		// The plugin sends its messages back to this object by name, which is why _instance.name
		// is registered.
		TrialpayIntegration.getInstance().registerUnitySendMessage(_instance.name, "TrialpayMessage");
		TrialpayIntegration.openOfferwall(vic, Preferences.Userid);
	}

	protected virtual void Awake()
	{
		_instance = this;
	}

	// Receives messages from the Trialpay plugin
	void TrialpayMessage(string message)
	{
		// Only the close message is acted on; every other message is ignored.
		if (message == "offerwall_close")
		{
			Preferences.MusicEnabled = _musicEnabled;
		}
	}
}
