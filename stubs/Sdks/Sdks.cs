// Stand-in for the Mixpanel, MobileAppTracking, Kamcord, TapjoyPlugin, TrialpayIntegration, GooglePlayDownloader and ELANManager plug-ins: calls are accepted and logged; nothing leaves the machine.
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Each SDK call becomes one Debug.Log line with the SDK name, the call and its arguments.
/// Dictionary arguments are written out as {key=value, ...}.
/// </summary>
internal static class SdkLog
{
	internal static void Write(string sdk, string call, params object[] args)
	{
		UnityEngine.Debug.Log("[" + sdk + "] " + call + " " + string.Join(", ", args.Select(a => a is IDictionary<string, object> d ? "{" + string.Join(", ", d.Select(p => p.Key + "=" + p.Value)) + "}" : a)));
	}
}

public static class Mixpanel
{
	public static string Token;
	public static string DistinctID;

	public static void SendEvent(string eventName) { SdkLog.Write("Mixpanel", "SendEvent", eventName); }
	public static void SendEvent(string eventName, IDictionary<string, object> properties) { SdkLog.Write("Mixpanel", "SendEvent", eventName, properties); }
	public static void SendProfile(string operation, IDictionary<string, object> values) { SdkLog.Write("Mixpanel", "SendProfile", operation, values); }
}

public static class MobileAppTracking
{
	public static void Initialize() { SdkLog.Write("MobileAppTracking", "Initialize"); }
	public static void TrackAction(string action) { SdkLog.Write("MobileAppTracking", "TrackAction", action); }
	public static void TrackRegistration() { SdkLog.Write("MobileAppTracking", "TrackRegistration"); }
	public static void TrackInAppPurchase(string sku, double revenue, int quantity, string currency) { SdkLog.Write("MobileAppTracking", "TrackInAppPurchase", sku, revenue, quantity, currency); }
}

public static class Kamcord
{
	/// <summary>
	/// Always false here, so callers see a device that cannot record video; the recording calls
	/// below only log.
	/// </summary>
	public static bool IsEnabled() { return false; }
	public static bool IsRecording() { return false; }
	public static void StartRecording() { SdkLog.Write("Kamcord", "StartRecording"); }
	public static void StopRecording() { SdkLog.Write("Kamcord", "StopRecording"); }
	public static void Pause() { SdkLog.Write("Kamcord", "Pause"); }
	public static void Resume() { SdkLog.Write("Kamcord", "Resume"); }
	public static void ShowView() { SdkLog.Write("Kamcord", "ShowView"); }
	public static void SetVideoMetadata(Dictionary<string, object> metadata) { SdkLog.Write("Kamcord", "SetVideoMetadata", metadata); }
}

public static class TapjoyPlugin
{
	public static void ActionComplete(string actionId) { SdkLog.Write("TapjoyPlugin", "ActionComplete", actionId); }
}

public class TrialpayIntegration
{
	private static readonly TrialpayIntegration _instance = new TrialpayIntegration();

	public static TrialpayIntegration getInstance() { return _instance; }
	public void registerUnitySendMessage(string gameObjectName, string methodName) { SdkLog.Write("TrialpayIntegration", "registerUnitySendMessage", gameObjectName, methodName); }
	public static void openOfferwall(string vic, string sid) { SdkLog.Write("TrialpayIntegration", "openOfferwall", vic, sid); }
}

public static class GooglePlayDownloader
{
	/// <summary>
	/// Always false and null here, as on a device that is not Android, so there is no expansion
	/// file to find.
	/// </summary>
	public static bool RunningOnAndroid() { return false; }
	public static string GetExpansionFilePath() { return null; }
	public static string GetMainOBBPath(string expansionFilePath) { return null; }
	public static void FetchOBB() { SdkLog.Write("GooglePlayDownloader", "FetchOBB"); }
}

public static class ELANManager
{
	public static void CancelAllNotifications() { SdkLog.Write("ELANManager", "CancelAllNotifications"); }
	public static void SendNotification(string title, string message, long delaySeconds) { SdkLog.Write("ELANManager", "SendNotification", title, message, delaySeconds); }
	public static void ScheduleRepeatingNotification(string title, string message, long delaySeconds, long repeatSeconds) { SdkLog.Write("ELANManager", "ScheduleRepeatingNotification", title, message, delaySeconds, repeatSeconds); }
}
