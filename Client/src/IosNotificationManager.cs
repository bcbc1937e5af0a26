using UnityEngine;

public class IosNotificationManager : NotificationManager
{
    #region Procedures
    /// <summary>
    /// Removes only this component, so the base notification handling never runs on iOS.
    /// </summary>
    protected override void Awake()
	{
		// iOS handles push notifications on its own
		Destroy(this);
	}
    #endregion Procedures
}
