/*
 * Sends analytics events and profile updates to Mixpanel and keeps local session counts in
 * Preferences. Awake sets the token and distinct id, creates an identifier on first launch, and
 * hooks Preferences change events so that email, push token, test group, Elo and identifier
 * changes reach the profile. On authentication it resends profile properties, then either records
 * a session at once or first fetches the stored profile through a signed engage request, copies
 * its values into Preferences and records the session afterwards. A session is counted at most
 * once until the app pauses or a new user is set up, and only after enough minutes since the last
 * seen time.
 */
using JsonFx.Json;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using TickApi;
using UnityEngine;

public class Analytics : MonoBehaviour {
    private const string kMixpanelToken = "YOUR_MIXPANEL_TOKEN";
    private const string kMixpanelApiKey = "YOUR_MIXPANEL_API_KEY";
    private const string kMixpanelApiSecret = "YOUR_MIXPANEL_API_SECRET";
    /// <summary>
    /// Minimum gap, in whole minutes since LastSeenDate, before RecordNewSession counts a new
    /// session.
    /// </summary>
    public const int kMinutesBetweenSessions = 10;

    private bool _hasStartedSession = false;
    private Analytics _instance;

    /// <summary>
    /// Sum of the stored PvP win, loss and draw counts.
    /// </summary>
    public static int PvPGamesCount {
        get {
            return Preferences.PvPWins + Preferences.PvPLosses + Preferences.PvPDraws;
        }
    }

    public static void SendEvent(string eventName) {
        Mixpanel.SendEvent(eventName);
    }

    public static void SendEvent(string eventName, Dictionary<string, object> properties) {
        Mixpanel.SendEvent(eventName, properties);
    }

    /// <summary>
    /// Profile updates are dropped while no username is stored, so before a user exists only plain
    /// events are sent.
    /// </summary>
    public static void SendProfileProperty(string operationName, Dictionary<string, object> operationValue) {
        if (string.IsNullOrEmpty(Preferences.Username)) {
            return;
        }

        Mixpanel.SendProfile(operationName, operationValue);
    }

    /// <summary>
    /// Wraps one property in a $set operation; for example SetProfileProperty("PvP Elo", 1200)
    /// sends $set with {PvP Elo: 1200}.
    /// </summary>
    public static void SetProfileProperty(string propertyName, object propertyValue) {
        var operationValue = new Dictionary<string, object>();
        operationValue.Add(propertyName, propertyValue);
        SendProfileProperty("$set", operationValue);
    }

    /// <summary>
    /// $add adds quantity to the stored number rather than replacing it, which is how
    /// HandleUserCreated carries sessions counted before sign-up into the profile.
    /// </summary>
    public static void IncrementProfileProperty(string propertyName, int quantity = 1) {
        var operationValue = new Dictionary<string, object>();
        operationValue.Add(propertyName, quantity);
        SendProfileProperty("$add", operationValue);
    }

    public static void AppendProfileProperty(string propertyName, Dictionary<string, object> propertyValue) {
        var operationValue = new Dictionary<string, object>();
        operationValue.Add(propertyName, propertyValue);
        SendProfileProperty("$append", operationValue);
    }

    public static string DeviceFamily {
        get {
            string family = string.Empty;


            // The family is always Android; UI.IsForMobile only chooses between Mobile and Tablet.
            family = "Android " + (UI.IsForMobile ? "Mobile" : "Tablet");

            return family;
        }
    }

    protected virtual void Awake() {
        DontDestroyOnLoad(this.gameObject);

        Mixpanel.Token = kMixpanelToken;

        // Stored so that UpdateDevices can add this device to the profile's Devices list on login.
        Preferences.DeviceIdentifier = SystemInfo.deviceUniqueIdentifier;

        // An empty FirstLaunchDate marks a first launch, which gets a fresh identifier and launch
        // date.
        if(string.IsNullOrEmpty(Preferences.FirstLaunchDate)) {
            SetupNewUser();
        }

        Preferences.EmailChanged += delegate(string value) {
            UpdateEmail();
        };

        Preferences.PushTokenChanged += delegate(string value) {
            UpdatePushToken();
        };

        Preferences.TestGroupChanged += delegate(string value) {
            UpdateTestGroup();
        };

        Preferences.AnalyticsIdentifierChanged += delegate(string value) {
            UpdateMixpanelDistinctID();
        };

        Preferences.PvpEloChanged += delegate(int value) {
            Analytics.SetProfileProperty("PvP Elo", value);
        };

        // SetupNewUser ran before the identifier-change handler was attached, so the distinct id
        // is applied here explicitly.
        UpdateMixpanelDistinctID();

        MobileAppTracking.Initialize();

        // If we haven't got a user yet, try recording a new session now
        if(string.IsNullOrEmpty(Preferences.Username)) {
            RecordNewSession();
        }
    }

    protected virtual void Start() {
        AuthenticationManager.UserCreated += HandleUserCreated;
        AuthenticationManager.AuthenticationChanged += HandleAuthenticationChanged;
        AuthenticationManager.LoggedOut += HandleLoggedOut;
    }

