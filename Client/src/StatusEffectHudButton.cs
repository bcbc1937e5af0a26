using System;
using System.Collections;

using UnityEngine;

/// <summary>
/// HUD icon for a status effect that fades in and out with iTween. Create picks a prefab or
/// subclass factory by effect type, then sets the icon and a buff or debuff frame. The button
/// starts invisible from Start and needs Show to appear. Hide fades it out and then destroys the
/// object.
/// </summary>
public class StatusEffectHudButton : MonoBehaviour
{
    private const float kFadeDuration = 0.3f;

    protected float _targetAlpha;
    private LogicEffect _effect;
    private bool _hiding;

    public static StatusEffectHudButton Create(LogicEffect effect, GameObject parent)
    {
        // Effects without an icon get no button, so callers must handle null.
        if (string.IsNullOrEmpty(effect.ClientStats.IconName))
        {
            return null;
        }

        StatusEffectHudButton button = null;

        switch(effect.Type)
        {
            case LogicEffect.EffectType.Normal:
            {
                var buttonResource = Resources.Load("UI/StatusEffect/NormalStatusEffectButton") as GameObject;
                var buttonObject = NGUITools.AddChild(parent, buttonResource);

                button = buttonObject.GetComponent<StatusEffectHudButton>();
                break;
            }
            case LogicEffect.EffectType.Duration:
            {
                button = DurationStatusEffectButton.CreateDuration(effect, parent);
                break;
            }
            case LogicEffect.EffectType.Charge:
            {
                button = ChargeStatusEffectButton.CreateCharge(effect, parent);
                break;
            }
            case LogicEffect.EffectType.Decharge:
            {
                button = DechargeStatusEffectButton.CreateDecharge(effect, parent);
                break;
            }
            default:
            {
                // An effect type outside the four handled cases throws instead of returning a
                // button.
                throw new ArgumentOutOfRangeException();
            }
        }

        if (button != null)
        {
            button._effect = effect;

            button._abilitySprite.spriteName = effect.ClientStats.IconName;
            
            // A positive bias shows the buff frame and a negative one the debuff frame. A zero
            // bias hides the frame.
            bool isBuffed = effect.ClientStats.EffectBias != 0;
            button._buttonFrame.gameObject.SetActive(isBuffed);
            if (isBuffed)
            {
                button._buttonFrame.spriteName = effect.ClientStats.EffectBias > 0 ? "img_buff_frame" : "img_debuff_frame";
            }
        }

        return button;
    }

    public LogicEffect Effect
    {
        get { return _effect; }
    }

    [SerializeField] private UISprite _abilitySprite = null;
    [SerializeField] private UISprite _buttonFrame = null;

    public void Show(bool fade = true)
    {
        if (fade)
        {
            Hashtable tweenHash = new Hashtable();
            tweenHash.Add("name", "HudButtonFade");
            tweenHash.Add("from", _targetAlpha);
            tweenHash.Add("to", 1f);
            tweenHash.Add("time", kFadeDuration);
            tweenHash.Add("easetype", iTween.EaseType.linear);
            tweenHash.Add("onupdate", "UpdateAlpha");
            tweenHash.Add("ignoretimescale", true);

            // Tweens from the current alpha to 1 over 0.3 seconds, ignoring time scale. Without
            // fading, it jumps straight to full alpha.
            iTween.ValueTo(gameObject, tweenHash);
        }
        else
        {
            UpdateAlpha(1f);
        }
    }

    public void Hide(bool fade = true)
    {
        // The flag makes repeated Hide calls do nothing once removal has begun.
        if (!_hiding)
        {
            _hiding = true;
            if (fade)
            {
                // Stops a running fade-in so the two tweens don't fight; the fade-out then calls
                // RemoveButton when it completes.
                iTween.Stop(gameObject, "HudButtonFade");

                Hashtable tweenHash = new Hashtable();
                tweenHash.Add("name", "HudButtonFade");
                tweenHash.Add("from", _targetAlpha);
                tweenHash.Add("to", 0f);
                tweenHash.Add("time", kFadeDuration);
                tweenHash.Add("easetype", iTween.EaseType.linear);
                tweenHash.Add("onupdate", "UpdateAlpha");
                tweenHash.Add("ignoretimescale", true);
                tweenHash.Add("oncomplete", "RemoveButton");

                iTween.ValueTo(gameObject, tweenHash);
            }
            else
            {
                RemoveButton();
            }
        }
    }

    protected virtual void Awake()
    {
        _hiding = false;
    }

    protected virtual void Start()
    {
        UpdateAlpha(0f);
    }

    private void HandleButtonTweenUpdate(Vector3 position)
    {
        transform.localPosition = position;
    }

    private void UpdateAlpha(float alpha)
    {
        _targetAlpha = alpha;
        UI.SetAlphaRecursively(gameObject, _targetAlpha);
    }

    private void RemoveButton()
    {
        UI.SetAlphaRecursively(gameObject, 0f);
        // Stops every tween on the object before destroying it, so no pending callback reaches the
        // destroyed button.
        iTween.Stop(gameObject);
        Destroy(gameObject);
    }

}
