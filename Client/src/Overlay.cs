/*
 * Holds a stack of pages in one overlay and cross-fades between them on push and pop. It closes by
 * fading out and destroying itself when standalone, or by asking OverlayManager to pop. Awake must
 * run before PushPage or FadeOut, because both use the stack it creates. Push, pop and close run
 * as coroutines, so their effects land over the next kFadeDuration seconds. Update fades the back
 * and close buttons toward what the ShouldShow methods report.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Overlay : MonoBehaviour
{
	public delegate void OverlayClosedDelegate(Overlay overlay);

	public delegate void PagePushedDelegate(OverlayPage page);

	public const float kFadeDuration = 0.25f;

	private const string kTintPrefabPath = "UI/Overlays/OverlayTintPlane";

	[HideInInspector]
	public bool IsActive;

	[HideInInspector]
	public bool IsStandalone;

	[HideInInspector]
	public float DepthOffset;

	[SerializeField]
	protected GameObject _backButton;

	[SerializeField]
	protected GameObject _closeButton;

	[SerializeField]
	protected UILabel _titleLabel;

	private Stack<OverlayPage> _pageStack;

	private UISprite _backButtonSprite;

	private UISprite _closeButtonSprite;

	public event OverlayClosedDelegate OverlayClosing;

	public event PagePushedDelegate PagePushed;

	public UISprite CloseButtonSprite
	{
		get
		{
			return _closeButtonSprite;
		}
	}

	/// <summary>
	/// Both OverlayManager entry points call this before the first page is pushed; subclasses can
	/// return false from ShouldShowTint to skip the tint plane.
	/// </summary>
	public virtual void Initialize()
	{
		if (ShouldShowTint())
		{
			GameObject original = Resources.Load("UI/Overlays/OverlayTintPlane") as GameObject;
			NGUITools.AddChild(base.gameObject, original);
		}
	}

	public void Close()
	{
		StartCoroutine(DoClose());
	}

	/// <summary>
	/// The page stays hidden here until DoPushPage activates it. With an empty stack, the
	/// coroutine's first step runs within this call, so the page is on the stack on return;
	/// otherwise it is pushed only after the current top has faded out.
	/// </summary>
	public OverlayPage PushPage(OverlayPage page)
	{
		page.transform.parent = base.transform;
		page.transform.localPosition = Vector3.zero;
		page.transform.localRotation = Quaternion.identity;
		page.transform.localScale = Vector3.one;
		page.gameObject.layer = base.gameObject.layer;
		page.gameObject.SetActive(false);
		StartCoroutine(DoPushPage(page));
		return page;
	}

	public void PopPage()
	{
		StartCoroutine(DoPopPage());
	}

	public OverlayPage PeekPage()
	{
		if (_pageStack.Count == 0)
		{
			return null;
		}
		return _pageStack.Peek();
	}

	public int PageCount()
	{
		return _pageStack.Count;
	}

	public virtual void FadeIn(bool fade = true)
	{
		UI.SetAlphaRecursively(base.gameObject, 0f);
		Hashtable args = new Hashtable();
		args.Add("alpha", 1f);
		args.Add("time", fade ? kFadeDuration : 0f);
		iTween.FadeTo(base.gameObject, args);
	}

	/// <summary>
	/// Needs at least one page on the stack, because it fades the top page through Peek.
	/// </summary>
	public virtual void FadeOut()
	{
		_pageStack.Peek().FadeOut();
		Hashtable args = new Hashtable();
		args.Add("alpha", 0f);
		args.Add("time", kFadeDuration);
		iTween.FadeTo(base.gameObject, args);
	}

	public virtual bool ShouldShowBackButton()
	{
		return _pageStack.Count > 1 && IsActive && PeekPage().ShouldShowBackButton();
	}

	public virtual bool ShouldShowCloseButton()
	{
		return IsActive;
	}

	protected virtual void Awake()
	{
		_pageStack = new Stack<OverlayPage>();
		_backButtonSprite = _backButton.GetComponentInChildren<UISprite>();
		_closeButtonSprite = _closeButton.GetComponentInChildren<UISprite>();
	}

	protected virtual void Start()
	{
		UIEventListener.Get(_backButton).onClick += HandleBackButtonOnClick;
		UIEventListener.Get(_closeButton).onClick += HandleCloseButtonOnClick;
	}

	protected virtual void Update()
	{
		// Steps alpha so that a full change from 0 to 1 takes kFadeDuration: at 60 frames per
		// second deltaTime is about 0.0167, which gives a step near 0.067, or about 15 frames.
		float alphaStep = Time.deltaTime / kFadeDuration;
		_backButtonSprite.alpha += ((!ShouldShowBackButton()) ? (0f - alphaStep) : alphaStep);
		_closeButtonSprite.alpha += ((!ShouldShowCloseButton()) ? (0f - alphaStep) : alphaStep);
		_backButtonSprite.alpha = Mathf.Clamp01(_backButtonSprite.alpha);
		_closeButtonSprite.alpha = Mathf.Clamp01(_closeButtonSprite.alpha);
		_backButton.SetActive(_backButtonSprite.alpha > 0f);
		_closeButton.SetActive(_closeButtonSprite.alpha > 0f);
		// PeekPage returns null while the stack is empty, and the stack stays empty until the
		// first DoPushPage runs, so the title is cleared until then.
		OverlayPage overlayPage = PeekPage();
		if (overlayPage != null)
		{
			_titleLabel.SetFormat(overlayPage.Title, overlayPage.Values);
		}
		else
		{
			_titleLabel.SetFormat(string.Empty);
		}
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_backButton).onClick -= HandleBackButtonOnClick;
		UIEventListener.Get(_closeButton).onClick -= HandleCloseButtonOnClick;
		// Waits a frame because Object.Destroy takes effect at the end of the frame, and
		// FindObjectsOfType would still find this overlay before then.
		OverlayManager.UpdateMinZDepth(true);
	}

	protected virtual bool ShouldShowTint()
	{
		return true;
	}

	protected virtual void HandleBackButtonOnClick(GameObject backButton)
	{
		if (IsActive && ShouldShowBackButton())
		{
			PopPage();
		}
	}

	protected virtual void HandleCloseButtonOnClick(GameObject closeButton)
	{
		if (IsActive && ShouldShowCloseButton())
		{
			Close();
		}
	}

	private void SetAnchorDepthOffsets()
	{
		// Passing true includes inactive children, so anchors on hidden pages beneath the top also
		// receive the offset.
		UIAnchor[] componentsInChildren = GetComponentsInChildren<UIAnchor>(true);
		foreach (UIAnchor uIAnchor in componentsInChildren)
		{
			uIAnchor.depthOffset = DepthOffset;
		}
	}

	private IEnumerator DoClose()
	{
		if (this.OverlayClosing != null)
		{
			this.OverlayClosing(this);
		}
		// Standalone overlays are not on OverlayManager's stack, so they fade and destroy
		// themselves; others leave the pop to the manager, which removes whatever overlay is on
		// top of its stack.
		if (IsStandalone)
		{
			IsActive = false;
			FadeOut();
			yield return new WaitForSeconds(kFadeDuration);
			Object.Destroy(base.gameObject);
		}
		else
		{
			OverlayManager.PopOverlay();
		}
	}

	private IEnumerator DoPushPage(OverlayPage page)
	{
		// If there is a current page, it is made inactive and faded out along with the title, then
		// deactivated after kFadeDuration before the new page goes on top.
		if (_pageStack.Count > 0)
		{
			_pageStack.Peek().IsActive = false;
			_pageStack.Peek().FadeOut();
			FadeOutTitle();
			yield return new WaitForSeconds(kFadeDuration);
			_pageStack.Peek().gameObject.SetActive(false);
		}
		_pageStack.Push(page);
		page.ParentOverlay = this;
		page.IsActive = true;
		page.gameObject.SetActive(true);
		// Runs after every push so the new page's anchors pick up the DepthOffset that
		// OverlayManager sets before the first push.
		SetAnchorDepthOffsets();
		page.FadeIn();
		FadeInTitle();
		if (this.PagePushed != null)
		{
			this.PagePushed(page);
		}
	}

	private void FadeInTitle()
	{
		Hashtable args = new Hashtable();
		args.Add("alpha", 1f);
		args.Add("time", kFadeDuration);
		iTween.FadeTo(_titleLabel.gameObject, args);
	}

	private void FadeOutTitle()
	{
		Hashtable args = new Hashtable();
		args.Add("alpha", 0f);
		args.Add("time", kFadeDuration);
		iTween.FadeTo(_titleLabel.gameObject, args);
	}

	private IEnumerator DoPopPage()
	{
		if (_pageStack.Count == 0)
		{
			Debug.LogError("Tried to pop page off of empty Overlay");
			yield break;
		}
		_pageStack.Peek().IsActive = false;
		// A lone page is never popped: the overlay closes instead, and an overlay that is already
		// inactive only logs an error.
		if (_pageStack.Count == 1)
		{
			if (!IsActive)
			{
				Debug.LogError("Tried to pop OverlayPage off of inactive Overlay");
				yield break;
			}
			Close();
			yield break;
		}
		OverlayPage poppedPage = _pageStack.Pop();
		poppedPage.IsActive = false;
		poppedPage.FadeOut();
		FadeOutTitle();
		yield return new WaitForSeconds(kFadeDuration);
		Object.Destroy(poppedPage.gameObject);
		_pageStack.Peek().gameObject.SetActive(true);
		_pageStack.Peek().IsActive = true;
		_pageStack.Peek().FadeIn();
		FadeInTitle();
		_titleLabel.SetFormat(_pageStack.Peek().Title, _pageStack.Peek().Values);
	}
}
