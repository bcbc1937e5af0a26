/*
 * An edge-of-screen arrow for one side. It shows how many units are off-screen on that side,
 * slides along the edge to follow their average position and, when clicked, focuses the camera on
 * a given point. A raise progress from 0 to 1, tweened by iTween and applied in
 * RaiseProgressUpdate, scales the inner offset from zero to its authored position. Show raises the
 * arrow when the count becomes positive and lowers it when the count returns to zero. While raised
 * the glow pulses, and it stays at full alpha while pressed.
 */
using System.Collections;
using UnityEngine;

public class OffscreenLocatorArrow : MonoBehaviour {
    private const float kRaiseDuration = 0.25f;
    private const float kTweenSpeed = 5f;
    private const float kTopBarWidth = 420f;
    private const float kGlowPeriod = 1f;

    /// <summary>
    /// Margin from the screen corners in local UI units; it is larger on mobile.
    /// </summary>
    private static float _padding {
        get {
            return UI.IsForMobile ? 150f : 75f;
        }
    }

    private float _raiseProgress;
    private bool _active;
    private bool _pressed;
    /// <summary>
    /// Authored local position of the inner offset, captured in Awake as the fully raised position.
    /// </summary>
    private Vector3 _showTweenOffset;

    [SerializeField] private GameObject _tweenOffset;
    [SerializeField] private UILabel _label;
    [SerializeField] private UISprite _sprite;
    [SerializeField] private UISprite _glow;
    [SerializeField] private Side _side;

    private Vector3 _focusPosition;
    /// <summary>
    /// Smoothed position. Only its coordinate along this arrow's edge is written to the transform.
    /// </summary>
    private Vector3 _position;

    private enum Side {
        Left,
        Right,
        Bottom,
        Top
    }

    protected virtual void Awake() {
        _showTweenOffset = _tweenOffset.transform.localPosition;

        // Starts at 0, so the arrow stays collapsed until the first raise.
        RaiseProgressUpdate(0f);
        _active = false;

        // Seeds the smoothed position with the current world position, so the first tween starts
        // from where the arrow is.
        _position = transform.position;
    }

    protected virtual void Start() {
        UIEventListener.Get(_sprite.gameObject).onClick += HandleOnClick;
        UIEventListener.Get(_sprite.gameObject).onPress += HandleOnPress;
    }

    protected virtual void OnDestroy() {
        UIEventListener.Get(_sprite.gameObject).onClick -= HandleOnClick;
        UIEventListener.Get(_sprite.gameObject).onPress -= HandleOnPress;
    }

    protected virtual void Update() {
        if (_raiseProgress > 0f) {
            // A sine with a period of kGlowPeriod, mapped to 0–1. With a 1 s period, alpha is 0.5
            // at t = 0, 1 at t = 0.25 and 0 at t = 0.75.
            _glow.alpha = _pressed ? 1f : Mathf.Sin(Time.time * 2f * Mathf.PI / kGlowPeriod) / 2f + 0.5f;
        }
    }

