using System;
using System.Collections.Generic;
using TickShared;
using UnityEngine;

/// <summary>
/// Base class for the notification manager.  This class contains some default implementations
/// and bookkeeping you probably want to reuse for scheduling notifications and receiving push tokens.
///
/// If you're implementing a new notification manager, you should inherit from this instead of creating your own set of prototypes.
/// We're adding some default functionality (like bailing out early in AttemptPushTokenRequest) and you don't want to have to replicate it.</summary>
#if UNITY_ANDROID || UNITY_IPHONE || UNITY_EDITOR
public abstract class NotificationManager : MonoBehaviour
{
    #region State

    /// <summary>Used to stop us from calling RequestPushToken multiple times in a row.</summary>
    protected bool _tokenRequested;

    /// <summary>Used to stop us from calling SetPushToken multiple times in a row.</summary>
    protected bool _tokenReceived;

    #endregion

    #region Public methods

    /// <summary>Checks for the presence of a push token, once we've tried to request one.</summary>
    protected virtual void Update()
    {
        CheckForPushToken();
    }

    /// <summary>Cancels local notifications every time the user brings the app back into focus.</summary>
    protected virtual void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Recalculate notifications every time we leave.
            ScheduleAllNotifications();
        }
        else
        {
            CancelAllLocalNotifications();
        }
    }

    /// <summary>Hook for concrete classes to set themselves up when loaded.</summary>
    protected virtual void Awake() {}

    /// <summary>Ensures that we set up all our notifications when the game starts.</summary>
    protected virtual void Start()
    {
        // Schedule all notifications.
        ScheduleAllNotifications();

        // When the user auths or finishes the tutorial, attempt the push token handshake.
        AuthenticationManager.OverlayClosed += AttemptPushTokenRequest;
        AuthenticationManager.AuthenticationChanged +=
        (bool value) =>
        {
            AttemptPushTokenRequest();
        };
        SceneManager.SceneChanged +=
        (SceneManager.Scene value) =>
        {
            AttemptPushTokenRequest();
        };
        Preferences.ArmyManagementTutorialFinishedChanged +=
        (bool value) =>
        {
            AttemptPushTokenRequest();
        };
    }

    #endregion

    #region Helpers

    /// <summary>Cancels all notifications that haven't fired.  Implemented by concrete classes.</summary>
    protected virtual void CancelAllLocalNotifications() {}

    /// <summary>Schedules a local notification through the platform notification center.
    /// <param name="message">The body text of the notification.</param>
    /// <param name="dateTime">The date/time to fire the notification on.</param>
    /// <param name="localTime">Whether to use the user's local time or the server's local time (for all-at-once notifications).</param>
    /// <param name="repeatInterval">If the notification should repeat, this is the time in between repeats.</param></summary>
    protected virtual void ScheduleNotification(string message, DateTime dateTime, bool localTime, TimeSpan repeatInterval = default(TimeSpan)) {}

    /// <summary>Asks the platform notification center to provide a token for push notifications.  Implemented by concrete classes.</summary>
    protected virtual void RequestPushToken() {}

    /// <summary>Attempts to set the saved push token for this user, or write it if we already have one.</summary>
    protected virtual bool SetPushToken() { return false; }

    /// <summary>Checks if a push token has come back from the server.</summary>
    private void CheckForPushToken()
    {
        if(_tokenRequested && !_tokenReceived)
        {
            if(SetPushToken())
            {
                _tokenReceived = true;
            }
        }
    }

    /// <summary>Implements the logic for attempting a push token request.
    /// This is called whenever a state transition could be completing the requirements for the push token.</summary>
    private void AttemptPushTokenRequest()
    {
        // If we've already requested or are still waiting for things, don't ask again.
        if(_tokenRequested)
            return;

        // Wait until the user is authenticated.
        // Additionally: Don't request the push token until we're in the army management scene.
        // This stops it from asking you *while* you win your first battle.
        if(!AuthenticationManager.IsAuthenticated)
            return;
        if(SceneManager.CurrentScene != SceneManager.Scene.ArmyManagement)
            return;

        // Check for tutorial flags.
        bool tutorialDone = Preferences.TutorialBattle1Finished;
        // NEW USERS: Hold off until we've done the sign up flow and tutorial.
        // OLD USERS: Now that the tutorial is done, hold off until it's been confirmed.
        // Distinguish old users by checking battle 1.  Everyone will have it now that the skip button has been removed.
        if(MatchManager.MatchState != MatchManager.MatchStateEnum.Ready)
            return;
        if(!tutorialDone)
            return;
        if(!Preferences.SignUpEmailFinished)
            return;
        if(!Preferences.ArmyManagementTutorialFinished)
            return;

        // All unlocked.  Ask for the token.
        RequestPushToken();
        _tokenRequested = true;
    }

    /// <summary>Implements the notification scheduling logic.  Cancels all pending notifications
    /// and sets up notifications based on the user's play history.</summary>
    private void ScheduleAllNotifications()
    {
        // Cancel any existing pending notifications (they'll probably be for a lot more time than our play data covers).
        CancelAllLocalNotifications();

        // Check for tutorial battle.
        // While this is true, we want to include some more short-term notifications in the rotation.
        string messageTemplate;
        bool finishedTutorial = Preferences.TutorialBattle1Finished;
        List<Pair<DateTime, bool>> dates = GenerateNotificationDates(!finishedTutorial);
        if (finishedTutorial)
        {
            messageTemplate = "Your army thirsts for battle. Wage battles now!";
        }
        else
        {
            messageTemplate = "Earn bonus BP at the end of the tutorial. Complete it now!";
        }

        // Schedule a notification for each datapoint.
        foreach (Pair<DateTime, bool> p in dates)
        {
            ScheduleNotification(messageTemplate, p.First, p.Second);
        }

        // Schedule a repeating weekly notification.
        if(dates.Count > 0)
        {
            Pair<DateTime, bool> last = dates[dates.Count - 1];
            ScheduleNotification(messageTemplate, last.First.AddDays(7), true, TimeSpan.FromDays(7));
        }
    }

    /// <summary>Generates the date/time datapoints for a set of local notifications,
    /// based on the all-at-once scheme.
    /// <param name="includeShortTerm">Whether to include the one hour and six hour notifications.</param>.
    /// <return>A list of date/local time pairs for each datapoint.  Local time is true if we should send this
    /// notification using the user's local time (if they have turned that off, we'll project that to the server's time zone
    /// for all-at-once notifications).</param></return></summary>
    private List<Pair<DateTime, bool>> GenerateNotificationDates(bool includeShortTerm)
    {
        List<Pair<DateTime, bool>> returnValue = new List<Pair<DateTime, bool>>();

        // Add short-term notifications one and six hours after they close the app.
        if (includeShortTerm)
        {
            returnValue.Add(new Pair<DateTime, bool>(DateTime.Now.AddHours(1), false)); // alpha: 1
            returnValue.Add(new Pair<DateTime, bool>(DateTime.Now.AddHours(6), false)); // alpha: 6
        }

        // push date to tomorrow if the 4 PM window has already passed
        DateTime baseDate = DateTime.Today.AddHours(16);
        if(baseDate.CompareTo(DateTime.Now) < 0) {
            baseDate = baseDate.AddDays(1);
        }

        // This formula is set up such that you will get a notification for each value in days[0], and then
        // skip to the next, then the next... then repeat.
        var days = new List<Pair<int, int>>();
        days.Add(new Pair<int, int>(1, 3));
        days.Add(new Pair<int, int>(3, 30));
        int totalDays = 0;
        foreach(Pair<int, int> d in days) {
            while(totalDays < d.Second) {
                totalDays += d.First;
                returnValue.Add(new Pair<DateTime, bool>(baseDate.AddDays(totalDays), true));
            }
        }

        return returnValue;
    }

    #endregion
}
#endif
