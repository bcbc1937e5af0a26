/*
 * Each frame, after the Update pass, sets the play button's label and sprites from MatchManager's
 * connection and match state. A disconnected or unauthenticated connection, or an authenticated
 * one already in a match, gives a status text key shown small and in mixed case; otherwise the
 * label shows the play text, uppercase and larger. A connection state outside the three handled
 * ones throws.
 */
using System;
using UnityEngine;

public class MatchFinder : MonoBehaviour
{
    private const int kEllipsisMax = 3;
    private const float kEllipsisCycleDuration = 0.5f;

    [SerializeField] private GameObject _playButton;

    /// <summary>
    /// Label scales act as text sizes: a larger one for the play text, a smaller one for status
    /// messages, each bigger on mobile.
    /// </summary>
    private float _playLabelSize { get { return UI.IsForMobile ? 36f : 20f; } }
    private float _stateLabelSize { get { return UI.IsForMobile ? 24f : 15f; } }

    protected virtual void LateUpdate()
    {
        bool matchFinderEnabled = false;
        string stateLabel = null;

        switch (MatchManager.ConnectionState)
        {
            case MatchManager.ConnectionStateEnum.Disconnected:
                stateLabel = "top_bar_reconnecting";
                break;
            case MatchManager.ConnectionStateEnum.Unauthenticated:
                stateLabel = "top_bar_unauthenticated";
                break;
            case MatchManager.ConnectionStateEnum.Authenticated:
                matchFinderEnabled = true;

                // Only InMatch changes the outcome; every other match state leaves matchmaking
                // enabled with no status text.
                switch (MatchManager.MatchState)
                {
                    case MatchManager.MatchStateEnum.InMatch:
                        matchFinderEnabled = false;
                        stateLabel = MatchManager.IsChallenger ? "top_bar_challenge_accepted" : "top_bar_entering_match";
                        break;
                    case MatchManager.MatchStateEnum.Ready:
                    case MatchManager.MatchStateEnum.WaitingForMatch:
                    case MatchManager.MatchStateEnum.Canceling:
                    default:
                        break;
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        UILabel label = _playButton.GetComponentInChildren<UILabel>();

        // While the army management tutorial is active, the play text always shows and status
        // messages are hidden.
        if (stateLabel != null && !ArmyManagementTutorialManager.IsTutorialActive)
        {
            label.uppercase = false;
            label.SetFormat(stateLabel);
            label.transform.localScale = new Vector3(_stateLabelSize, _stateLabelSize, 1f);
        }
        else
        {
            label.uppercase = true;
            label.SetFormat("top_bar_play");
            label.transform.localScale = new Vector3(_playLabelSize, _playLabelSize, 1f);
        }

        // Plain sprites are used at the tutorial's play-button step, or when matchmaking is
        // available and the Play page isn't active; otherwise the "_a" set is used.
        if (ArmyManagementTutorialManager.Step is ArmyManagementTutorialManager.PlayButtonStep
            || (matchFinderEnabled
                && LobbyTopBar.Instance.ActivePage != ArmyManagementPageControl.Page.Play))
        {
            Utility.UpdateUIImageButton(_playButton.GetComponent<UIImageButton>(), "button_play", "button_play", "button_play_d");
        }
        else
        {
            Utility.UpdateUIImageButton(_playButton.GetComponent<UIImageButton>(), "button_play_a", "button_play_a", "button_play_d");
        }
    }

    private string EllipsisString()
    {
        int dots = Mathf.RoundToInt(Time.time / kEllipsisCycleDuration) % (kEllipsisMax + 1);
        return new string('.', dots);
    }
}
