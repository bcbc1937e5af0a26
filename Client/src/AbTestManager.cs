/*
 * Keeps the current A/B test and its toggle values in static fields. UpdateData clears the old
 * state, fills it from a TestConf and writes "testName:group" to Preferences.TestGroup. The
 * Get*Toggle methods read each value as a string through GetToggleValue.
 */
using UnityEngine;
using TickApi;
using System.Collections.Generic;

public static class AbTestManager {

    private static Dictionary<string,string> _toggles;
    private static AbTest _abTest;

    public static AbTest AbTest {
        get {
            return _abTest;
        }
    }

    public static bool ContainsToggle(string toggle) { 
        return _toggles != null && _toggles.ContainsKey(toggle);
    }

    public static string GetStringToggle(string key) {
        return GetToggleValue(key);
    }

    public static int GetIntegerToggle(string testKey) {
        // A missing toggle comes back as an empty string, and int.Parse throws a FormatException
        // on that, so check ContainsToggle first.
        return int.Parse(GetToggleValue(testKey));
    }

    public static bool GetBooleanToggle(string testKey) {
        // Only the exact lowercase string true gives true; a missing key gives false.
        return GetToggleValue(testKey) == "true";
    }

	public static void UpdateData(TestConf test) {
        ClearData();
        if(test == null) {
            Preferences.TestGroup = string.Empty;
            _toggles = null;
            return;
        }
        _abTest = test.AbTest;
        Preferences.TestGroup = test.AbTest.AbTestName + ":" + test.AbTest.AbTestGroup;
        if(_toggles == null) {
            _toggles = new Dictionary<string, string>();
        }
        foreach (ImplementedTest implementedTest in test.ImplementedTests) {
            // Add throws if two implemented tests share a name. Toggles from the previous config
            // are already gone because ClearData ran first.
            _toggles.Add(implementedTest.ImplementedTestName, implementedTest.ImplementedTestConfiguration);
        }

	}

    private static string GetToggleValue(string key) {
        string value = string.Empty;
        if(ContainsToggle(key)) {
            value = _toggles[key];
        }
        return value;
    }

    private static void ClearData() {
        Preferences.TestGroup = string.Empty;
        if(_toggles != null) {
            _toggles.Clear();
        }
    }

}
