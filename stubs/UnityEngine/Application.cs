// Stand-in for UnityEngine.Application, Screen, Input, SystemInfo and QualitySettings: a fixed device with no input and no network.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Level loads are queued with Engine rather than done inline, and Quit broadcasts
	/// OnApplicationQuit only once.
	/// </summary>
	public enum SystemLanguage
	{
		English = 10,
		French = 14,
		German = 15,
		Russian = 30,
		Turkish = 37
	}

	public static class Application
	{
		private static string _persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent-data");

		/// <summary>Set by the host or tests; created on first use.</summary>
		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(_persistentDataPath);
				return _persistentDataPath;
			}
			set { _persistentDataPath = value; }
		}

		public static string loadedLevelName { get; internal set; } = "";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static void LoadLevel(string name)
		{
			Debug.Log("Application.LoadLevel: " + name);
			Engine.QueueLevel(name, false);
		}

		public static void LoadLevelAdditive(string name)
		{
			Debug.Log("Application.LoadLevelAdditive: " + name);
			Engine.QueueLevel(name, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			Debug.Log("Application.LoadLevelAdditiveAsync: " + levelName);
			Engine.QueueLevel(levelName, true);
			return new AsyncOperation(false);
		}

		/// <summary>
		/// Only logs the URL; Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			if (Engine.QuitRequested) return;
			Engine.QuitRequested = true;
			Engine.Broadcast("OnApplicationQuit");
		}

		public static void RegisterLogCallback(LogCallback handler) { Debug.Callback = handler; }
	}

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static float dpi { get { return 160f; } }
	}

	public enum KeyCode
	{
		Escape = 27
	}

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return false; }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant(); }
		}

		public static int supportsStencil { get { return 8; } }
		/// <summary>
		/// Megabytes the .NET GC may use, not the device's RAM as Unity reports.
		/// </summary>
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
	}

	public enum BlendWeights
	{
		OneBone = 1,
		TwoBones = 2,
		FourBones = 4
	}

	public static class QualitySettings
	{
		public static BlendWeights blendWeights { get; set; } = BlendWeights.TwoBones;
	}
}
