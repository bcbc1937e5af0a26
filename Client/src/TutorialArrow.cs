/*
 * Keeps at most one tutorial arrow, an outlined arrow effect paired with a glow effect, in two
 * static fields. Both show methods dismiss the current pair and create a new one, unless the pair
 * already sits on the same parent or position. Initialize then applies the same rotation, offset
 * and bounce to both effects.
 */
using UnityEngine;

public class TutorialArrow
{
    public static void ShowOnGameObject(GameObject parent, float angle)
    {
        if (_arrow != null)
        {
            // Same parent: the existing arrow is kept so it does not fade out and back in.
            if (_arrow.Parent == parent)
            {
                return;
            }
            _arrow.Dismiss();
            _glow.Dismiss();
        }
        _arrow = UIEffect.Create("arrow_outlined_right", parent, kFadeDuration);
        _glow = UIEffect.Create("arrow_glow", parent, kFadeDuration);
        Initialize(angle);
    }

    public static void ShowAt2dPosition(Vector3 position, float angle, bool noFade = false)
    {
        if (_arrow != null)
        {
            // With noFade the existing pair is only moved, and the angle argument is ignored.
            if (noFade)
            {
                _arrow.Position = position;
                _glow.Position = position;
                return;
            }
            if (_arrow.Position == position && _arrow.Parent == null)
            {
                return;
            }
            _arrow.Dismiss();
            _glow.Dismiss();
        }
        _arrow = UIEffect.Create("arrow_outlined_right", position, UIEffect.PositionType.Ui, kFadeDuration);
        _glow = UIEffect.Create("arrow_glow", position, UIEffect.PositionType.Ui, kFadeDuration);
        Initialize(angle);
    }

    public static void Disable()
    {
        if (_arrow != null)
        {
            _arrow.Dismiss();
            _glow.Dismiss();
            // Clearing the fields makes the next show call create a fresh pair.
            _arrow = null;
            _glow = null;
        }
    }

    private static void Initialize(float angle)
    {
        Quaternion rotation = Quaternion.Euler(0, 0, angle);
        // Offsets turn with the arrow; at 90 degrees the (-65, 0) pixel offset becomes (0, -65).
        _arrow.PixelOffset = _glow.PixelOffset = rotation * _pixelOffset;
        _arrow.BounceOffset = _glow.BounceOffset = rotation * kBounceOffset;
        _arrow.BounceDuration = _glow.BounceDuration = kBounceDuration;
        _arrow.transform.Rotate(0, 0, angle);
        // Only the glow gets an alpha range, from 0 to 1, with a duration of 1.
        _glow.AlphaRange = FloatRange.FromStartEnd(0, 1);
        _glow.AlphaDuration = 1f;
    }

    const float kFadeDuration = 0.25f;
    const float kBounceDuration = 1f;

    static readonly Vector3 kBounceOffset = new Vector3(20, 0, 0);
    /// <summary>
    /// This is a property, so the depth is recomputed through Coords on each access.
    /// </summary>
    static Vector3 _pixelOffset { get { return new Vector3(-65, 0, Coords.AnchorDepthOffsetToLocalUi(-4.3f)); } }
    static UIEffect _arrow;
    static UIEffect _glow;
}
