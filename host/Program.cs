using System;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Does Unity's part for the start scene: points the engine at the Resources folder and a data
/// folder, points the host setting at the mock server, creates the objects the start scene holds
/// and runs the frame loop.
/// Usage: dotnet run --project host [data folder] [seconds]
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string dataPath = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "data");
		float seconds = args.Length > 1 ? float.Parse(args[1]) : 10f;

		StartSceneHost.Launch(Path.Combine(AppContext.BaseDirectory, "Resources"), dataPath);
		Engine.RunSeconds(seconds);
		PlayerPrefs.Save();
		Debug.Log(string.Format("Launch ran {0} s: opened {1}, authenticated {2}, language {3} (\"okay\" reads \"{4}\")", seconds,
			Preferences.Opened, AuthenticationManager.IsAuthenticated, Preferences.SelectedLanguage, LanguageManager.Translate("okay")));
		return 0;
	}
}

public static class StartSceneHost
{
	/// <summary>The objects of the start scene; the globals outlive scene loads.</summary>
	public static void Launch(string resourcesRoot, string dataPath)
	{
		Engine.Reset();
		Engine.ResourcesRoot = resourcesRoot;
		Application.persistentDataPath = dataPath;
		Preferences.HostUrl = GameSocket.kMockHost;

		var globals = new GameObject("Globals");
		globals.AddComponent<AudioSource>();
		foreach (Type type in new[] { typeof(ConfigManager), typeof(ResourceManager), typeof(LanguageManager), typeof(OverlayManager),
			typeof(SceneManager), typeof(GameSocket), typeof(AuthenticationManager), typeof(MatchManager), typeof(GlobalTickApiHandler),
			typeof(Analytics), typeof(IapManager), typeof(AudioManager), typeof(CampaignManager), typeof(ApplicationGlobal), typeof(AlertManager),
			typeof(AndroidNotificationManager), typeof(ConnectivityManager), typeof(OfferwallManager) })
		{
			globals.AddComponent(type);
		}
		new GameObject("StartScene").AddComponent<StartScene>();
		AddScreenFaderPrefab("UI/ScreenFader");
		AddScreenFaderPrefab("UI/ScreenFaderNoLogo");
	}

	/// <summary>
	/// The blank placeholder of the curtain prefab that every scene change fades through (its art is not
	/// written), with the references its inspector sets.
	/// </summary>
	private static void AddScreenFaderPrefab(string path)
	{
		var fader = new GameObject("ScreenFader");
		var spinner = new GameObject("Spinner");
		var anchor = new GameObject("CenterAnchor").AddComponent<UIAnchor>();
		spinner.transform.parent = anchor.transform.parent = fader.transform;
		var script = fader.AddComponent<ScreenFader>();
		SetReference(script, "texture", fader.AddComponent<UITexture>());
		SetReference(script, "spinner", spinner);
		SetReference(script, "centerAnchor", anchor);
		Engine.AddPrefab(UI.PathByScreen(path), fader);
	}

	/// <summary>Sets a script's inspector reference, as the scene or prefab that holds it does.</summary>
	public static void SetReference(object script, string field, object value)
	{
		script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(script, value);
	}
}
