using System;
using System.IO;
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
		return 0;
	}
}

public static class StartSceneHost
{
	/// <summary>The objects of the start scene; the globals outlive scene loads.</summary>
	public static GameObject Launch(string resourcesRoot, string dataPath)
	{
		Engine.Reset();
		Engine.ResourcesRoot = resourcesRoot;
		Application.persistentDataPath = dataPath;
		Preferences.HostUrl = GameSocket.kMockHost;

		var globals = new GameObject("Globals");
		globals.AddComponent<AudioSource>();
		foreach (Type type in new[] { typeof(ConfigManager), typeof(ResourceManager), typeof(LanguageManager), typeof(OverlayManager),
			typeof(SceneManager), typeof(GameSocket), typeof(AuthenticationManager), typeof(MatchManager), typeof(GlobalTickApiHandler),
			typeof(Analytics), typeof(IapManager), typeof(AudioManager), typeof(CampaignManager), typeof(ApplicationGlobal) })
		{
			globals.AddComponent(type);
		}
		new GameObject("StartScene").AddComponent<StartScene>();
		return globals;
	}
}
