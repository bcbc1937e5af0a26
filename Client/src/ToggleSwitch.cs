/*
 * On/off slider made of a knob and an "on" sprite, driven by a value from 0 to 1. Setting
 * SwitchEnabled jumps without animation. Releasing a press snaps to the nearer end based on where
 * the touch landed. switchEnabled is updated and ValueChanged is raised only when the value lands
 * exactly on 0 or 1. The animated branch tweens through HandleShiftTweenUpdate, which feeds each
 * value back without animation; tweenPrefix makes the tween name unique per switch.
 */
using UnityEngine;
using System.Collections;

public class ToggleSwitch : MonoBehaviour
{
    public delegate void ToggleSwitchDelegate(ToggleSwitch toggleSwitch);
    public event ToggleSwitchDelegate ValueChanged;

    [SerializeField] GameObject sliderKnob;

    [SerializeField] UITiledSprite onSprite;

    [SerializeField] UITiledSprite offSprite;

    [SerializeField] float minKnobPosition;

    [SerializeField] float maxKnobPosition;

    /// <summary>
    /// Shared by all switches so each gets a distinct tween name.
    /// </summary>
    private static int sCount = 0;

    /// <summary>
    /// Full width of the off sprite; it sets the on sprite's width at value 1 and normalises touch
    /// positions.
    /// </summary>
    Vector2 switchSize;

    Transform thisTransform;

    string tweenPrefix;

    bool switchEnabled;

    /// <summary>
    /// Starts outside 0..1 so the first update always applies.
    /// </summary>
    float sliderValue = -1f;

    static string GenerateTweenPrefix()
    {
        sCount++;
        return "ToggleSwitch" + sCount;
    }

    public bool SwitchEnabled
    {
        get
        {
            return switchEnabled;
        }

        // When the value differs, UpdateSliderValue also raises ValueChanged.
        set
        {
            switchEnabled = value;
            UpdateSliderValue(switchEnabled ? 1f : 0f, false);
        }
    }

    void Awake()
    {
        thisTransform = transform;
        switchSize = offSprite.transform.localScale;
        tweenPrefix = GenerateTweenPrefix();
        // Because sliderValue starts at -1, this always sets the visuals and raises ValueChanged
        // once.
        SwitchEnabled = false;
    }

    void UpdateSliderValue(float value, bool animate)
    {
        // Out-of-range inputs such as touches past either end land on 0 or 1.
        value = Mathf.Clamp(value, 0, 1);

        // An unchanged value does nothing, so setting the same state again raises no event.
        if (sliderValue != value)
        {
            if (animate)
            {
                string tweenName = tweenPrefix + "Shift";
                // The per-instance name stops only this switch's shift tween.
                iTween.StopByName(tweenName);

                Hashtable args = new Hashtable();
                args.Add("name", tweenName);
                args.Add("from", sliderValue);
                args.Add("to", value);
                args.Add("time", 0.2f);
                args.Add("easetype", iTween.EaseType.easeInOutCubic);
                args.Add("onupdate", "HandleShiftTweenUpdate");
                args.Add("ignoretimescale", true);
                iTween.ValueTo(gameObject, args);
            }
            else
            {
                sliderValue = value;
                
                Vector3 onSpriteScale = onSprite.transform.localScale;
                // For example, value 0.5 with a width of 100 makes the on sprite 50 wide and puts
                // the knob midway between its limits.
                onSpriteScale.x = Mathf.Lerp(0, switchSize.x , sliderValue);
                onSprite.transform.localScale = onSpriteScale;

                Vector3 sliderKnobLocal = sliderKnob.transform.localPosition;
                Vector3 knobPosition = sliderKnobLocal;
                knobPosition.x = Mathf.Lerp(minKnobPosition, maxKnobPosition, sliderValue);
                sliderKnob.transform.localPosition = knobPosition;

                // Intermediate tween values only move visuals; the state and event change only at
                // the ends.
                if (sliderValue == 0f || sliderValue == 1f)
                {
                    switchEnabled = sliderValue == 1f;

                    if (ValueChanged != null)
                    {
                        ValueChanged(this);
                    }
                }
            }
        }
    }

    void HandleShiftTweenUpdate(float value)
    {
        UpdateSliderValue(value,false);
    }

    private void OnDrag(Vector2 delta)
    {

    }

    void OnPress(bool isDown)
    {
        if(!isDown) {
            // Rounds the release point: a touch at 0.7 snaps to 1 and turns the switch on.
            UpdateSliderValue(Mathf.Round(lastTouchSliderValue), false);
        }
    }

    float lastTouchSliderValue
    {
        get
        {
            Vector3 point = UICamera.lastHit.point;
            // Local x of the last UI raycast hit divided by the width: 30 units on a width of 100
            // gives 0.3.
            return thisTransform.InverseTransformPoint(point).x / switchSize.x;
        }
    }
}
