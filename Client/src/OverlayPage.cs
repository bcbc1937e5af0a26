/*
 * Base page shown inside an Overlay; it fades in from zero alpha and fades out over 0.25 seconds.
 */
using System.Collections;
using UnityEngine;

public class OverlayPage : MonoBehaviour
{
	public const float kFadeDuration = 0.25f;

	[HideInInspector]
	public Overlay ParentOverlay;

	public string Title;

	[HideInInspector]
	public object[] Values;

	private bool _isActive;

	[HideInInspector]
	public bool IsActive
	{
		get
		{
			// Reading this needs ParentOverlay, which DoPushPage assigns; a page counts as active
			// only while its overlay is active too.
			return _isActive && ParentOverlay.IsActive;
		}
		set
		{
			_isActive = value;
		}
	}

	public virtual bool ShouldShowBackButton()
	{
		return true;
	}

	public virtual void FadeIn()
	{
		UI.SetAlphaRecursively(base.gameObject, 0f);
		Hashtable args = new Hashtable();
		args.Add("alpha", 1f);
		args.Add("time", kFadeDuration);
		iTween.FadeTo(base.gameObject, args);
	}

	public virtual void FadeOut()
	{
		Hashtable args = new Hashtable();
		args.Add("alpha", 0f);
		args.Add("time", kFadeDuration);
		iTween.FadeTo(base.gameObject, args);
	}
}
