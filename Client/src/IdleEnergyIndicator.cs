using System.Collections;
using Tick.Core;
using UnityEngine;

/// <summary>
/// Represents an idle energy indicator
/// </summary>
public class IdleEnergyIndicator : MonoBehaviour
{
    #region Consts

    private const float idleUnitLocatorFinalScale = 50;
    private const float idleUnitLocatorStartScale = 500.0f;
    /// <summary>
    /// All tweens ignore time scale, so the effect still plays when time scale is zero.
    /// </summary>
    private const float idleUnitLocatorShrinkSeconds = 1f;

    private const float alphaInStart = 0f;
    private const float alphaInLength = 0.3f;

    /// <summary>
    /// The fade-out runs from 0.7s to 1.0s, ending together with the 1s shrink, so the sprite is
    /// fully transparent when the shrink's completion destroys it.
    /// </summary>
    private const float alphaOutStart = 0.7f;
    private const float alphaOutLength = 0.3f;

    #endregion

    #region Vars

    /// the sprite to show
    private UISprite sprite;

    /// the transform the idle energy is following    
    private Transform target;

    /// called on completion of the effect
    private CompleteDelegate completionCallback;

    #endregion

    public delegate void CompleteDelegate(Transform targetTransform);

    /// <summary>
    /// Creates a new idle energy unit indicator
    /// </summary>
    /// <param name="targetTransform">the transform the idle energy is following</param>
    /// <param name="callback">the delegate to call on completion</param>
    /// <returns>The IdleEnergyIndicator</returns>
    public static IdleEnergyIndicator Create(Transform targetTransform, IdleEnergyIndicator.CompleteDelegate callback = null)
    {
        // The prefab must carry both IdleEnergyIndicator and UISprite, or the GetComponent calls
        // return null.
        GameObject idleEnergyUnitIndicatorPrefab = Resources.Load("UIEffects/IdleEnergyIndicator") as GameObject;

        // Awake runs inside AddChild, before the fields below are set; Start runs later, after
        // Create has returned.
        GameObject instance = NGUITools.AddChild(GUIEffectsPanel.Instance.gameObject, idleEnergyUnitIndicatorPrefab);

        IdleEnergyIndicator indicator = instance.GetComponent<IdleEnergyIndicator>();
        indicator.target = targetTransform;
        indicator.completionCallback = callback;

        return indicator;
    }

    #region Unity Methods

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        this.sprite = this.GetComponent<UISprite>();
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        // Starts ten times larger than the final size (500 to 50) so the marker visibly shrinks
        // onto the unit; z stays 1 so the depth is unchanged.
        gameObject.transform.localScale = new Vector3(idleUnitLocatorStartScale, idleUnitLocatorStartScale, 1);

        // Build the hash for the nice easing animation
        Hashtable scaleUp = iTween.Hash("scale", new Vector3(idleUnitLocatorFinalScale, idleUnitLocatorFinalScale, 1),
            "time", idleUnitLocatorShrinkSeconds,
            "easeType", iTween.EaseType.easeOutCubic,
            "oncomplete", "HandleUnitIdleIndicatorComplete",
            "oncompletetarget", gameObject,
            "ignoretimescale", true);

        // Tween it all up
        iTween.ScaleTo(gameObject, scaleUp);

        // Setup the alpha in animation
        Hashtable alphaInHash = iTween.Hash("from", alphaInStart,
            "to", 1f,
            "delay", alphaInStart,
            "time", alphaInLength,
            "easeType", iTween.EaseType.linear,
            "onupdate", "HandleAlphaUpdate",
            "onupdatetarget", gameObject,
            "ignoretimescale", true);

        // Tween it up
        iTween.ValueTo(gameObject, alphaInHash);

        // Setup the alpha out animation
        Hashtable alphaOutHash = iTween.Hash("from", 1f,
            "to", 0f,
            "delay", alphaOutStart,
            "time", alphaOutLength,
            "easeType", iTween.EaseType.linear,
            "onupdate", "HandleAlphaUpdate",
            "onupdatetarget", gameObject,
            "ignoretimescale", true);

        // Value it up
        iTween.ValueTo(gameObject, alphaOutHash);
    }

    /// <summary>
    /// Handles the alpha update.
    /// </summary>
    /// <param name="value">Value.</param>
    private void HandleAlphaUpdate(float value)
    {
        this.sprite.alpha = value;
    }

    /// <summary>
    /// Handles the unit idle indicator complete.
    /// </summary>
    private void HandleUnitIdleIndicatorComplete()
    {
        // Call the delegate on completion
        if (completionCallback != null)
        {
            completionCallback(this.target);
        }

        // Destroyed only after the callback, so the callback still sees a live indicator.
        Destroy(gameObject);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
        // Runs every frame, so the target must be set and must outlive the effect.
        this.transform.position = Coords.WorldToUiWithZ(this.target.position);
    }

    #endregion
}
