using UnityEngine;

/// <summary>
/// A simple spinner which can show and hide. It supports being hidden and it will first
/// play a fade-out animation.
/// </summary>
public class ProgressSpinner : MonoBehaviour
{
    /// <summary>
    /// One full turn per second, clockwise.
    /// </summary>
    private const float kRotationSpeed = 360f;
    private const float kFadeDuration = 1f;

    [SerializeField] private UIFilledSprite _innerCircle;
    [SerializeField] private UISprite _outerCircle;

    /// <summary>
    /// Sets the progress displayed by this circle. 
    /// </summary>
    /// <param name="progress">A floating point value between 0.0f and 1.0f.</param>
    public void SetProgress(float progress)
    {
        _innerCircle.fillAmount = progress;
    }

    /// <summary>
    /// Show this spinner.
    /// </summary>
    public void Show()
    {
        // Progress starts at zero, and the spinner begins fully transparent so the fade-in always
        // starts from invisible.
        _innerCircle.fillAmount = 0f;
        StopAllCoroutines();
        gameObject.SetActive(true);

        UI.SetAlphaRecursively(gameObject, 0.0f);

        var fadeHash = new System.Collections.Hashtable();
        fadeHash.Add("alpha", 1.0f);
        fadeHash.Add("time", kFadeDuration);

        iTween.FadeTo(gameObject, fadeHash);
    }

    /// <summary>
    /// Hide this spinner.
    /// </summary>
    public void Hide()
    {
        // A coroutine cannot be started on an inactive object, so an inactive spinner is turned
        // off directly without a fade.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(DoHide());
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    protected virtual void Update()
    {
        // Update child rotation.
        _outerCircle.transform.Rotate(0f, 0f, -kRotationSpeed*Time.deltaTime);
    }

    private System.Collections.IEnumerator DoHide()
    {
        var fadeHash = new System.Collections.Hashtable();
        fadeHash.Add("alpha", 0.0f);
        fadeHash.Add("time", kFadeDuration);

        iTween.FadeTo(gameObject, fadeHash);

        // Waits for the whole fade before disabling the object. Otherwise the object would
        // disappear at full alpha.
        yield return new WaitForSeconds(kFadeDuration);

        gameObject.SetActive(false);
    }
}
