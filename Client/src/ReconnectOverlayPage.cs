/*
 * Reconnect page whose Show methods switch the message between rejoining, waiting for the
 * opponent, and either side having disconnected. The forfeit group, timer and disconnect count are
 * enabled only in the two disconnect states. UpdateTimer only writes the timer text; whether that
 * text is visible depends on the last Show call.
 */
using System;
using UnityEngine;

public class ReconnectOverlayPage : OverlayPage
{
	public delegate void CallbackDelegate();

	private const string kPrefabPath = "UI/Overlays/Reconnect/ReconnectOverlayPage";

	[SerializeField]
	private UILabel _messageLabel;

	[SerializeField]
	private GameObject _forfeitMessageGroup;

	[SerializeField]
	private UILabel _forfeitLabel;

	[SerializeField]
	private UILabel _timerLabel;

	[SerializeField]
	private UILabel _disconnectCountLabel;

	public static ReconnectOverlayPage Create()
	{
		GameObject original = Resources.Load(UI.PathByScreen("UI/Overlays/Reconnect/ReconnectOverlayPage")) as GameObject;
		ReconnectOverlayPage component = (UnityEngine.Object.Instantiate(original) as GameObject).GetComponent<ReconnectOverlayPage>();
		// The count, timer and forfeit group start hidden, matching the rejoining state before any
		// Show call.
		component._disconnectCountLabel.enabled = false;
		component._timerLabel.enabled = false;
		component._forfeitMessageGroup.SetActive(false);
		return component;
	}

	public void ShowRejoining()
	{
		_messageLabel.SetFormat("reconnect_page_rejoining");
		_disconnectCountLabel.enabled = false;
		_timerLabel.enabled = false;
		_forfeitMessageGroup.SetActive(false);
	}

	public void ShowWaitingForOpponentToLoad(string opponentName)
	{
		_messageLabel.SetFormat("reconnect_page_opponent_rejoining", opponentName);
		_timerLabel.enabled = false;
		_disconnectCountLabel.enabled = false;
		_forfeitMessageGroup.SetActive(false);
	}

	public void ShowSelfDisconnect(int disconnectCount, int maxDisconnectCount, string opponentName)
	{
		_forfeitLabel.enabled = true;
		_disconnectCountLabel.enabled = true;
		_timerLabel.enabled = true;
		_messageLabel.SetFormat("reconnect_page_disconnect", opponentName);
		_forfeitLabel.SetFormat("reconnect_page_forfeit");
		// The count label holds two localized lines: the current count out of the maximum, then
		// the maximum alone.
		_disconnectCountLabel.SetFormat("{0}\n{1}", new LanguageFormat("reconnect_page_disconnect_count", disconnectCount, maxDisconnectCount), new LanguageFormat("reconnect_page_max_disconnect_count", maxDisconnectCount));
		_forfeitMessageGroup.SetActive(true);
	}

	public void ShowOpponentDisconnect(int disconnectCount, int maxDisconnectCount, string opponentName)
	{
		_forfeitLabel.enabled = true;
		_disconnectCountLabel.enabled = true;
		_timerLabel.enabled = true;
		_messageLabel.SetFormat("reconnect_page_opponent_disconnect", opponentName);
		_forfeitLabel.SetFormat("reconnect_page_opponent_forfeit");
		_disconnectCountLabel.SetFormat("{0}\n{1}", new LanguageFormat("reconnect_page_opponent_disconnect_count", disconnectCount, maxDisconnectCount), new LanguageFormat("reconnect_page_max_disconnect_count", maxDisconnectCount));
		_forfeitMessageGroup.SetActive(true);
	}

	public void UpdateTimer(float secondsRemaining)
	{
		// Rounds up to whole seconds, so 61.2 becomes 62, which TimeSpan splits into 1 minute and
		// 2 seconds and prints as 01:02.
		TimeSpan timeSpan = new TimeSpan(0, 0, Mathf.CeilToInt(secondsRemaining));
		_timerLabel.SetFormat("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
	}
}
