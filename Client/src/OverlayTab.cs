/*
 * Abstract content pane inside an OverlayTabPage. It fades in and out over 0.5 seconds and counts
 * as active only while both its own flag and its tab page are active.
 */
using System.Collections;
using UnityEngine;

public abstract class OverlayTab : MonoBehaviour
{
	public delegate void ButtonClickedDelegate();

	public const float kFadeDuration = 0.5f;

	[HideInInspector]
	public OverlayTabPage ParentOverlayTabPage;

	private bool _isActive;

	public bool IsActive
	{
		get
		{
			return _isActive && ParentOverlayTabPage.IsActive;
		}
		set
		{
			_isActive = value;
		}
	}

	public void FadeOut()
	{
		// StartCoroutine fails on inactive objects, so a hidden tab skips the fade; the coroutine
		// is started by name so that FadeIn can stop it.
		if (base.gameObject.activeInHierarchy)
		{
			StartCoroutine("DoFadeOut");
		}
	}

	public void FadeIn()
	{
		// A fade-out still running would hide the tab again once it ends.
		StopCoroutine("DoFadeOut");
		base.gameObject.SetActive(true);
		UI.SetAlphaRecursively(base.gameObject, 0f);
		Hashtable args = new Hashtable();
		args.Add("alpha", 1f);
		args.Add("time", kFadeDuration);
		iTween.FadeTo(base.gameObject, args);
	}

	private IEnumerator DoFadeOut()
	{
		Hashtable fadeHash = new Hashtable();
		fadeHash.Add("alpha", 0f);
		fadeHash.Add("time", kFadeDuration);
		fadeHash.Add("oncompletetarget", base.gameObject);
		fadeHash.Add("oncomplete", "HandleFadedOut");
		iTween.FadeTo(base.gameObject, fadeHash);
		yield return new WaitForSeconds(kFadeDuration);
		base.gameObject.SetActive(false);
	}
}
