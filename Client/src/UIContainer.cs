/*
 * Gives the layout rectangle centred on the local position with size Size and depth 1.
 */
using UnityEngine;

public class UIContainer : MonoBehaviour
{
    public Vector2 Size;

    public Bounds LayoutBounds {
        get {
            Vector3 size = new Vector3(Size.x, Size.y, 1f);
            return new Bounds(transform.localPosition, size);
        }
    }
}
