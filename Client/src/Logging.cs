/*
 * Static logger that initializes itself on first use. Initialization opens a log file in
 * persistentDataPath named by the UTC time, registers a Unity log callback so every Unity log
 * entry is written there with its stack trace, and enables all categories. Log drops messages
 * above MaxSeverity, stamps the rest with UTC time and category, adds them to the configured queue
 * and forwards them to the Unity console. Only LogDebug also checks the category flags.
 */
using UnityEngine;
using System.Diagnostics;
using System;
using System.IO;
using Debug = UnityEngine.Debug;


public class Logging
{
    /// <summary>
    /// A message passes when its severity is at or below this value; Error has the lowest value, so
    /// setting Warning drops Debug messages.
    /// </summary>
    public static Logging.Severity MaxSeverity = Severity.Debug;

    public enum Category
    {
        WebSocket,
        MMPP,
        GameSocket,
        GameNetworkUpdate,
        UI,
        IAP,
        Application,
        Graphics,
        Resources,
        GameLogic,
        Config,
        Analytics,
        MatchManager,
        Mocker,
        Notifications,
        Markers,
        Runtime,
        Game,
        Resource
    }

    public enum Severity
    {
        Error,
        Warning,
        Debug
    }

    private static bool[] categoryEnabled;
    private static bool initialized;
    private static StreamWriter file;
    private static TickLogic.ILoggingQueue queue;

    public static int NumCategories
    {
        get { return _numCategories; }
    }
    private static int _numCategories;
    
    /// <summary>
    /// Reads categoryEnabled, which Initialize creates; the category methods do not call Initialize
    /// themselves.
    /// </summary>
    public static void EnableCategory(Category category, bool enabled)
    {
        int c = (int) category;
        if (c < categoryEnabled.Length)
        {
            categoryEnabled[c] = enabled;
        }
    }

    static public bool ToggleCategory(Category category)
    {
        int c = (int)category;

        if (c < categoryEnabled.Length)
        {
            categoryEnabled[c] = !categoryEnabled[c];
        }

        return categoryEnabled[c];
    }

    public static bool IsCategoryEnabled(Category category)
    {
        bool enabled = false;
        int c = (int)category;
        if (c < categoryEnabled.Length)
        {
            enabled = categoryEnabled[c];
        }
        return enabled;
    }

    private static void Log(Severity severity, Category category, string message)
    {
        Initialize();

        if (severity <= MaxSeverity)
        {
            string utcDate = DateTime.UtcNow.ToString("s");
            var formattedMessage = string.Format("[{0} : {1}] {2}", utcDate, category, message);
            if (queue != null)
            {
                queue.Add(formattedMessage);
            }

            // Unity's console call also reaches WriteUnityLog through the callback registered in
            // Initialize, so every accepted message is written to the log file too.
            switch (severity)
            {
                case Severity.Error:
                    Debug.LogError(formattedMessage);
                    break;
                case Severity.Warning:
                    Debug.LogWarning(formattedMessage);
                    break;
                case Severity.Debug:
                    Debug.Log(formattedMessage);
                    break;
            }
        }
    }

    /// <summary>
    /// Writes each Unity log entry as its type and message, then the stack trace, then a blank
    /// line; AutoFlush sends every write to disk at once.
    /// </summary>
    private static void WriteUnityLog(string message, string stackTrace, LogType type)
    {
        var formattedMessage = String.Format("[{0}] {1}", type, message);
        file.WriteLine(formattedMessage);
        file.WriteLine(stackTrace);
        file.WriteLine();
    }

    /// <summary>
    /// Calls to these four methods are compiled away unless DEVELOPMENT is defined where they are
    /// called.
    /// </summary>
    [Conditional("DEVELOPMENT")]
    public static void LogError(Category category, string message)
    {
        Log(Severity.Error, category, message);
    }

    [Conditional("DEVELOPMENT")]
    public static void LogWarning(Category category, string message)
    {
        Log(Severity.Warning, category, message);
    }

    [Conditional("DEVELOPMENT")]
    public static void LogDebug(Category category, string message)
    {
        // Initialize runs first because IsCategoryEnabled needs the flags array; LogInfo logs at
        // the same severity without checking the category.
        Initialize();
        if (IsCategoryEnabled(category))
        {
            Log(Severity.Debug, category, message);
        }
    }

    [Conditional("DEVELOPMENT")]
    public static void LogInfo(Category category, string message)
    {
        Log(Severity.Debug, category, message);
    }

    /// <summary>
    /// Every message that passes the severity filter is also added to the queue.
    /// </summary>
    public static void ConfigureLogging(TickLogic.ILoggingQueue loggingQueue)
    {
        queue = loggingQueue;
    }

    public static void InsertMarker()
    {
        var utcDate = DateTime.UtcNow.ToString("s");
        Log(Severity.Debug, Category.Markers, string.Format("=======Marker {0}=======", Preferences.LogMarkerCounter));
        
        ToastManager.ShowMessage("success_icon", "Log Marker {0} inserted at {1}", Preferences.LogMarkerCounter, utcDate);
        // The counter wraps from 99 back to 0, so marker numbers stay in 0 to 99.
        Preferences.LogMarkerCounter = (Preferences.LogMarkerCounter + 1) % 100;
    }

    public static void Initialize()
    {
        if (!initialized)
        {
            // Colons in the UTC timestamp are replaced because some file systems do not allow them
            // in file names.
            var filename = DateTime.UtcNow.ToString("s").Replace(":", "_") + ".log";
            var path = Path.Combine(Application.persistentDataPath, filename);
            file = new StreamWriter(path);
            file.AutoFlush = true;
            Application.RegisterLogCallback(WriteUnityLog);
            Debug.Log(String.Format("Creating log file at: {0}", path));
            // Every category starts enabled.
            _numCategories = Enum.GetValues(typeof (Category)).Length;
            categoryEnabled = new bool[_numCategories];

            for (int i = 0; i < _numCategories; i++)
            {
                categoryEnabled[i] = true;
            }
        
            initialized = true;
        }
    }
}