    protected virtual void OnDestroy() {
        AuthenticationManager.UserCreated -= HandleUserCreated;
        AuthenticationManager.AuthenticationChanged -= HandleAuthenticationChanged;
        AuthenticationManager.LoggedOut -= HandleLoggedOut;
    }

    protected virtual void OnApplicationPause(bool isPaused) {
        if(isPaused) {
            // Stamps the pause time in UTC so RecordNewSession can measure the gap, and clears the
            // flag so a later call may count a new session.
            Preferences.LastSeenDate = System.DateTime.UtcNow.ToString("yyyy-MM-dd\\THH:mm:ss\\Z");
            _hasStartedSession = false;
        }
    }

    private void SetupNewUser() {
        // Setup a new alias if the user doesn't have one
        Preferences.AnalyticsIdentifier = string.IsNullOrEmpty(Preferences.Username) ? Guid.NewGuid().ToString() : Preferences.Username;
        Preferences.ClearUserAnalytics();

        Preferences.FirstLaunchDate = System.DateTime.UtcNow.ToString("yyyy-MM-dd\\THH:mm:ss\\Z");

        // Lets the next RecordNewSession count a session for this identity.
        _hasStartedSession = false;
    }

    private void HandleUserCreated() {
        // If this user has no recorded sessions yet, record a new session. Otherwise add their existing session count to the profile
        if(Preferences.SessionCount == 0) {
            RecordNewSession();
        } else {
            IncrementProfileProperty("Session Count", Preferences.SessionCount);
        }
    }

    private void HandleAuthenticationChanged(bool isAuthenticated) {
        // Update the all the profile properties to make sure nothing got missed
        if(isAuthenticated) {
            var setOnce = new Dictionary<string, object>();
            // $set_once keeps a creation date the profile already has; only a profile without one
            // takes FirstLaunchDate.
            setOnce.Add("$created", Preferences.FirstLaunchDate);
            SendProfileProperty("$set_once", setOnce);

            string username = Preferences.Username;
            if(!string.IsNullOrEmpty(username)) {
                var set = new Dictionary<string, object>();
                set.Add("$username", username);
                // The username is also used as the profile's first name.
                set.Add("$first_name", username);
                Analytics.SendProfileProperty("$set", set);
            }

            UpdatePushToken();
            UpdateDeviceFamily();
            UpdateDevices();

            // If we've already retrieved the users data from Mixpanel, record a new session. Otherwise, retrieve the data and record it after
            if(PlayerPrefs.GetInt("analytics_has_mixpanel") > 0) {
                RecordNewSession();
            } else {
                RequestMixpanelProfile();
            }

        }
    }

    private void HandleLoggedOut() {
        // Logging out reruns first-launch setup: a new identifier, a new launch date and a cleared
        // session flag.
        SetupNewUser();
    }

	
    private void UpdateMixpanelDistinctID() {
        Mixpanel.DistinctID = Preferences.AnalyticsIdentifier;
    }

    private void UpdateEmail() {
        string email = Preferences.Email;
        if(string.IsNullOrEmpty(email)) {
            return;
        }

        var properties = new Dictionary<string, object>();
        properties.Add("$email", email);
        Analytics.SendProfileProperty("$set", properties);
    }

    private void UpdatePushToken() {
        string pushToken = Preferences.PushToken;
        if(string.IsNullOrEmpty(pushToken)) {
            return;
        }

        var properties = new Dictionary<string, object>();
        // $union adds the token to the list only if it is not already there, so repeated logins do
        // not duplicate it.
        ArrayList deviceTokens = new ArrayList();
        deviceTokens.Add(pushToken);
        properties.Add("$ios_devices", deviceTokens);
        Analytics.SendProfileProperty("$union", properties);
    }

    private void UpdateDeviceFamily() {
        var properties = new Dictionary<string, object>();
        ArrayList deviceFamily = new ArrayList();
        deviceFamily.Add(Analytics.DeviceFamily);
        properties.Add("Device Family", deviceFamily);
        Analytics.SendProfileProperty("$union", properties);
    }

    private void UpdateDevices() {
        var properties = new Dictionary<string, object>();
        ArrayList devices = new ArrayList();
        devices.Add(Preferences.DeviceIdentifier);
        properties.Add("Devices", devices);
        Analytics.SendProfileProperty("$union", properties);
    }

    private void UpdateTestGroup() {
        string testGroup = Preferences.TestGroup;
        string testId = string.Empty;
        string testGroupName = string.Empty;
        if(!string.IsNullOrEmpty(testGroup)) {
            // For a TestGroup of "colorTest:B", Test ID becomes colorTest and Test Group becomes
            // B. Parts after a second colon are ignored, and an empty TestGroup, as when no test
            // is active, sends both as empty strings.
            string[] splitGroup = testGroup.Split(':');
            if(splitGroup.Length > 0) {
                testId = splitGroup[0];
            }

            if(splitGroup.Length > 1) {
                testGroupName = splitGroup[1];
            }

        }

        var properties = new Dictionary<string, object>();
        properties.Add("Test ID", testId);
        properties.Add("Test Group", testGroupName);
        Analytics.SendProfileProperty("$set", properties);
    }

