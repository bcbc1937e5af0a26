/*
 * Shows experience as a label and a bar whose width is the fraction of the current level band
 * within the tier's xp list. UpdateXp either jumps straight to a value or stores a target that
 * Update animates toward over frames. CalculateWidth finds the band containing the xp, caches its
 * bounds in _minXp and _maxXp, and raises LevelChanged when it moves to a new band. Setting Tier
 * clears the cached bounds, so the next width call searches again.
 */
using System.Collections.Generic;

using UnityEngine;

public class XpBar : MonoBehaviour {
    [SerializeField] private UILabel _xpLabel;
    [SerializeField] private UISprite _previousBar;
    [SerializeField] private UISprite _currentBar;

    public delegate void LevelDelegate(int level);
    public event LevelDelegate LevelChanged;

    public void UpdateXp(int xp, bool animating) {
        _xp = xp;

        // Without animation, or for zero xp, the bar, the previous bar and the label jump at once.
        // Otherwise only _xp changes and Update counts up from the displayed value.
        if (!animating || xp == 0) {
            float width = CalculateWidth(_xp);
            _currentBar.transform.localScale = _currentBar.transform.localScale.ModifyX(width);
            if (_previousBar != null) {
                _previousBar.transform.localScale = _previousBar.transform.localScale.ModifyX(width);
            }
            _xpLabel.SetValue(_xp);

            _animatingXp = _xp;
        }
    }

    protected virtual void Awake() {
        Tier = 1;
        _width = _currentBar.transform.localScale.x;
    }

    protected virtual void Update() {
        // Counts up at one full band per 3 seconds. Example: a band from 100 to 250 advances about
        // 50 xp per second, clamped so it never passes _xp.
        if (_animatingXp < _xp) {
            _animatingXp = Mathf.Clamp(_animatingXp + (_maxXp - _minXp) *
                    Time.deltaTime / kAnimationDuration, 0, _xp);

            int animatingXp = Mathf.RoundToInt(_animatingXp);
            _xpLabel.SetValue(animatingXp);

            _currentBar.transform.localScale = _currentBar.transform.localScale.ModifyX(
                    CalculateWidth(animatingXp));

            // Hitting the tier maximum reports the last level index of the tier's xp list.
            if (animatingXp == _maxTierXp && LevelChanged != null) {
                LevelChanged(UnitLevelData.XpListForTier(Tier).Length - 1);
            }
        }

        // hide the xp bars if they would be empty
        _currentBar.enabled = (_currentBar.transform.localScale.x > 0);
        if (_previousBar != null) {
            _previousBar.enabled = (_currentBar.transform.localScale.x > 0);
        }
    }

    private float CalculateWidth(int xp) {
        // && binds tighter than ||. The band is searched again when xp falls below the band, or
        // reaches its top while still under the tier maximum, so xp at or above the tier maximum
        // keeps the last band. Example: with an xp list of 0, 100 and 250, xp 150 ends at i = 2
        // with a band of 100–250 and reports level 1.
        if ((xp < _minXp) || (xp >= _maxXp) && (xp < _maxTierXp)) {
            _minXp = 0;
            _maxXp = 0;
            var tierXpList = UnitLevelData.XpListForTier(Tier);
            for (int i = 0; i < tierXpList.Length; i++) {
                Dictionary<string, object> entry = tierXpList[i];

                _minXp = _maxXp;
                _maxXp = (int)entry["xp"];
                if (xp < _maxXp) {
                    if (_previousBar != null) {
                        _previousBar.transform.localScale = _previousBar.transform.localScale.ModifyX(0);
                    }
                    if (LevelChanged != null) {
                        LevelChanged(i - 1);
                    }
                    break;
                }
            }
        }
        // A band of zero width counts as full only at the tier maximum. Otherwise the fraction
        // inside the band is used, so 175 in 100–250 gives half of the full width.
        float percent = (xp == _maxTierXp) ? 1 : 0;
        if (_maxXp > _minXp) {
            percent = Mathf.Clamp01((float)(xp - _minXp) / (_maxXp - _minXp));
        }
        return _width * percent;
    }

    public const float kAnimationDuration = 3f;

    private int _tier;
    public int Tier {
        get {
            return _tier;
        }

        set {
            _tier = value;
            // Caches the tier maximum and zeroes the band, so the next CalculateWidth always
            // searches the list again.
            _maxTierXp = UnitLevelData.MaxXpForTier(_tier);

            _minXp = 0;
            _maxXp = 0;
        }
    }

    public float DisplayedXp {
        get {
            return _animatingXp;
        }
    }

    private int _xp;
    private float _animatingXp;
    private float _width;

    private int _minXp;
    private int _maxXp;
    private int _maxTierXp;
}
