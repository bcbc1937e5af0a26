using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TickShared;

/// <summary>
/// Base class for one tab's widgets; it fades the whole widget tree in and out and tracks whether
/// the tab takes input.
/// </summary>
public abstract class UnitOverviewPageTabWidgets : MonoBehaviour
{
    public const float kFadeDuration = 0.25f;
    public bool IsActive;

    public abstract void InitializeForUnit(ClientUnitStats unitStats);

    /// <summary>
    /// The object is activated after the fade starts; IsActive turns true at once, even before the
    /// fade ends.
    /// </summary>
    public void Show(bool instant)
    {
        StopCoroutine("DoHide");
        if (instant)
        {
            UI.SetAlphaRecursively(gameObject, 1f);
        }
        else
        {
            Hashtable args = new Hashtable();
            args.Add("alpha", 1f);
            args.Add("time", kFadeDuration);
            iTween.FadeTo(gameObject, args);
        }
        gameObject.SetActive(true);
        IsActive = true;
    }

    public void Hide(bool instant)
    {
        // Input is turned off right away, while the object stays active until the fade has
        // finished.
        IsActive = false;
        StartCoroutine("DoHide", instant);
    }

    private IEnumerator DoHide(bool instant)
    {
        if (instant)
        {
            UI.SetAlphaRecursively(gameObject, 0f);
        }
        else
        {
            Hashtable fadeHash = new Hashtable();
            fadeHash.Add("alpha", 0f);
            fadeHash.Add("time", kFadeDuration);
            iTween.FadeTo(gameObject, fadeHash);
            yield return new WaitForSeconds(kFadeDuration);
        }
        // Deactivating at the end of the fade keeps a hidden tab from drawing or taking clicks.
        // Show stops this coroutine if it runs during the fade, so a shown tab stays active.
        gameObject.SetActive(false);
    }
}
