// Notification manager for Android.

public class AndroidNotificationManager : NotificationManager
{
    private const string kGoogleCloudMessageProjectID = "GCM_PROJECT_ID_PLACEHOLDER";
    private const string kPackageName = "com.mixpanel.android.mpmetrics";

    /// <summary>
    /// Current Unity activity, fetched on first use by RequestPushToken or SetPushToken and then
    /// reused as the Android context passed to Mixpanel's getInstance.
    /// </summary>
    private UnityEngine.AndroidJavaObject context;

    /// <summary>
    /// Gets the Mixpanel people profile, identifies it with Mixpanel.DistinctID, then starts push
    /// handling with the project ID constant, in the same identify-first order SetPushToken uses.
    /// </summary>
    protected override void RequestPushToken()
    {
        // Initialize MixPanel and reference it's Push Notification object.
        if (context == null)
        {
            UnityEngine.AndroidJavaClass unityClass = new UnityEngine.AndroidJavaClass ("com.unity3d.player.UnityPlayer");
            context = unityClass.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }

        // Each Java proxy is wrapped in using so its reference is released when the call chain
        // finishes.
        using(UnityEngine.AndroidJavaClass mixpanelC = new UnityEngine.AndroidJavaClass("com.mixpanel.android.mpmetrics.MixpanelAPI"))
        {
            using(UnityEngine.AndroidJavaObject mixpanelO = mixpanelC.CallStatic<UnityEngine.AndroidJavaObject>("getInstance", context, Mixpanel.Token))
            {
                using(UnityEngine.AndroidJavaObject people = mixpanelO.Call<UnityEngine.AndroidJavaObject>("getPeople"))
                {
                    people.Call("identify", Mixpanel.DistinctID);
                    people.Call("initPushHandling", kGoogleCloudMessageProjectID);
                }
            }
        }
    }

    protected override void CancelAllLocalNotifications()
    {
        ELANManager.CancelAllNotifications();
    }

    protected override void ScheduleNotification(string message, System.DateTime dateTime, bool localTime, System.TimeSpan repeatInterval)
    {
        // ignoring localTime
        long secondsToday = (long)(System.Math.Ceiling (dateTime.Subtract(System.DateTime.Now).TotalSeconds));
        // The delay is the ceiling of the seconds from now until dateTime, so 2.3 seconds ahead
        // becomes 3; a time now or in the past gives 0 or less, and nothing is scheduled.
        if (secondsToday <= 0)
        {
            return;
        }
        
        long secondsRepeat = (long)(System.Math.Ceiling (repeatInterval.TotalSeconds));
        // Only an interval whose ceiling is 0, such as TimeSpan.Zero, takes the one-shot path; 0.4
        // seconds rounds up to 1 and repeats every second.
        if (secondsRepeat == 0)
        {
            ELANManager.SendNotification ("CHAMPS", message, secondsToday);
        }
        else
        {
            ELANManager.ScheduleRepeatingNotification ("CHAMPS", message, secondsToday, secondsRepeat);
        }
    }

    /// <summary>
    /// Reads the push ID Mixpanel holds for the identified profile and, when one exists, sets it as
    /// the profile's registration ID; returns whether an ID was found, so false means none is
    /// available yet.
    /// </summary>
    protected override bool SetPushToken()
    {
        string pushId = null;
        // Initialize MixPanel and reference it's Push Notification object.
        if(context == null)
        {
            UnityEngine.AndroidJavaClass unityClass = new UnityEngine.AndroidJavaClass ("com.unity3d.player.UnityPlayer");
            context = unityClass.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }
        using(UnityEngine.AndroidJavaClass mixpanelC = new UnityEngine.AndroidJavaClass("com.mixpanel.android.mpmetrics.MixpanelAPI"))
        {
            using(UnityEngine.AndroidJavaObject mixpanelO = mixpanelC.CallStatic<UnityEngine.AndroidJavaObject>("getInstance", context, Mixpanel.Token))
            {
                using(UnityEngine.AndroidJavaObject people = 
                                            mixpanelO.Call<UnityEngine.AndroidJavaObject>("getPeople"))
                {
                    people.Call("identify", Mixpanel.DistinctID);
                    pushId = people.Call<string>("getPushId");
                    if(pushId != null)
                    {
                        people.Call("setPushRegistrationId", pushId);
                    }
                }
            }
        }

        return pushId != null;
    }
}
