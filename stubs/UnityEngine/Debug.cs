// Stand-in for UnityEngine.Debug: writes log lines to the console and hands them to the registered log callback.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Plain logs go to standard output, and other types, tagged, go to standard error, all under
	/// one lock. A throwing callback is printed, not rethrown.
	/// </summary>
	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public delegate void LogCallback(string condition, string stackTrace, LogType type);

	public static class Debug
	{
		private static readonly object _lock = new object();
		internal static LogCallback Callback;

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

		internal static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			string trace = type == LogType.Log || type == LogType.Warning ? "" : (message as Exception)?.StackTrace ?? Environment.StackTrace;
			lock (_lock)
			{
				var writer = type == LogType.Log ? Console.Out : Console.Error;
				writer.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
				var callback = Callback;
				if (callback != null)
				{
					try { callback(text, trace, type); }
					catch (Exception e) { Console.Error.WriteLine("[Error] log callback failed: " + e); }
				}
			}
		}
	}
}