    public void Show(int count, Vector2 uiPosition, Vector3 focusPosition) {
        _label.SetValue(count);

        _focusPosition = focusPosition;

        // Tweens start only when the state changes, so calling Show every frame with the same
        // state does not restart them.
        if (_active && count == 0) {
            Lower();
        }
        else if (!_active && count > 0) {
            Raise();
        }

        // With a count of 0 the position is left as it is, so the arrow lowers where it stands.
        if (count == 0) {
            return;
        }

        switch (_side) {
            case Side.Left:
                Vector3 leftDestination = new Vector3(-Coords.UiWidth / 2f, uiPosition.y, 0f);
                _position = iTween.Vector3Update(_position, leftDestination, kTweenSpeed);

                // Converts the local padding into the units of Coords.UiHeight. For example,
                // padding 75, LocalUiHeight 640 and UiHeight 2 give 0.234, which limits y to
                // ±0.766.
                float leftVerticalPadding = (_padding / Coords.LocalUiHeight) * Coords.UiHeight;
                float leftMaximum = Coords.UiHeight / 2f - leftVerticalPadding;
                float leftMinimum = -leftMaximum;
                // Only y is changed, so the arrow keeps its x on this edge.
                transform.position = Vector3Utility.ModifyY(transform.position, Mathf.Clamp(_position.y, leftMinimum, leftMaximum));
                break;

            case Side.Right:
                Vector3 rightDestination = new Vector3(Coords.UiWidth / 2f, uiPosition.y, 0f);
                _position = iTween.Vector3Update(_position, rightDestination, kTweenSpeed);

                float rightVerticalPadding = (_padding / Coords.LocalUiHeight) * Coords.UiHeight;
                float rightMaximum = Coords.UiHeight / 2f - rightVerticalPadding;
                float rightMinimum = -rightMaximum;
                transform.position = Vector3Utility.ModifyY(transform.position, Mathf.Clamp(_position.y, rightMinimum, rightMaximum));
                break;

            case Side.Bottom:
                Vector3 bottomDestination = new Vector3(uiPosition.x, -Coords.UiHeight / 2f, 0f);
                _position = iTween.Vector3Update(_position, bottomDestination, kTweenSpeed);

                float bottomHorizontalPadding = (_padding / Coords.LocalUiWidth) * Coords.UiWidth;
                float bottomMaximum = Coords.UiWidth / 2f - bottomHorizontalPadding;
                float bottomMinimum = -bottomMaximum;
                transform.position = Vector3Utility.ModifyX(transform.position, Mathf.Clamp(_position.x, bottomMinimum, bottomMaximum));
                break;

            case Side.Top:
                Vector3 topDestination = new Vector3(uiPosition.x, Coords.UiHeight / 2f, 0f);
                _position = iTween.Vector3Update(_position, topDestination, kTweenSpeed);

                float topHorizontalPadding = (_padding / Coords.LocalUiWidth) * Coords.UiWidth;
                float topMaximum = Coords.UiWidth / 2f - topHorizontalPadding;
                float topMinimum = -topMaximum;
                transform.position = Vector3Utility.ModifyX(transform.position, Mathf.Clamp(_position.x, topMinimum, topMaximum));

                // Keeps the top arrow out of a centered band kTopBarWidth (420) wide. A local x of
                // 100 is pushed to 210 and −50 to −210; exactly 0 goes to +210.
                if (transform.localPosition.x >= 0) {
                    if (transform.localPosition.x < kTopBarWidth / 2) {
                        transform.localPosition = Vector3Utility.ModifyX(transform.localPosition, kTopBarWidth / 2);
                    }
                }
                else if (transform.localPosition.x < 0) {
                    if (transform.localPosition.x > -kTopBarWidth / 2) {
                        transform.localPosition = Vector3Utility.ModifyX(transform.localPosition, -kTopBarWidth / 2);
                    }
                }
                break;
        }
    }

    private void HandleOnClick(GameObject clickedObject) {
        if (_active) {
            // Clicks only focus the camera while the arrow is raised.
            Camera.main.GetComponent<CameraController>().FocusOn(_focusPosition, 20f);
        }
    }

    private void HandleOnPress(GameObject pressedObject, bool isDown) {
        _pressed = isDown;
    }

    private void Raise() {
        _active = true;

        Hashtable args = new Hashtable();
        args.Add("from", _raiseProgress);
        args.Add("to", 1f);
        args.Add("time", kRaiseDuration);
        args.Add("onupdate", "RaiseProgressUpdate");
        // Raise eases with easeOutBack and Lower uses iTween's default ease. Both start from the
        // current _raiseProgress, so a reversal continues from the current point instead of
        // jumping.
        args.Add("easetype", iTween.EaseType.easeOutBack);
        iTween.ValueTo(gameObject, args);
    }

    private void Lower() {
        _active = false;

        Hashtable args = new Hashtable();
        args.Add("from", _raiseProgress);
        args.Add("to", 0f);
        args.Add("time", kRaiseDuration);
        args.Add("onupdate", "RaiseProgressUpdate");
        iTween.ValueTo(gameObject, args);
    }

    private void RaiseProgressUpdate(float raiseProgress) {
        _raiseProgress = raiseProgress;
        // At progress 0 the offset sits at the local origin, at 1 it reaches the authored
        // position, and easeOutBack briefly carries it past that position.
        _tweenOffset.transform.localPosition = _raiseProgress * _showTweenOffset;
    }
}
