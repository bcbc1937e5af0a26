/*
 * Confines UI input to a rectangle by placing four box colliders around it. Static calls reach the
 * instance set in Awake. Restrict enables and positions the colliders, and Unrestrict disables
 * them. An optional sizer sprite is moved and scaled to the rectangle.
 */
using UnityEngine;

public class UiRestrictor : MonoBehaviour
{
    public delegate void Callback();
    
    private static UiRestrictor _instance;


    /// <summary>
    /// Used in order as bottom, top, left, right, so at least four are needed.
    /// </summary>
    [SerializeField] BoxCollider[] _boxColliders;
    [SerializeField] UISprite _sizer;

    public static void Restrict(Rect rect)
    {
        foreach (BoxCollider c in _instance._boxColliders) {
            c.gameObject.SetActive(true);
        }

        // All four colliders use the first collider's z.
        float z = _instance._boxColliders[0].transform.position.z;

        // Each collider is anchored at the midpoint of one edge of the rectangle.
        Vector3 bottomPosition = new Vector3(rect.center.x, rect.y, z);
        Vector3 topPosition = new Vector3(rect.center.x, rect.y + rect.height, z);
        Vector3 leftPosition = new Vector3(rect.x, rect.center.y, z);
        Vector3 rightPosition = new Vector3(rect.x + rect.width, rect.center.y, z);

        _instance._boxColliders[0].transform.position = bottomPosition;
        // Twice the UI width wide and one UI height tall, with its centre shifted down half a
        // height so its top edge lies on the rectangle's bottom edge.
        _instance._boxColliders[0].size = new Vector2(2 * Coords.LocalUiWidth, Coords.LocalUiHeight);
        _instance._boxColliders[0].center = new Vector3(0, -Coords.LocalUiHeight / 2f, -100);

        _instance._boxColliders[1].transform.position = topPosition;
        _instance._boxColliders[1].size = new Vector2(2 * Coords.LocalUiWidth, Coords.LocalUiHeight);
        _instance._boxColliders[1].center = new Vector3(0, Coords.LocalUiHeight / 2f, -100);

        _instance._boxColliders[2].transform.position = leftPosition;
        // The side colliders are twice the UI height tall and shifted outward half a width, so
        // their inner edges lie on the rectangle's sides; they overlap the top and bottom
        // colliders at the corners.
        _instance._boxColliders[2].size = new Vector2(Coords.LocalUiWidth, 2 * Coords.LocalUiHeight);
        _instance._boxColliders[2].center = new Vector3(-Coords.LocalUiWidth / 2f, 0, -100);

        _instance._boxColliders[3].transform.position = rightPosition;
        _instance._boxColliders[3].size = new Vector2(Coords.LocalUiWidth, 2 * Coords.LocalUiHeight);
        _instance._boxColliders[3].center = new Vector3(Coords.LocalUiWidth / 2f, 0, -100);

        if (_instance._sizer != null) {
            // The sizer is placed at the rectangle's (x, y) corner and scaled to its width and
            // height, both converted by Coords.UiToLocalUi.
            Vector2 center = new Vector2(rect.x, rect.y);
            Vector2 localSize = new Vector2(rect.width, rect.height);
            _instance._sizer.transform.localPosition = Coords.UiToLocalUi(center);
            _instance._sizer.transform.localScale = Coords.UiToLocalUi(localSize);
        }
    }

    public static void Unrestrict()
    {
        foreach (BoxCollider c in _instance._boxColliders) {
            c.gameObject.SetActive(false);
        }
    }

    protected virtual void Awake()
    {
        _instance = this;
    }
}