    private void RecordNewSession() {
        // Skips if a session was already counted since the last pause, or if a known user is not
        // yet authenticated; in that case HandleAuthenticationChanged calls this again after
        // login.
        if(_hasStartedSession || (!string.IsNullOrEmpty(Preferences.Username) && !AuthenticationManager.IsAuthenticated)) {
            return;
        }
        // Set before the gap check, so a launch that comes too soon also blocks further attempts
        // until the next pause.
        _hasStartedSession = true;

        if(!string.IsNullOrEmpty(Preferences.LastSeenDate)) {
            // With a last seen time of 12:00:00 and now 12:09:59, the gap is 9.98 minutes,
            // truncated to 9, which is under 10, so no session is counted. At 12:10:00 the gap is
            // 10 and one is counted.
            System.DateTime lastSeenDateTime = System.DateTime.Parse(Preferences.LastSeenDate, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
            var now = System.DateTime.UtcNow;
            TimeSpan timeBetweenSessions = now - lastSeenDateTime;
            int timeSinceLastSession = (int)timeBetweenSessions.TotalMinutes;
            if(timeSinceLastSession < kMinutesBetweenSessions) {
                return;
            }
        }

        // Restamped here so the next gap is measured from this session's start as well as from
        // pauses.
        Preferences.LastSeenDate = System.DateTime.UtcNow.ToString("yyyy-MM-dd\\THH:mm:ss\\Z");
        ++Preferences.SessionCount;

        SendEvent("New Session");


        // Sessions counted while anonymous only raise the local count; HandleUserCreated adds them
        // to the profile later.
        if(AuthenticationManager.IsAuthenticated) {
            Analytics.IncrementProfileProperty("Session Count", 1);
        }
    }

    private void RequestMixpanelProfile() {
        if(string.IsNullOrEmpty(Preferences.Username)) {
            return;
        }

        string api = kMixpanelApiKey;
        var epoc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // The request expires one hour (3600 seconds) after the current Unix time.
        int expireTime = ((int)(System.DateTime.UtcNow - epoc).TotalSeconds) + 3600;
        var requestParameters = new Dictionary<string, object>();
        requestParameters.Add("api_key", api);
        requestParameters.Add("expire", expireTime);
        // Filters profiles to the one whose $username equals the stored username.
        requestParameters.Add("where", "(\"" + Preferences.Username + "\" == properties[\"$username\"])");

        string signatureString = string.Empty;
        string urlString = "https://mixpanel.com/api/2.0/engage/?";
        // The signature joins the unescaped key=value pairs in dictionary enumeration order and
        // then the secret, and its MD5 becomes the sig parameter. The URL carries the same pairs
        // escaped and separated by &.
        foreach(string key in requestParameters.Keys) {
            string appendable = key + "=" + requestParameters[key];
            signatureString += appendable;
            urlString += key + "=" + Uri.EscapeDataString(requestParameters[key].ToString()) + "&";
        }

        signatureString += kMixpanelApiSecret;
        urlString += "sig=" + Utility.Md5Sum(signatureString);

        StartCoroutine(SendEventCoroutine(urlString));
    }

    private void UpdateMixpanelProfile(Dictionary<string, object> profile) {
        if(profile.ContainsKey("$created")) {
            Preferences.FirstLaunchDate = profile["$created"] as string;
        }

        if(profile.ContainsKey("PvE Games")) {
            // Unboxing with (int) requires the deserialized value to be a boxed int; any other
            // numeric type throws InvalidCastException.
            Preferences.PveGamesCount = (int)profile["PvE Games"];
        }

        if(profile.ContainsKey("Session Count")) {
            Preferences.SessionCount = (int)profile["Session Count"];
        }

        if(profile.ContainsKey("Total Spend")) {
            Preferences.TotalSpend = (int)profile["Total Spend"];
        }

        if(profile.ContainsKey("$last_seen")) {
            Preferences.LastSeenDate = profile["$last_seen"] as string;
        }

        // Marks that the stored profile has been fetched and applied.
        Preferences.HasMixpanelAnalytics = true;
    }

    private IEnumerator SendEventCoroutine(string url) {
        var www = new WWW(url);
        yield return www;
        // On a request error nothing is copied, but the session is still recorded below.
        if(www.error != null) {
        } else {
            var reader = new JsonReader(www.text);
            var output = reader.Deserialize<Dictionary<string, object>>();
            // Only the first matching profile is used; an empty or missing results array leaves
            // Preferences unchanged.
            var results = Utility.GetValue<Dictionary<string, object>[]>(output, "results");
            if(results != null && results.Count() > 0) {
                Dictionary<string, object> result = results[0];
                if(result.ContainsKey("$properties")) {
                    UpdateMixpanelProfile(result["$properties"] as Dictionary<string, object>);
                }
            }
        }

        // Runs whether or not the fetch worked, so the session for this login is only delayed
        // until the profile values are in place.
        RecordNewSession();
    }

}
