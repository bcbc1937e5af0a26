/*
 * Shows a unit's tier icon as a clickable sprite. Awake hides it and adds a box collider,
 * ChangeToUnit picks the icon and sizes the collider, clicks open the tier description, and
 * presses play button sounds.
 */
using UnityEngine;

public class TierSprite : MonoBehaviour {
    public const string kSfxPressed = "Audio/UI/sfx_ui_button_press";
    public const string kSfxReleased = "Audio/UI/sfx_ui_button_rel";
    private const float kPadding = 10.0f;
    private UISprite _sprite;
    private BoxCollider _collider;

    public void ChangeToUnit(TickShared.ClientUnitStats unit) {
        if(null == unit) {
            _sprite.enabled = false;
            _collider.enabled = false;
            return;
        }

        var tier = unit.Tier;
        // Only tiers 1 to 3 have an icon. Any other tier hides the sprite and disables the
        // collider.
        _sprite.enabled = tier > 0 && tier < 4;
        _collider.enabled = _sprite.enabled;
        _sprite.spriteName = "icon_tier_" + tier;
        _sprite.MakePixelPerfect();

        var depth = NGUITools.CalculateNextDepth(gameObject);

        var bounds = NGUIMath.CalculateRelativeWidgetBounds(_sprite.transform);
        _collider.isTrigger = true;

        // Offsets the collider along negative z by a quarter of the widget depth, so depth 8
        // shifts it by 2 units.
        _collider.center = bounds.center + Vector3.back * (depth * 0.25f);
        if(_sprite.enabled) {
            // Widens the collider in inverse proportion to tier: tier 1 triples the width, and
            // tier 3 keeps it.
            var scale = 3.0f / tier;
            _collider.size = new Vector3(scale * bounds.size.x, bounds.size.y, 0);
        }
    }

    protected virtual void Awake() {
        _sprite = GetComponent<UISprite>();
        _sprite.enabled = false;

        _collider = gameObject.AddComponent<BoxCollider>();

        gameObject.SetActive(false);
    }

    private void OnClick(){
        ImagePrompt.ShowTierDescription();
    }

    private void OnPress(bool pressed){
        AudioManager.PlaySound(pressed ? kSfxPressed : kSfxReleased);
    }
}
