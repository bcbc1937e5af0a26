/*
 * Purpose: Provide the client for the victory overlay play after the tutorial level
 */

using System.Collections;

using UnityEngine;

/// <summary>
/// A victory screen built from a prefab by Show. Its static events let callers react to the two
/// buttons without holding a reference to the instance.
/// </summary>
public class TutorialVictoryOverlay : MonoBehaviour
{
    [SerializeField]
    private GameObject _continueButton;
    [SerializeField]
    private GameObject _rematchButton;
    [SerializeField]
    private UISprite[] _starSprites;
    [SerializeField]
    private UISprite _glowSprite;
    [SerializeField]
    private UILabel _rewardLabel;

    /// <summary>
    /// The music fades over 2 seconds before the overlay appears. The overlay then fades in for 1
    /// second before the first star shows.
    /// </summary>
    private const float kShowDelay = 2;
    private const float kFadeDuration = 1;
    private const float kStarScaleDuration = 0.25f;
    /// <summary>
    /// Stars start 0.5 seconds apart, so three stars begin at 0, 0.5 and 1 second, and each scales
    /// up over 0.25 seconds.
    /// </summary>
    private const float kStarInterval = 0.5f;
    private const float kGlowDuration = 1;

    private const string kPrefabPath = "UI/Tutorial/TutorialVictoryOverlay";

    /// <summary>
    /// Set true only by DoShow, and cleared on the first handled click, so each overlay raises at
    /// most one button event.
    /// </summary>
    private bool _clickable;

    public delegate void ButtonClickedDelegate();
    /// <summary>
    /// Subscribers are held by static events, so they stay attached after the overlay is destroyed.
    /// </summary>
    public static event ButtonClickedDelegate ContinueButtonClicked;
    public static event ButtonClickedDelegate RematchButtonClicked;
    
    public static void Show(int stars)
    {
        // The coroutine runs on GameModel because the overlay object does not exist until after
        // the delay.
        GameModel.Instance.StartCoroutine(DoShow(stars));
    }
    
    private static IEnumerator DoShow(int stars)
    {
        // Fade the music
        AudioManager.FadeMusic(kShowDelay, null);
        yield return new WaitForSeconds(kShowDelay);

        // Change music
        AudioManager.PlayMusic("Audio/Music/Stingers/stg_game_win", false);

        // Create the overlay gameobject
        var prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
        // AddChild parents the prefab under the UI camera, and the prefab is expected to carry
        // this component.
        var result = NGUITools.AddChild(UI.UICamera.gameObject, prefab).GetComponent<TutorialVictoryOverlay>();
        result._clickable = true;

        // Fade the overlay in
        result.FadeIn();

        // Show the stars
        result.StartCoroutine(result.ShowStars(stars));
    }

    protected virtual void Start()
    {
        _rewardLabel.SetFormat("score_page_reward_bp", "[ep_icon]", 200);

        var listenerRematch = UIEventListener.Get(_rematchButton);
        // Both buttons share one handler, which tells them apart by the clicked object.
        listenerRematch.onClick += HandleOnClick;
        var listenerContinue = UIEventListener.Get(_continueButton);
        listenerContinue.onClick += HandleOnClick;
    }

    protected virtual void Update()
    {
        UpdateGlow();
    }

    protected virtual void OnDestroy()
    {
        // Removes the handlers added in Start.
        var listenerRematch = UIEventListener.Get(_rematchButton);
        listenerRematch.onClick -= HandleOnClick;
        var listenerContinue = UIEventListener.Get(_continueButton);
        listenerContinue.onClick -= HandleOnClick;
    }

    private void UpdateGlow()
    {
        // The sine is mapped from the range -1 to 1 onto 0 to 1, giving one full pulse per
        // kGlowDuration. For example, at t = 0.25 the alpha is 1, and at t = 0.75 it is 0.
        var time = (Mathf.Sin((Time.time * Mathf.PI * 2f / kGlowDuration)) / 2f) + 0.5f;
        _glowSprite.alpha = time;
    }

    private void HandleOnClick(GameObject clickedObject)
    {
        if (!_clickable)
        {
            return;
        }
        // The flag is cleared before the event is invoked, so a repeated click cannot fire a
        // second event.
        _clickable = false;

        if (clickedObject == _rematchButton)
        {
            if (RematchButtonClicked != null)
            {
                RematchButtonClicked.Invoke();
            }
        } else if (clickedObject == _continueButton)
        {
            if (ContinueButtonClicked != null)
            {
                ContinueButtonClicked.Invoke();
            }
        }
    }

    private void FadeIn()
    {
        var fadeHash = new Hashtable();
        fadeHash.Add("alpha", 0f);
        fadeHash.Add("time", kFadeDuration);
        fadeHash.Add("onupdate", "HandleFadeUpdate");

        // FadeFrom starts the overlay at alpha 0 and animates it back to its current alpha over
        // kFadeDuration.
        iTween.FadeFrom(gameObject, fadeHash);
    }

    private IEnumerator ShowStars(int number)
    {
        // Hide stars
        for (var i = 0; i < _starSprites.Length; i++)
        {
            // The stars are hidden at once so they do not show while the overlay fades in.
            _starSprites[i].enabled = false;
        }
        
        // Wait for screen to fade in
        yield return new WaitForSeconds(kFadeDuration);
        
        // Min keeps the loop within the sprite array, so a count above the array length shows
        // every star, and zero or a negative count shows none.
        for (var i = 0; i < Mathf.Min(_starSprites.Length, number); i++)
        {
            ShowStar(i);
            yield return new WaitForSeconds(kStarInterval);
        }
    }

    private void ShowStar(int index)
    {
        if (index >= _starSprites.Length)
        {
            Debug.LogError("Tried to show too many stars (index " + index + " of " + _starSprites.Length + ")");
            return;
        }
        // The prefab's own scale is saved as the target, then the star is collapsed to zero and
        // tweened back up to it.
        var targetScale = _starSprites[index].transform.localScale;
        _starSprites[index].transform.localScale = Vector3.zero;
        _starSprites[index].enabled = true;

        // Scale the star to its full size
        var iTweenArgs = new Hashtable();
        iTweenArgs.Add("scale", targetScale);
        iTweenArgs.Add("time", kStarScaleDuration);
        // The scale tween ignores Time.timeScale, so it keeps running while time is scaled.
        iTweenArgs.Add("ignoretimescale", true);
        iTween.ScaleTo(_starSprites[index].gameObject, iTweenArgs);

        AudioManager.PlaySound("Audio/UI/sfx_ui_select", null, false, false);
    }
}
