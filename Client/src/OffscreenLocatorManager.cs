/*
 * Each frame, sorts the local player's off-screen units into left, right, bottom and top groups by
 * the edge each one overshoots most. Each arrow then gets its group's count, the average UI
 * position of the group, and the world position of the group member farthest from the camera
 * centre. Disable makes Update pass a count of zero to every arrow, so they all lower. Enable and
 * Disable act on the single instance set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class OffscreenLocatorManager : MonoBehaviour {
    private static OffscreenLocatorManager _instance;
    [SerializeField] private OffscreenLocatorArrow _bottomArrow;
    [SerializeField] private OffscreenLocatorArrow _leftArrow;
    [SerializeField] private OffscreenLocatorArrow _rightArrow;
    [SerializeField] private OffscreenLocatorArrow _topArrow;

    private bool _enabled;

    public static void Enable() {
        _instance._enabled = true;
    }

    public static void Disable() {
        _instance._enabled = false;
    }

    protected virtual void Awake() {
        _instance = this;
        _enabled = true;
    }

    protected virtual void Update() {
        if (!_enabled) {
            // Passing zero lowers each arrow through its own tween instead of hiding it outright.
            _leftArrow.Show(0, Vector2.zero, Vector3.zero);
            _rightArrow.Show(0, Vector2.zero, Vector3.zero);
            _bottomArrow.Show(0, Vector2.zero, Vector3.zero);
            _topArrow.Show(0, Vector2.zero, Vector3.zero);
            return;
        }

        // Set of characters off the left/right/bottom/top
        List<Vector2> leftOffscreen = new List<Vector2>();
        List<Vector2> rightOffscreen = new List<Vector2>();
        List<Vector2> bottomOffscreen = new List<Vector2>();
        List<Vector2> topOffscreen = new List<Vector2>();

        // Set of furthest away off-screen characters on the left/right/bottom/top
        float furthestLeftSquared = 0f;
        float furthestRightSquared = 0f;
        float furthestBottomSquared = 0f;
        float furthestTopSquared = 0f;
        Vector3 furthestLeft = Vector3.zero;
        Vector3 furthestRight = Vector3.zero;
        Vector3 furthestBottom = Vector3.zero;
        Vector3 furthestTop = Vector3.zero;

        // Only player units are displayed, for clarity
        if (SceneManager.MainGameInfo == null) {
            return;
        }
        int playerId = SceneManager.MainGameInfo.PlayerId;
        if (!GameModel.Instance.UnitsByPlayer.ContainsKey(playerId)) {
            return;
        }

        foreach (Attributes character in GameModel.Instance.UnitsByPlayer[playerId]) {
            Vector2 characterPosition = Coords.WorldToUi(character.transform.position);
            // Each displacement is how far past an edge the unit lies in UI coordinates, positive
            // only beyond that edge. For example, with UiSize.x = 10, a unit at x = −7 has a left
            // displacement of 2 and a right displacement of −12.
            float displacementLeft = -characterPosition.x - Coords.UiSize.x / 2f;
            float displacementRight = characterPosition.x - Coords.UiSize.x / 2f;
            float displacementBottom = -characterPosition.y - Coords.UiSize.y / 2f;
            float displacementTop = characterPosition.y - Coords.UiSize.y / 2f;

            float largest = Mathf.Max(displacementLeft, displacementRight, displacementBottom, displacementTop);
            // A unit counts as on-screen only if it is within every edge.
            if (largest <= 0f) {
                // The character is on-screen, so do nothing
                continue;
            }

            // Compute the squared distance from the object to the center of the screen
            Vector3 center = Camera.main.GetComponent<CameraController>().CenterPosition();
            // The squared length is the same whichever way the vector points. The values are only
            // compared, so no square root is needed.
            Vector3 centerToObject = center - character.transform.position;
            float distanceSquared = centerToObject.sqrMagnitude;

            // Find off-screen object farthest from the center for each side
            if (displacementLeft == largest) {
                if (distanceSquared > furthestLeftSquared) {
                    furthestLeftSquared = distanceSquared;
                    furthestLeft = character.transform.position;
                }

                leftOffscreen.Add(characterPosition);
            }
            else if (displacementRight == largest) {
                if (distanceSquared > furthestRightSquared) {
                    furthestRightSquared = distanceSquared;
                    furthestRight = character.transform.position;
                }

                rightOffscreen.Add(characterPosition);
            }
            else if (displacementBottom == largest) {
                if (distanceSquared > furthestBottomSquared) {
                    furthestBottomSquared = distanceSquared;
                    furthestBottom = character.transform.position;
                }

                bottomOffscreen.Add(characterPosition);
            }
            else if (displacementTop == largest) {
                if (distanceSquared > furthestTopSquared) {
                    furthestTopSquared = distanceSquared;
                    furthestTop = character.transform.position;
                }

                topOffscreen.Add(characterPosition);
            }
        }

        // For an empty group the count is 0, and Show returns before it uses the averaged
        // position.
        _leftArrow.Show(leftOffscreen.Count, Utility.Vector2Average(leftOffscreen), furthestLeft);
        _rightArrow.Show(rightOffscreen.Count, Utility.Vector2Average(rightOffscreen), furthestRight);
        _bottomArrow.Show(bottomOffscreen.Count, Utility.Vector2Average(bottomOffscreen), furthestBottom);
        _topArrow.Show(topOffscreen.Count, Utility.Vector2Average(topOffscreen), furthestTop);
    }
}
