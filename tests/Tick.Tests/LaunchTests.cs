using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using TickApi;
using UnityEngine;
using WebSocketSharp;
using Xunit;

namespace Tick.Tests
{
	[Collection("GameDatabase")]
	public class LaunchTests : IDisposable
	{
		/// <summary>
		/// The shipped resources are expected beside the test output.
		/// </summary>
		static readonly string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
		string _dataPath;

		/// <summary>
		/// Each call makes a new unique folder and remembers it in _dataPath, so that Dispose
		/// deletes the last one made.
		/// </summary>
		string NewDataFolder()
		{
			return _dataPath = Path.Combine(Path.GetTempPath(), "tick-launch-" + Guid.NewGuid().ToString("N"));
		}

		static void Launch(string dataPath)
		{
			StartSceneHost.Launch(ResourcesRoot, dataPath);
		}

		// Runs the host as a user does, in its own process, so that each launch starts afresh.
		static string RunHost(string dataPath)
		{
			var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
			// ArgumentList passes each entry as one argument, so a temp path with spaces stays
			// whole.
			foreach (string arg in new[] { "exec", Path.Combine(AppContext.BaseDirectory, "Host.dll"), dataPath, "6" }) info.ArgumentList.Add(arg);
			using (Process host = Process.Start(info))
			{
				// The output is read to its end before waiting: waiting first on a redirected
				// stream can block once the child fills the pipe.
				string output = host.StandardOutput.ReadToEnd();
				host.WaitForExit();
				return output;
			}
		}

		[Fact]
		public void FirstLaunchOpensTheGameAndTheSecondTakesTheReturningPath()
		{
			string dataPath = NewDataFolder();
			// Both runs use the same folder, so the second run sees what the first one saved.
			string first = RunHost(dataPath);
			Assert.Contains("SendEvent Install", first);
			Assert.Contains("SendEvent Open: To Tutorial 1", first);
			Assert.Contains("Application.LoadLevel: EmptyScene", first);

			// A returning user enters at once, without the launch requests and the install event.
			string second = RunHost(dataPath);
			Assert.DoesNotContain("SendEvent Install", second);
			Assert.Contains("Application.LoadLevel: EmptyScene", second);
		}

		[Fact]
		public void SavedAccountLogsInThroughTheMockAndARefusedTokenLogsOut()
		{
			string dataPath = NewDataFolder();
			Launch(dataPath);
			Preferences.Opened = true;
			Preferences.Username = "knight";
			Preferences.AuthToken = "saved-token";
			Assert.True(Engine.RunUntil(() => AuthenticationManager.IsAuthenticated, 600));
			Assert.Equal("knight", Preferences.Username);

			// The server refuses the saved token on the next sign-in.
			AuthenticationManager.Logout(false);
			Preferences.Username = "knight";
			Preferences.AuthToken = "stale-token";
			// A condition that never holds makes RunUntil use its whole limit of 5, which lets the
			// sign-in with the stale token go out.
			Engine.RunUntil(() => false, 5);
			var refusal = new ServerOutbound { ApiModule = ServerOutbound.ApiModuleEnum.MmppUser, MmppUser = new MmppUserResponse
				{ Response = MmppUserResponse.ResponseEnum.UserAuth, UserAuth = new UserAuthResponse { Result = false, Error = UserAuthResponse.ErrorEnum.BadToken } } };
			// The private handler is called by reflection, as if the refusal had arrived from the
			// socket as a binary frame; the sender argument is null.
			typeof(WebSocketBehaviour).GetMethod("HandleSocketMessage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameSocket.SocketBehaviour,
				new object[] { null, new MessageEventArgs(Opcode.BINARY, new PayloadData(ServerOutbound.SerializeToBytes(refusal))) });
			Engine.RunFrames(2);
			Assert.False(AuthenticationManager.IsAuthenticated);
			// A refused token is cleared to an empty string, not just left unused.
			Assert.Equal(string.Empty, Preferences.AuthToken);
			Assert.False(AuthenticationManager.HasSavedAuthentication);
		}

		[Fact]
		public void ConfigsReadTheShippedTextUnlessACachedConfigWins()
		{
			string dataPath = NewDataFolder();
			Launch(dataPath);
			// One step lets the launch load the configs before they are read.
			Engine.Step();
			Assert.Equal("tutorial", FlagConf.GetStringFlag("reg.location"));
			Assert.Contains("squire", PricingUpgradeConf.AllUnits());
			Assert.True(PricingUpgradeConf.UnitAvailable("squire"));
			Assert.Equal("Okay", LanguageManager.Translate("okay"));
			// Switching the language changes the next translation without a relaunch.
			Preferences.SelectedLanguage = Preferences.Language.French;
			Assert.Equal("OK", LanguageManager.Translate("okay"));

			// A config file cached from an earlier server download wins over the shipped text at the next launch.
			ConfigManager.SetConfig(ConfigKey.ServerFlagConf, "{\"server_flag_conf\":{\"reg.location\":\"launch\"}}", "2");
			// Same folder, so the cached config written above is found at this launch.
			Launch(dataPath);
			Engine.Step();
			Assert.Equal("launch", FlagConf.GetStringFlag("reg.location"));
		}

		[Fact]
		public void LaunchSchedulesTheTutorialReminderUntilBattleOneIsFinishedThenTheDailyReminders()
		{
			var scheduled = new List<string>();
			LogCallback record = (text, trace, type) => { if (text.StartsWith("[ELANManager] S")) scheduled.Add(text); };
			Launch(NewDataFolder());
			// The callback is registered after the launch and before the step in which the
			// reminders are logged; it is registered again after each relaunch.
			Application.RegisterLogCallback(record);
			Engine.Step();
			// One and six hours after the launch, then the daily and three-day reminders and the weekly repeat.
			Assert.Equal(15, scheduled.Count);
			Assert.All(scheduled, n => Assert.Contains("Earn bonus BP at the end of the tutorial. Complete it now!", n));
			// Delays are in seconds: 3600 is one hour and 21600 is six hours.
			Assert.EndsWith(", 3600", scheduled[0]);
			Assert.EndsWith(", 21600", scheduled[1]);

			Preferences.TutorialBattle1Finished = true;
			scheduled.Clear();
			// The relaunch uses the same folder, now with battle 1 marked finished.
			Launch(_dataPath);
			Application.RegisterLogCallback(record);
			Engine.Step();
			Assert.Equal(13, scheduled.Count);
			Assert.All(scheduled, n => Assert.Contains("Your army thirsts for battle. Wage battles now!", n));
			// The delay is the third field of each log line, split at ", ".
			long[] delays = Array.ConvertAll(scheduled.ToArray(), n => long.Parse(n.Split(", ")[2]));
			// 86400 seconds is one day; each range lets the gap fall one second short.
			Assert.InRange(delays[1] - delays[0], 86399, 86400);
			Assert.InRange(delays[4] - delays[3], 3 * 86400 - 1, 3 * 86400);
			Assert.StartsWith("[ELANManager] ScheduleRepeatingNotification", scheduled[12]);
			Assert.InRange(delays[12] - delays[11], 7 * 86400 - 1, 7 * 86400);
			// 604800 is 7 × 86400, so the repeat is weekly.
			Assert.EndsWith(", 604800", scheduled[12]);
		}

		public void Dispose()
		{
			// The engine is global, so it is reset for the next test in the collection before the
			// data folder is removed.
			Engine.Reset();
			Directory.Delete(_dataPath, true);
		}
	}
}
