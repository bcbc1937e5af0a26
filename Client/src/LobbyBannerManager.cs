/*
 * Runs the lobby's horizontal banner carousel. It decodes the BannerNotices config JSON into
 * LobbyBannerItem pages placed one banner width apart inside a clipped, draggable panel, and
 * springs the panel so that page N sits at x = -N * width. Arrow clicks, drag release and a timer
 * all change pages through ScrollToPage, which resets the auto-scroll timer and cross-fades the
 * shared header, body and button labels. The action button runs the current banner's LobbyAction.
 * Every config change rebuilds all pages.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using UnityEngine;

public class LobbyBannerManager : MonoBehaviour
{
	private const float kSpringStrength = 5f;
	/// <summary>
	/// Per-event drag delta, in UI units, beyond which releasing the drag moves a page in the swipe
	/// direction instead of to the nearest page.
	/// </summary>
	private const float kSwipeThreshold = 50f;
	private const float kTextFadeDuration = .25f;
	/// <summary>
	/// Distance from a page's resting position, in UI units, past which dragging fades the text
	/// out.
	/// </summary>
	private const float kTextFadeThreshold = 50f;
	/// <summary>
	/// Subtracted from the UI width to get the label wrap width. Mobile uses the larger value and
	/// also wraps the header.
	/// </summary>
	private const int kTextPadding = 100;
	private const int kTextPaddingMobile = 340;

	private List<LobbyBannerItem> _bannerItems;

	[SerializeField]
	private UIDraggablePanel _bannerPanel;
	[SerializeField]
	private UILabel _bodyLabel;
	[SerializeField]
	private GameObject _button;
	[SerializeField]
	private UIDragPanelContents _dragBounds;
	[SerializeField]
	private UILabel _headerLabel;
	[SerializeField]
	private GameObject _leftScrollButton;
	[SerializeField]
	private PageControl _pageControl;
	[SerializeField]
	private ProgressSpinner _progressSpinner;
	[SerializeField]
	private GameObject _rightScrollButton;
	[SerializeField]
	private UIWidget _widgetContainer;

	/// <summary>
	/// Measured in Time.time seconds; Update scrolls right once this time is reached.
	/// </summary>
	private float _nextAutoScrollTime;
	/// <summary>
	/// Seconds between automatic scrolls, derived from the config's millisecond interval.
	/// </summary>
	private float _autoScrollInterval;
	private int _currentPage;
	private Vector3 _dragMomentum;
	/// <summary>
	/// The touch that began the current press on the drag area; while it is set, auto-scroll is
	/// held off.
	/// </summary>
	private UICamera.MouseOrTouch _draggingTouch;

	private UILabel _buttonLabel
	{
		get { return _button.GetComponentInChildren<UILabel>(); }
	}

	private float _bannerWidth
	{
		get { return _widgetContainer.transform.localScale.x; }
	}

	private float _bannerHeight
	{
		get { return _widgetContainer.transform.localScale.y; }
	}

	protected virtual void Awake()
	{
		_bannerItems = new List<LobbyBannerItem>();
		_draggingTouch = null;
	}

	protected virtual void Start()
	{
		_headerLabel.SetValue(string.Empty);
		_bodyLabel.SetValue(string.Empty);
		_buttonLabel.SetValue(string.Empty);

		// Stretches are applied now so that the container's scale is current before the clip and
		// collider sizes are read from it below.
		UIStretch[] stretches = GetComponentsInChildren<UIStretch>();
		foreach (UIStretch stretch in stretches)
		{
			stretch.Update();
		}

		// The clip region and the drag collider each cover one banner, centred half a height up,
		// so only the current page is visible and draggable.
		_bannerPanel.GetComponent<UIPanel>().clipRange = new Vector4(0f, _bannerHeight / 2f, _bannerWidth, _bannerHeight);
		_dragBounds.GetComponent<BoxCollider>().center = new Vector2(0f, _bannerHeight / 2f);
		_dragBounds.GetComponent<BoxCollider>().size = new Vector2(_bannerWidth, _bannerHeight);

		_bannerPanel.onDragFinished += HandleOnDragFinished;
		UIEventListener.Get(_dragBounds.gameObject).onDrag += HandleOnDrag;
		UIEventListener.Get(_dragBounds.gameObject).onPress += HandleOnPress;

		UIEventListener.Get(_leftScrollButton).onClick += HandleOnClick;
		UIEventListener.Get(_rightScrollButton).onClick += HandleOnClick;

		_progressSpinner.Show();

		UIEventListener.Get(_button).onClick += HandleOnClick;

		if (UI.IsForMobile)
		{
			_headerLabel.lineWidth = Mathf.CeilToInt(Coords.LocalUiWidth - kTextPaddingMobile);
			_bodyLabel.lineWidth = Mathf.CeilToInt(Coords.LocalUiWidth - kTextPaddingMobile);
		}
		else
		{
			_bodyLabel.lineWidth = Mathf.CeilToInt(Coords.LocalUiWidth - kTextPadding);
		}

		// Handles the current config value once before subscribing to later changes.
		var configsList = new List<ConfigKey>() { ConfigKey.BannerNotices };
		HandleConfigChanged(configsList);

		ConfigManager.ConfigChanged += HandleConfigChanged;
	}

	protected virtual void OnDestroy()
	{
		_bannerPanel.onDragFinished -= HandleOnDragFinished;
		UIEventListener.Get(_dragBounds.gameObject).onDrag -= HandleOnDrag;
		UIEventListener.Get(_dragBounds.gameObject).onPress -= HandleOnPress;

		UIEventListener.Get(_leftScrollButton).onClick -= HandleOnClick;
		UIEventListener.Get(_rightScrollButton).onClick -= HandleOnClick;

		UIEventListener.Get(_button).onClick -= HandleOnClick;

		ConfigManager.ConfigChanged -= HandleConfigChanged;
	}

	protected virtual void Update()
	{
		// While a touch is held, the next auto-scroll keeps moving forward, so the carousel never
		// advances under the user's finger.
		if (_draggingTouch != null)
		{
			UpdateNextAutoScrollTime();
		}

		if (Time.time >= _nextAutoScrollTime)
		{
			ScrollRight();
		}

		// The page dots follow the page nearest the panel's live position, not _currentPage, so
		// they update during a drag.
		_pageControl.UpdatePageControl(_bannerItems.Count, ClosestPage());
	}

	private void FadeOutText()
	{
		// Stopping coroutines cancels any pending FadeInText, so it cannot bring text back during
		// this fade-out.
		StopAllCoroutines();

		Hashtable fadeHash = new Hashtable();
		fadeHash.Add("alpha", 0f);
		fadeHash.Add("time", kTextFadeDuration);
		iTween.FadeTo(_headerLabel.gameObject, fadeHash);
		iTween.FadeTo(_bodyLabel.gameObject, fadeHash);
		if (_buttonLabel != null)
		{
			iTween.FadeTo(_buttonLabel.gameObject, fadeHash);
		}
	}

	private IEnumerator FadeInText()
	{
		// Waits until the header has fully faded out, so the new text is set while invisible. The
		// header's alpha stands in for all three labels.
		while (_headerLabel.alpha > 0f)
		{
			yield return null;
		}

		LobbyBannerData bannerData = _bannerItems[_currentPage].BannerData;
		_headerLabel.SetValue(bannerData.Title);
		_bodyLabel.SetValue(bannerData.Subtitle);
		_buttonLabel.SetValue(bannerData.ButtonText);

		Hashtable fadeHash = new Hashtable();
		fadeHash.Add("alpha", 1f);
		fadeHash.Add("time", kTextFadeDuration);
		iTween.FadeTo(_headerLabel.gameObject, fadeHash);
		iTween.FadeTo(_bodyLabel.gameObject, fadeHash);
		iTween.FadeTo(_buttonLabel.gameObject, fadeHash);
	}

	/// <summary>
	/// Only the release of the touch that started the press clears the tracking, so lifting a
	/// different finger does not resume auto-scroll.
	/// </summary>
	private void HandleOnPress(GameObject pressedObject, bool pressed)
	{
		if (pressed)
		{
			_draggingTouch = UICamera.currentTouch;
		}
		else if (UICamera.currentTouch == _draggingTouch)
		{
			_draggingTouch = null;
		}
	}

	private void HandleOnDrag(GameObject draggedObject, Vector2 delta)
	{
		_dragMomentum = delta;

		// See if we're dragging away from the panel's default state.
		float delta_x = -_bannerPanel.transform.localPosition.x;
		// The offset from the nearest page is wrapped into [-width/2, width/2]. With width 800 and
		// panel x of -1700, 1700 repeats to 100, which is past the 50 threshold, so the text
		// fades.
		delta_x = Mathf.Repeat(delta_x, _bannerWidth);
		if (delta_x > (_bannerWidth / 2))
		{
			delta_x -= _bannerWidth;
		}

		if (Mathf.Abs(delta_x) > kTextFadeThreshold)
		{
			FadeOutText();
		}
	}

	private void HandleConfigChanged(List<ConfigKey> changedConfigs)
	{
		if (changedConfigs.Contains(ConfigKey.BannerNotices))
		{
			string configJson;
			ConfigValue config = ConfigManager.GetConfig(ConfigKey.BannerNotices);
			// A missing config or value leaves the current banners in place and the spinner still
			// showing.
			if (config != null && config.Value != null)
			{
				configJson = config.Value as string;
			}
			else
			{
				return;
			}

			using (TextReader reader = new StringReader(configJson))
			{
				JsonReader jsonReader = new JsonReader(reader);
				// This looks gross because we're using the games existing JSON parsing/deserialization
				LobbyBannerNoticeData banner = new LobbyBannerNoticeData(jsonReader.Deserialize<Dictionary<string, object>>());
				// The config interval is in milliseconds, so 5000 becomes 5 seconds.
				_autoScrollInterval = (float)banner.DisplayInterval / 1000;
		
				UpdateBannerItems(banner);
		
				_progressSpinner.Hide();
			}
		}
	}

	private void HandleOnClick(GameObject clickedObject)
	{
		if (clickedObject == _leftScrollButton)
		{
			ScrollLeft();
		}
		else if (clickedObject == _rightScrollButton)
		{
			ScrollRight();
		}
		else if (clickedObject == _button)
		{
			// The analytics event records the current banner's title and its zero-based position
			// before the action runs.
			Dictionary<string, object> clickProperties = new Dictionary<string, object>();
			clickProperties["title"] = _bannerItems[_currentPage].BannerData.Title;
			clickProperties["position"] = _currentPage;
			Analytics.SendEvent("Lobby: Splash", clickProperties);
			_bannerItems[_currentPage].BannerData.ButtonAction.Execute();
		}
	}

	private void UpdateBannerItems(LobbyBannerNoticeData bannerNoticeData)
	{
		foreach (LobbyBannerItem oldBannerItem in _bannerItems)
		{
			Destroy(oldBannerItem.gameObject);
		}
		_bannerItems.Clear();

		for (int i = 0; i < bannerNoticeData.Banners.Count; i++)
		{
			LobbyBannerData bannerData = bannerNoticeData.Banners[i];
			LobbyBannerItem bannerItem = LobbyBannerItem.Create(bannerData, _bannerPanel.gameObject, _widgetContainer, i);
			// Page i sits at x = i * width; with width 800, the third banner is at 1600.
			bannerItem.transform.localPosition = Vector3Utility.ModifyX(bannerItem.transform.localPosition, _bannerWidth*i);
			_bannerItems.Add(bannerItem);
		}

		// Create the phantom banners that will be pushed around to create the "always
		// something in view" behavior.
		LobbyBannerItem prevBannerItem = LobbyBannerItem.CreateInvisible(_bannerPanel.gameObject, _widgetContainer);
		LobbyBannerItem nextBannerItem = LobbyBannerItem.CreateInvisible(_bannerPanel.gameObject, _widgetContainer);
		prevBannerItem.transform.localPosition = Vector3Utility.ModifyX(prevBannerItem.transform.localPosition, -_bannerWidth);
		nextBannerItem.transform.localPosition = Vector3Utility.ModifyX(nextBannerItem.transform.localPosition, _bannerWidth*bannerNoticeData.Banners.Count);

		ScrollToPage(0);
		// FadeOutText stops the FadeInText that ScrollToPage just started and fades out even
		// though the page index didn't change. The new FadeInText then shows the rebuilt banners'
		// text.
		FadeOutText();
		StartCoroutine(FadeInText());
	}

	private void HandleOnDragFinished()
	{
		// Releasing a drag snaps to the page nearest the panel, biased by the last drag delta when
		// it was a swipe.
		ScrollToPage(ClosestPage(true));
	}

	private void ScrollToPage(int pageIndex)
	{
		if (_currentPage != pageIndex)
		{
			FadeOutText();
		}
		StartCoroutine(FadeInText());

		_currentPage = pageIndex;
		// A panel x of -index * width brings that page under the clip region, and SpringPanel
		// eases the panel there.
		float x = -pageIndex * _bannerWidth;
		Vector3 newPanelPos = Vector3Utility.ModifyX(_bannerPanel.transform.localPosition, x);
		SpringPanel.Begin(_bannerPanel.gameObject, newPanelPos, kSpringStrength);
		// Every page change, whether manual or automatic, restarts the auto-scroll countdown.
		UpdateNextAutoScrollTime();
	}

	private void UpdateNextAutoScrollTime()
	{
		_nextAutoScrollTime = Time.time + _autoScrollInterval;
	}

	private void ScrollLeft()
	{
		if (_currentPage > 0)
		{
			ScrollToPage(_currentPage - 1);
		}
		else if (_currentPage == 0)
		{
			//Wrap to last in Cycle
			ScrollToPage(_bannerItems.Count - 1);
		}
	}

	private void ScrollRight()
	{
		if (_currentPage < (_bannerItems.Count - 1))
		{
			ScrollToPage(_currentPage + 1);
		}
		else if (_currentPage == (_bannerItems.Count - 1))
		{
			//Wrap to first in cycle
			ScrollToPage(0);
		}
	}

	private int ClosestPage(bool momentum = false)
	{
		// This is the fractional page under the panel: x of -1200 with width 800 gives 1.5.
		float closestIndexExactUnbound = -(_bannerPanel.transform.localPosition.x / _bannerWidth);
		if (momentum)
		{
			// A fast swipe shifts the estimate half a page toward the swipe. A leftward delta
			// below -50 adds 0.5, so 1.2 becomes 1.7 and rounds to page 2.
			if (_dragMomentum.x < -kSwipeThreshold)
			{
				closestIndexExactUnbound += 0.5f;
			}
			else if (_dragMomentum.x > kSwipeThreshold)
			{
				closestIndexExactUnbound -= 0.5f;
			}
		}
		int closestIndexUnbound = Mathf.RoundToInt(closestIndexExactUnbound);
		// The result is clamped to valid pages, so dragging past either end snaps back to the
		// first or last page rather than wrapping.
		return Mathf.Clamp(closestIndexUnbound, 0, _bannerItems.Count - 1);
	}
}
