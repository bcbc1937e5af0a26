/*
 * Holds single-player campaign data and applies the player's mission results to it. Mission
 * definitions come from the downloaded SinglePlayerMissions config or, when that is absent, from a
 * bundled resource. Results arrive from the server in reply to a RetrieveStatus request. Each time
 * either side changes, UpdateCampaignDataResults relinks results to missions and recomputes
 * prerequisites and the PvP and PvE unlocks, and then CampaignDataChanged fires.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;

public class CampaignManager : MonoBehaviour
{
    public delegate void CampaignDataChangedDelegate();
    public static event CampaignDataChangedDelegate CampaignDataChanged;

    private const string kMissionDataPath = "SinglePlayerMissions";

    private static CampaignManager _instance;
    private CampaignData _campaignData;
    private List<TickApi.MissionResult> _missionResults;
    private bool _pvpEnabled;
    private bool _pveEnabled;

    public static CampaignManager Instance { get { return _instance; } }
    /// <summary>
    /// Loads data lazily on first access and also asks the server for results; that request goes
    /// out only when the player is authenticated.
    /// </summary>
    public CampaignData Data { get { if (_campaignData == null) { UpdateCampaignData(); RequestMissionResults(); } return _campaignData; } }
    /// <summary>
    /// Both flags stay false until results have been applied at least once, since only
    /// UpdateCampaignDataResults sets them.
    /// </summary>
    public static bool PvpEnabled { get { return _instance._pvpEnabled; } }
    public static bool PveEnabled { get { return _instance._pveEnabled; } }

    public static void RequestMissionResults()
    {
        if (AuthenticationManager.IsAuthenticated)
        {
            var request = RequestFactory.CreateCampaignRequest(TickApi.TickCampaign.FunctionEnum.RetrieveStatus);
            GameSocket.Send(request);
        }
    }

    public MissionData MissionDataForId(string missionId)
    {
        // Returns null when no mission has the id. It reads the loaded data directly rather than
        // through the lazy Data property.
        return _campaignData.Missions.Find(m => m.MissionId == missionId);
    }

    public void UpdateCampaignData()
    {
        string rawMissionData = null;
        var missionConfigValue = ConfigManager.GetConfig(ConfigKey.SinglePlayerMissions);
        // The config entry can exist with a null value after an empty download URL, so both are
        // checked before falling back to the bundled file.
        if (missionConfigValue != null && missionConfigValue.Value != null)
        {
            rawMissionData = missionConfigValue.Value as string;
        }
        else
        {
            TextAsset missionText = Resources.Load(kMissionDataPath) as TextAsset;
            rawMissionData = missionText.text;
        }

        using (TextReader reader = new StringReader(rawMissionData))
        {
            JsonReader jsonReader = new JsonReader(reader);
            _campaignData = new CampaignData(jsonReader.Deserialize<Dictionary<string, object>>());
            UpdateCampaignDataResults();
            if (CampaignDataChanged != null)
            {
                CampaignDataChanged();
            }
        }
    }

    public void UpdateMissionResults(List<TickApi.MissionResult> missionResults)
    {
        // Results are stored before the update. If data is not yet loaded, the Data getter inside
        // UpdateCampaignDataResults loads it, applies these results and sends another status
        // request before this call continues.
        _missionResults = missionResults;
        UpdateCampaignDataResults();
        if (CampaignDataChanged != null)
        {
            CampaignDataChanged();
        }
    }            

    protected virtual void Awake()
    {
        _instance = this;
    }

    protected virtual void Start()
    {
        GameSocket.FrameReceived += HandleFrameReceived;
        AuthenticationManager.AuthenticationChanged += HandleAuthenticationChanged;
        AuthenticationManager.LoggedOut += HandleLoggedOut;
        ConfigManager.ConfigChanged += HandleConfigChanged;
    }

    protected virtual void OnDestroy()
    {
        GameSocket.FrameReceived -= HandleFrameReceived;
        AuthenticationManager.AuthenticationChanged -= HandleAuthenticationChanged;
        AuthenticationManager.LoggedOut -= HandleLoggedOut;
        ConfigManager.ConfigChanged -= HandleConfigChanged;
    }

    private void HandleFrameReceived(TickApi.ServerOutbound frame)
    {
        if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickCampaign)
        {
            if (frame.TickCampaign.Response == TickApi.TickCampaignResponse.ResponseEnum.RetrieveStatus)
            {
                UpdateMissionResults(frame.TickCampaign.RetrieveStatus.MissionResults);
            }
        }
    }

    private void HandleAuthenticationChanged(bool isAuthenticated)
    {
        // Requests only when no results are held; HandleLoggedOut clears them, so the next sign-in
        // fetches fresh ones.
        if (isAuthenticated && _missionResults == null)
        {
            RequestMissionResults();
        }
    }

    private void HandleLoggedOut()
    {
        _missionResults = null;
    }

    private void HandleConfigChanged(List<ConfigKey> changedConfigs)
    {
        if (changedConfigs.Contains(ConfigKey.SinglePlayerMissions))
        {
            UpdateCampaignData();
        }
    }

    private void UpdateCampaignDataResults()
    {
        if (Data != null && _missionResults != null)
        {
            // Apply updated mission results to data
            foreach (MissionData mission in Data.Missions)
            {
                // A mission with no matching result gets null, which replaces any result from an
                // earlier list.
                var missionResult = _missionResults.Find(m => m.MissionId == mission.MissionId);
                mission.MissionResult = missionResult;
            }

            // Taken after results are assigned above, and shared by the prerequisite and unlock
            // checks below.
            List<string> completedMissionIds = Data.CompletedMissionIds;
            Data.Missions.ForEach((mission) => mission.UpdateUnmetPrereqs(completedMissionIds));

            // Update unlocked features
            _pvpEnabled = string.IsNullOrEmpty(Data.PvpLockMissionId) || Data.PvpLockMissionId == "0" ||
                completedMissionIds.Contains(Data.PvpLockMissionId);
            _pveEnabled = string.IsNullOrEmpty(Data.PveLockMissionId) || Data.PveLockMissionId == "0" ||
                completedMissionIds.Contains(Data.PveLockMissionId);

            Preferences.CampaignLevelsCompleted = completedMissionIds.Count;
            Preferences.HasUserCampaignAnalytics = true;
        }
    }
}
