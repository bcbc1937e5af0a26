/*
 * Collects alerts from the server and shows them one at a time as prompts. Each time
 * authentication succeeds it sends a RetrieveAlerts request, and the matching response frame
 * queues every alert it carries. Update shows the head of the queue only while the army management
 * scene is active and not on its score screen, and only while no alert popup is already showing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TickApi;
using UnityEngine;

public class AlertManager : MonoBehaviour {
    Queue<Alert> _alerts;
    /// <summary>
    /// Static, so the one-popup-at-a-time check is shared by every AlertManager instance; Update
    /// creates a new popup only while this is null.
    /// </summary>
    private static Overlay _showingAlertPopup;

    protected virtual void Awake() {
        _alerts = new Queue<Alert>();
    }

    protected virtual void Start() {
        GameSocket.FrameReceived += HandleFrameReceived;
        AuthenticationManager.AuthenticationChanged += HandleAuthenticationChanged;
    }

    protected virtual void OnDestroy() {
        GameSocket.FrameReceived -= HandleFrameReceived;
        AuthenticationManager.AuthenticationChanged -= HandleAuthenticationChanged;
    }

    protected virtual void Update() {
        if (_alerts.Count == 0) {
            return;
        }

        // Alerts stay queued rather than dropped while the player is elsewhere, and are shown on a
        // later frame once this check passes.
        if (SceneManager.CurrentScene != SceneManager.Scene.ArmyManagement || (ArmyManagement.Instance != null && ArmyManagementPageControl.Instance.CurrentPage == ArmyManagementPageControl.Page.ScoreScreen)) {
            return;
        }

        // Peek rather than Dequeue, so a popup alert leaves the queue only at the moment it can
        // actually be shown.
        Alert alert = _alerts.Peek();
        switch (alert.alert_type) {
            case Alert.AlertType.popup: {
                    if (_showingAlertPopup == null) {

                        _alerts.Dequeue();
                        PopupAlert popup = alert.Popup;
                        Debug.Log("Received alert: ID - " + popup.Id + ", Title - " + popup.Title + ", Text - " + popup.Text);

                        GenericPrompt prompt = GenericPrompt.Create(popup.Title, popup.Text, popup.Action.ToString(),
                                                                    null, string.Empty, null);
                        _showingAlertPopup = OverlayManager.CreateStandalone(BlankOverlay.Create(), prompt);
                    }
                    break;
                }
            default: {
                    Debug.LogError("Unknown alert type: " + alert.alert_type);
                    break;
                }
        }
    }

    private void HandleFrameReceived(ServerOutbound frame) {

        if (frame.ApiModule == ServerOutbound.ApiModuleEnum.MmppUser) {
            if (frame.MmppUser.Response == MmppUserResponse.ResponseEnum.RetrieveAlerts) {
                foreach (Alert alert in frame.MmppUser.RetrieveAlerts.Alerts) {
                    _alerts.Enqueue(alert);
                }
            }
        }

    }

    private void HandleAuthenticationChanged(bool isAuthenticated) {
        if(isAuthenticated) {
            // Alerts are requested again on every login; the reply arrives later as a frame
            // handled by HandleFrameReceived.
            var request = RequestFactory.CreateUserRequest(MmppUser.FunctionEnum.RetrieveAlerts);
            GameSocket.Send(request);
        }
    }

}
