/*
 * Keeps at most one of the lobby, army management, store, score screen and play pages visible,
 * driven by CurrentPage. Setting a different page raises PreviousPageChanged with the old page,
 * switches visibility, then raises CurrentPageChanged, and Update reapplies visibility each frame.
 * Start picks the page from SceneManager.ArmyManagementInfo, and resuming the app returns to the
 * lobby after a long absence.
 */
using UnityEngine;
using System;

public class ArmyManagementPageControl : MonoBehaviour
{

    #region Enum
    public enum Page
    {
        Lobby,
        ArmyManagement,
        Store,
        ScoreScreen,
        Play,
        None,
    }
    #endregion

    #region Singleton
    public static ArmyManagementPageControl Instance;
    #endregion

    #region Events
    public delegate void PageChangedDelegate(Page page);
    public event PageChangedDelegate CurrentPageChanged;
    public event PageChangedDelegate PreviousPageChanged;
    #endregion

    #region Inspector
    [SerializeField]
    private UIPanel armyManagementPage;
    [SerializeField]
    private UIPanel lobbyPage;
    [SerializeField]
    private UIPanel storePage;
    [SerializeField]
    private UIPanel scoreScreenPage;
    [SerializeField]
    private UIPanel _playPage;
    #endregion

    #region Variables
    private Page _currentPage;
    #endregion

    #region Properties
    public Page CurrentPage
    {
        get
        {
            return _currentPage;
        }
        set
        {
            // Only an actual change does anything. PreviousPageChanged sees the old value before
            // it is replaced, and switching to Lobby also sends a "Lobby" analytics event.
            if(_currentPage != value)
            {
                if (PreviousPageChanged != null)
                {
                    PreviousPageChanged(_currentPage);
                }

                _currentPage = value;
                UpdatePages();

                if (CurrentPageChanged != null)
                {
                    CurrentPageChanged(value);
                }
                if(value == Page.Lobby)
                {
                    Analytics.SendEvent("Lobby");
                }
            }
        }
    }
    #endregion

    #region Unity functions

    protected virtual void Awake()
    {
        Instance = this;
        // Lobby is the enum's first value and so the field's default, so this assignment fails the
        // inequality check and raises nothing.
        CurrentPage = Page.Lobby;
    }

    protected virtual void Start()
    {
        if(SceneManager.ArmyManagementInfo != null)
        {
            CurrentPage = SceneManager.ArmyManagementInfo.Page;
        }
        else
        {
            CurrentPage = Page.Lobby;
        }
    }
	
	/// <summary>
	/// Reapplies visibility every frame, so pages toggled elsewhere are forced back to match
	/// CurrentPage.
	/// </summary>
	protected virtual void Update()
    {
        UpdatePages();
	}

    /// <summary>
    /// On resume, goes back to the lobby unless the stored last-seen time is under 10 minutes old:
    /// 4 minutes stays put, 25 minutes transitions. With no stored time it always transitions.
    /// </summary>
    protected virtual void OnApplicationPause(bool isPaused)
    {
        if (!isPaused)
        {
            if (!string.IsNullOrEmpty(Preferences.LastSeenDate))
            {
                var timespan = (DateTime.UtcNow - DateTime.Parse(Preferences.LastSeenDate));

                if (timespan.TotalMinutes < 10)
                {
                    return;
                }
            }

            LobbyTopBar.TransitionToPage(Page.Lobby);
        }
    }
    #endregion

    #region Helpers

    /// <summary>
    /// Page.None hides every page; the store is toggled through StorePanel rather than SetActive.
    /// </summary>
    private void UpdatePages()
    {
        scoreScreenPage.gameObject.SetActive(CurrentPage == Page.ScoreScreen);
        StorePanel.Instance.ChangeIsVisible((CurrentPage == Page.Store));
        _playPage.gameObject.SetActive(CurrentPage == Page.Play);
        armyManagementPage.gameObject.SetActive(CurrentPage == Page.ArmyManagement);
        lobbyPage.gameObject.SetActive(CurrentPage == Page.Lobby);
    }
    #endregion
}
