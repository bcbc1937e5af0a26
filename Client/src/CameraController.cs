/*
 * Moves a perspective camera over the ground plane y = 0 by panning, orbiting, zooming and
 * snapping its heading to fixed steps, and plays intro and snap animations through iTween. Each
 * gesture method projects screen points onto the ground and shifts the cached transform. The
 * LockFlags bits held in _lockFlags gate panning, rotation and zooming separately. iTween value
 * tweens call back RotateTo, CameraTween and IntroZoomTween by name on every step. Awake must run
 * first, because nearly every method reads the _thisCamera and _transform fields it caches, and
 * Update pulls the view back toward the map every frame.
 */
using System.Collections;

using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour {
    /// <summary>
    /// Bit flags combined with |, so one value can lock several operations at once. Each gesture
    /// method tests only its own bit.
    /// </summary>
    public enum LockFlags {
        None = 0,
        Panning = 1 << 0,
        Rotation = 1 << 1,
        Zooming = 1 << 2,
        All = Panning | Rotation | Zooming,
    }

    /// <summary>
    /// Tween name given to the heading snap started in SnapUpdate.
    /// </summary>
    public const string kCameraTweenName = "cameratween";

    /// <summary>
    /// Angle in degrees for FocusOn's dead zone. The focus radius is camera height times tan(20°),
    /// so a camera at height 20 gets a radius of about 7.3.
    /// </summary>
    private const float kFocusViewCone = 20;

    /// <summary>
    /// Divisor in RestrictPanning: each call moves the view centre only one fifth of the way back
    /// toward the map area.
    /// </summary>
    private const float kPanningLooseness = 5;

    /// <summary>
    /// Snap headings are 15 + 45k degrees, for example -30, 15, 60 and 105.
    /// </summary>
    private const float kCameraSnapAngle = 45;
    private const float kCameraSnapAngleOffset = 15;
    private const float kSnapTime = 0.4f;
    private const iTween.EaseType kEaseType = iTween.EaseType.easeOutCubic;

    private const float kMinDistance = 10;
    private const float kMaxDistance = 40;

    private const float kIntroCameraAngleOffset = -180f;
    private const float kIntroCameraZoom = 40f;

    /// <summary>
    /// Horizontal plane through the origin with normal +Y. Every ray cast in this class hits this
    /// plane, not scene geometry.
    /// </summary>
    private static readonly Plane kGroundPlane = new Plane(new Vector3(0, 1, 0), Vector3.zero);

    private static readonly Vector3 kPlayer1CameraPositionTablet = new Vector3(-8.2f, 21, 4.2f);
    private static readonly Vector3 kPlayer1CameraRotationTablet = new Vector3(50, 75, 0);

    private static readonly Vector3 kPlayer2CameraPositionTablet = new Vector3(32.5f, 21, 12.3f);
    private static readonly Vector3 kPlayer2CameraRotationTablet = new Vector3(50, 255, 0);

    private static readonly Vector3 kPlayer1CameraPositionMobile = new Vector3(2.2f, 14, -4f);
    private static readonly Vector3 kPlayer1CameraRotationMobile = new Vector3(50, 26, 0);

    private static readonly Vector3 kPlayer2CameraPositionMobile = new Vector3(22f, 14, 19.2f);
    private static readonly Vector3 kPlayer2CameraRotationMobile = new Vector3(50, 205, 0);

    /// <summary>
    /// These four properties pick the mobile or tablet start preset from UI.IsForMobile each time
    /// they are read.
    /// </summary>
    private static Vector3 kPlayer1CameraPosition {
        get {
            return (UI.IsForMobile) ? kPlayer1CameraPositionMobile : kPlayer1CameraPositionTablet;
        }
    }
    private static Vector3 kPlayer1CameraRotation {
        get {
            return (UI.IsForMobile) ? kPlayer1CameraRotationMobile : kPlayer1CameraRotationTablet;
        }
    }
    private static Vector3 kPlayer2CameraPosition {
        get {
            return (UI.IsForMobile) ? kPlayer2CameraPositionMobile : kPlayer2CameraPositionTablet;
        }
    }
    private static Vector3 kPlayer2CameraRotation {
        get {
            return (UI.IsForMobile) ? kPlayer2CameraRotationMobile : kPlayer2CameraRotationTablet;
        }
    }

    public bool ZoomRestricted = false;
    /// <summary>
    /// True while any iTween component is on this object, whatever tween created it, not just the
    /// snap tween.
    /// </summary>
    public bool IsTweening {
        get {
            return GetComponent<iTween>() != null;
        }
    }

    /// <summary>
    /// Casts a ray through the screen centre onto the ground. It returns Vector3.zero when the ray
    /// misses, which cannot be told apart from a hit at the origin.
    /// </summary>
    public Vector3 CenterPosition() {
        var cameraRay = _thisCamera.ScreenPointToRay(new Vector2(
            UI.ScreenWidth / 2, UI.ScreenHeight / 2));

        float distance;
        if (!kGroundPlane.Raycast(cameraRay, out distance)) {
            return Vector3.zero;
        }
        return cameraRay.GetPoint(distance);
    }

    /// <summary>
    /// Pans only as far as needed to bring worldCoord to the edge of the focus circle around the
    /// view centre. Points already inside the circle cause no move. The camera jumps to the goal,
    /// then MoveFrom animates it back in from the old position. Example: a point 10 units away with
    /// radius 7.3 moves the camera about 2.7 units.
    /// </summary>
    public void FocusOn(Vector3 worldCoord, float viewCone = kFocusViewCone) {
        if ((_lockFlags & LockFlags.Panning) != 0) {
            return;
        }

        Vector3 centerPos = CenterPosition();
        float focusRadius = _thisCamera.transform.position.y * Mathf.Tan(Mathf.Deg2Rad * viewCone);
        Vector3 startingOffset = worldCoord - centerPos;
        if (startingOffset.magnitude <= focusRadius) {
            return;
        }

        // Shortens the offset by the radius, so the point lands on the circle's edge instead of
        // the centre.
        startingOffset = startingOffset.normalized * (startingOffset.magnitude - focusRadius);

        Vector3 tweenFromPos = transform.position;

        _thisCamera.transform.position += startingOffset;
        Hashtable tween = new Hashtable();
        tween.Add("time", kSnapTime);
        tween.Add("position", tweenFromPos);
        tween.Add("easetype", iTween.EaseType.easeOutCubic);
        iTween.MoveFrom(gameObject, tween);
    }

    /// <summary>
    /// Moves the camera so the ground point under `previous` ends up under `current`, which makes
    /// the ground follow the finger. If either screen point misses the plane, the offset stays zero
    /// and nothing moves.
    /// </summary>
    public void Pan(Vector2 previous, Vector2 current) {
        if ((_lockFlags & LockFlags.Panning) != 0) {
            return;
        }

        Vector3 offset = Vector3.zero;

        var previousRay = _thisCamera.ScreenPointToRay(previous);
        var currentRay = _thisCamera.ScreenPointToRay(current);

        float previousDistance;
        if (kGroundPlane.Raycast(previousRay, out previousDistance)) {
            float currentDistance;
            if (kGroundPlane.Raycast(currentRay, out currentDistance)) {
                Vector3 previousPoint = previousRay.origin + previousRay.direction * previousDistance;
                Vector3 currentPoint = currentRay.origin + currentRay.direction * currentDistance;

                offset = previousPoint - currentPoint;
            }
        }
        _transform.position += offset;
    }

    /// <summary>
    /// Returns the horizontal heading in degrees from world +Z, in the range -180 to 180. The
    /// Vector2 values widen to (x, z, 0), so the cross product's z equals -forward.x. Example:
    /// facing +X gives 90 from Angle, then cross.z = -1 makes it -90.
    /// </summary>
    public float CurrentAngle() {
        Vector2 forward = new Vector2(_transform.forward.x, _transform.forward.z);
        float angle = Vector3.Angle(forward, new Vector2(0, 1));

        Vector3 cross = Vector3.Cross(new Vector2(0, 1), forward);
        if (cross.z < 0) {
            angle = -angle;
        }

        return angle;
    }

    /// <summary>
    /// Orbits the camera about world up by -degrees around the ground point under midpoint. It
    /// rotates both the position offset and the forward vector, so the focus point stays fixed on
    /// screen.
    /// </summary>
    public void Rotate(float degrees, Vector2 midpoint) {
        if ((_lockFlags & LockFlags.Rotation) != 0 || degrees == 0) {
            return;
        }

        Ray focusLine = _thisCamera.ScreenPointToRay(midpoint);
        // A horizontal ray never meets y = 0, and the division below would divide by zero.
        if (focusLine.direction.y == 0) {
            Debug.LogError("Can't rotate if view is horizontal");
            return;
        }
        float cameraOffset = focusLine.origin.y;
        // Ray parameter at which the height reaches 0: origin.y + length * direction.y = 0.
        float length = (-cameraOffset / focusLine.direction.y);
        Vector3 focusPoint = focusLine.GetPoint(length);

        Vector3 cameraPosition = _transform.position;

        Vector3 cameraOffsetFromFocus = cameraPosition - focusPoint;

        Quaternion rotation = Quaternion.AngleAxis(-degrees, Vector3.up);
        Vector3 cameraDelta = rotation * cameraOffsetFromFocus;

        _transform.position = focusPoint + cameraDelta;
        _transform.forward = rotation * _transform.forward;
    }

    /// <summary>
    /// Sets an absolute heading around the ground point at the screen's forward axis. It keeps the
    /// camera's height and its horizontal distance to that point, then aims at it. The sign matches
    /// CurrentAngle, so RotateTo(CurrentAngle()) leaves the heading unchanged.
    /// </summary>
    public void RotateTo(float angle) {
        if ((_lockFlags & LockFlags.Rotation) != 0) {
            return;
        }

        Ray focusLine = new Ray(_transform.position, _transform.forward);
        if (focusLine.direction.y == 0) {
            Debug.LogError("Can't rotate if view is horizontal");
            return;
        }
        float cameraOffset = focusLine.origin.y;
        float length = (-cameraOffset / focusLine.direction.y);
        Vector3 focusPoint = focusLine.GetPoint(length);

        Quaternion rotation = Quaternion.AngleAxis(-angle, Vector3.up);
        Vector3 cameraPosition = _transform.position;
        float targetDistance = Mathf.Sqrt(
            (cameraPosition.x - focusPoint.x) * (cameraPosition.x - focusPoint.x) +
            (cameraPosition.z - focusPoint.z) * (cameraPosition.z - focusPoint.z)
        );
        // With angle 0 the camera sits on the -Z side of the focus point, looking toward +Z.
        Vector3 cameraDelta = rotation * new Vector3(0, cameraPosition.y - focusPoint.y, -targetDistance);

        _transform.position = focusPoint + cameraDelta;
        _thisCamera.transform.LookAt(focusPoint);
    }

    /// <summary>
    /// Moves the camera along the ray through midpoint so its distance to the ground hit becomes
    /// the current distance divided by percent. Example: distance 30 with percent 1.5 gives a
    /// target of 20, so the camera moves 10 units toward the point. A ray that misses the plane
    /// leaves the camera still.
    /// </summary>
    public void Zoom(float percent, Vector2 midpoint) {
        if ((_lockFlags & LockFlags.Zooming) != 0) {
            return;
        }

        Vector3 offset = CameraToGroundPlane(midpoint);

        if (offset != Vector3.zero) {
            float currentDistance = offset.magnitude;
            float targetDistance = currentDistance / percent;

            // When ZoomRestricted is set, the distance is clamped to 10–40 units along the ray,
            // not to camera height.
            if (ZoomRestricted) {
                targetDistance = Mathf.Clamp(targetDistance, kMinDistance, kMaxDistance);
            }

            // Moves by the fraction (current − target) / current of the offset vector. A positive
            // fraction moves toward the ground and a negative one moves away.
            _transform.position += offset * (currentDistance - targetDistance) / currentDistance;
        }
    }

    /// <summary>
    /// Like Zoom, but the target distance is given directly.
    /// </summary>
    public void ZoomTo(float distance, Vector2 midpoint) {
        if ((_lockFlags & LockFlags.Zooming) != 0) {
            return;
        }

        Vector3 offset = CameraToGroundPlane(midpoint);

        if (offset != Vector3.zero) {
            float currentDistance = offset.magnitude;
            float targetDistance = distance;

            if (ZoomRestricted) {
                targetDistance = Mathf.Clamp(targetDistance, kMinDistance, kMaxDistance);
            }

            _transform.position += offset * (currentDistance - targetDistance) / currentDistance;
        }
    }

    /// <summary>
    /// Returns -1 when the ray through midpoint misses the ground plane.
    /// </summary>
    public float CurrentDistance(Vector2 midpoint) {
        float distance = -1;
        Vector3 offset = CameraToGroundPlane(midpoint);

        if (offset != Vector3.zero) {
            distance = offset.magnitude;
        }

        return distance;
    }


    /// <summary>
    /// Moves by a world offset, but only while panning is unlocked.
    /// </summary>
    public void MoveBy(Vector3 offset) {
        if ((_lockFlags & LockFlags.Panning) != 0) {
            return;
        }
        transform.position += offset;
    }

    /// <summary>
    /// Rounds the heading to the nearest 15 + 45k degrees. Example: 40 → (40−15)/45 ≈ 0.56 → 1 →
    /// 60. Another: -10 → about -0.56 → -1 → -30.
    /// </summary>
    public float ClosestSnap() {
        float angle = CurrentAngle();
        angle -= kCameraSnapAngleOffset;
        angle /= kCameraSnapAngle;
        angle = Mathf.Round(angle);
        angle *= kCameraSnapAngle;
        angle += kCameraSnapAngleOffset;
        return angle;
    }

    /// <summary>
    /// Meant to be called when the user input ends. It starts a 0.4 s value tween from the current
    /// heading to the nearest snap, and iTween feeds each value to CameraTween.
    /// </summary>
    public void SnapUpdate() {
        if ((_lockFlags & LockFlags.Rotation) != 0) {
            return;
        }

        if (UI.IsForMobile) {
            return;
        }

        float currentAngle = CurrentAngle();
        float snapAngle = ClosestSnap();
        // The IsTweening check keeps a snap from starting while any other tween on this object is
        // running.
        if (currentAngle != snapAngle && !IsTweening) {
            Hashtable tween = new Hashtable();
            tween.Add("name", kCameraTweenName);
            tween.Add("from", CurrentAngle());
            tween.Add("to", ClosestSnap());
            tween.Add("time", kSnapTime);
            tween.Add("easetype", kEaseType);
            tween.Add("onupdate", "CameraTween");
            tween.Add("ignoretimescale", true);
            iTween.ValueTo(gameObject, tween);
        }
    }

    /// <summary>
    /// Runs every frame from Update. It pulls the view centre toward the map rectangle, whose size
    /// is the tile counts times the tile size in x and z, starting at the origin.
    /// </summary>
    public void RestrictPanning() {
        if (Map.Instance == null || Map.Instance.Size.X <= 0 || Map.Instance.Size.Y <= 0) {
            return;
        }

        Vector2 screenPos = new Vector2(Screen.width / 2, Screen.height / 2);
        var centerRay = _thisCamera.ScreenPointToRay(screenPos);

        float distance;
        if (!kGroundPlane.Raycast(centerRay, out distance)) {
            Debug.LogWarning("Camera ray didn't intersect ground plane");
            return;
        }
        Vector3 cameraPos = centerRay.origin + centerRay.direction * distance;
        Vector2 tilePos = new Vector2(cameraPos.x, cameraPos.z);

        Rect interactiveArea = new Rect(0, 0,
                Map.Instance.Size.X * Tile.TileSize.x,
                Map.Instance.Size.Y * Tile.TileSize.z);

        Vector2 constrainedPos = Utility.ClosestPointInRect(tilePos, interactiveArea);
        // the camera center is allowed to go slightly farther away from interactive area than actual scene
        constrainedPos = (constrainedPos - tilePos) / kPanningLooseness + tilePos;
        Vector2 tileScreenPos = _thisCamera.WorldToScreenPoint(new Vector3(constrainedPos.x, 0f, constrainedPos.y));

        // Pan shifts the camera by (constrained − centre) on the ground, so repeated frames close
        // the gap step by step. A panning lock also blocks this pull-back.
        Pan(tileScreenPos, screenPos);
    }

    /// <summary>
    /// Stops any earlier intro tweens, puts the camera at its start preset, then records the
    /// heading and centre distance there as the end values. Two tweens of the same length run
    /// together: one turns from 180° away back to that heading through RotateTo, and one zooms from
    /// 40 units through IntroZoomTween.
    /// </summary>
    public void StartIntroTween(float tweenTime) {
        iTween.StopByName(gameObject, "IntroRotateTween");
        iTween.StopByName(gameObject, "IntroZoomTween");
        iTween.StopByName(gameObject, "IntroMoveTween");

        UpdateInitialTransform();

        Vector2 screenPos = new Vector2(Screen.width / 2f, Screen.height / 2f);
        float cameraAngle = CurrentAngle();
        float cameraZoom = CurrentDistance(screenPos);

        // Rotate
        var tweenParams = new Hashtable {
            {"name", "IntroRotateTween"},
            {"from", cameraAngle + kIntroCameraAngleOffset},
            {"to", cameraAngle},
            {"time", tweenTime},
            {"easetype", iTween.EaseType.easeOutQuad},
            {"onupdate", "RotateTo"},
            {"ignoretimescale", true},
        };
        iTween.ValueTo(gameObject, tweenParams);

        // Zoom
        tweenParams = new Hashtable {
            {"name", "IntroZoomTween"},
            {"from", kIntroCameraZoom},
            {"to", cameraZoom},
            {"time", tweenTime},
            {"easetype", iTween.EaseType.easeOutQuad},
            {"onupdate", "IntroZoomTween"},
            {"ignoretimescale", true},
        };
        iTween.ValueTo(gameObject, tweenParams);
    }

    /// <summary>
    /// Flags are not counted: locking a flag twice and then unlocking it once clears it.
    /// </summary>
    public void Lock(LockFlags flags) {
        _lockFlags |= flags;
    }

    public void Unlock(LockFlags flags) {
        _lockFlags &= ~flags;
    }

    /// <summary>
    /// Stops every iTween on this object, including snap and intro tweens, then moves and rotates
    /// together. This method ignores the lock flags.
    /// </summary>
    public void TweenTo(Vector3 position, Vector3 rotation, float duration) {
        iTween.Stop(gameObject);

        Hashtable rotateTweenParams = new Hashtable {
            {"name", "CameraRotateTween"},
            {"rotation", rotation},
            {"time", duration},
            {"easetype", iTween.EaseType.easeOutQuad},
            {"ignoretimescale", true},
        };
        iTween.RotateTo(gameObject, rotateTweenParams);

        Hashtable tweenParams = new Hashtable {
            {"name", "CameraMoveTween"},
            {"position", position},
            {"time", duration},
            {"easetype", iTween.EaseType.easeOutQuad},
            {"ignoretimescale", true},
        };
        iTween.MoveTo(gameObject, tweenParams);
    }

    /// <summary>
    /// Places the camera at the Player 1 preset by default. In a battle it uses the preset nearer
    /// to this player's unit 0. The done flag is set only once that unit exists, so earlier calls
    /// reset the camera again each time.
    /// </summary>
    public void UpdateInitialTransform() {
        if (_hasUpdatedInitialPosition) {
            return;
        }

        Vector3 cameraPosition = kPlayer1CameraPosition;
        Quaternion cameraRotation = Quaternion.Euler(kPlayer1CameraRotation);

        var info = SceneManager.MainGameInfo;
        if (info != null && info.IsBattle) {
            Attributes attributes = GameModel.Instance.GetUnit(info.PlayerId, 0);
            if (attributes != null) {
                float distanceToPlayer1 = Vector3.Distance(attributes.transform.position, kPlayer1CameraPosition);
                float distanceToPlayer2 = Vector3.Distance(attributes.transform.position, kPlayer2CameraPosition);

                if (distanceToPlayer2 < distanceToPlayer1) {
                    cameraPosition = kPlayer2CameraPosition;
                    cameraRotation = Quaternion.Euler(kPlayer2CameraRotation);
                }

                _hasUpdatedInitialPosition = true;
            }
        }

        _transform.position = cameraPosition;
        _transform.rotation = cameraRotation;
    }

    protected virtual void Awake() {
        _thisCamera = GetComponent<Camera>();
        _transform = _thisCamera.transform;

        // Turns on zoom clamping at startup, whatever value was serialized for the field.
        ZoomRestricted = true;
    }

    protected virtual void Start() {
        UpdateInitialTransform();

        // Start subscribes only when a GameModel exists. OnDestroy unsubscribes under the same
        // check, so the handler is never left attached.
        if (GameModel.Instance != null) {
            GameModel.Instance.UIController.SelectedUnitChanged += HandleSelectedUnitChanged;
        }
    }

    protected virtual void Update() {
        RestrictPanning();
    }

    protected virtual void OnDestroy() {
        if (GameModel.Instance != null) {
            GameModel.Instance.UIController.SelectedUnitChanged -= HandleSelectedUnitChanged;
        }
    }

    /// <summary>
    /// Only the mobile layout follows the selected unit, by panning it into the focus circle.
    /// </summary>
    private void HandleSelectedUnitChanged(Attributes attributes, AbilityController abilities) {
        if (attributes == null) {
            return;
        }

        if (UI.IsForMobile) {
            FocusOn(attributes.transform.position, kFocusViewCone);
        }
    }

    /// <summary>
    /// Returns the vector from the camera to where the ray through midpoint hits the ground.
    /// Vector3.zero means the ray missed, and callers treat it as "do nothing".
    /// </summary>
    private Vector3 CameraToGroundPlane(Vector2 midpoint) {
        Vector3 offset = Vector3.zero;

        var currentCameraPos = _transform.position;
        var cameraRay = _thisCamera.ScreenPointToRay(midpoint);
        float distance;
        if (kGroundPlane.Raycast(cameraRay, out distance)) {
            Vector3 intersect = cameraRay.origin + cameraRay.direction * distance;
            offset = intersect - currentCameraPos;
        }

        return offset;
    }

    /// <summary>
    /// Called by name from the SnapUpdate tween on each step. The lock check here lets a rotation
    /// lock halt a snap that is already running.
    /// </summary>
    private void CameraTween(float angle) {
        if ((_lockFlags & LockFlags.Rotation) != 0) {
            return;
        }

        RotateTo(angle);
    }

    /// <summary>
    /// Called by name from the intro zoom tween. It zooms about the screen centre, so
    /// ZoomRestricted still clamps the animated distance to 10–40.
    /// </summary>
    private void IntroZoomTween(float distance) {
        if ((_lockFlags & LockFlags.Zooming) != 0) {
            return;
        }

        Vector2 screenPos = new Vector2(Screen.width / 2f, Screen.height / 2f);
        ZoomTo(distance, screenPos);
    }

    private float _introLastProgress = 0f;

    private LockFlags _lockFlags;
    private Camera _thisCamera;
    private Transform _transform;

    private bool _hasUpdatedInitialPosition = false;
}
