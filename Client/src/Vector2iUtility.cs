using TickShared;
using UnityEngine;

/// <summary>
/// A collection of functions which operate on two dimensional integer vectors.
/// </summary>
public class Vector2iUtility
{
    /// <summary>
    /// Converts from an int Vector2i to a Unity Vector2
    /// </summary>
    /// <param name="v">The Vector2i.</param>
    public static Vector2 ConvertToVector2(Vector2i v)
    {
        return new Vector2(v.X, v.Y);
    }
    
    /// <summary>
    /// Floors toward negative infinity, so (-0.5, 1.9) becomes (-1, 1).
    /// </summary>
    public static Vector2i FloorToInt(Vector2 v)
    {
        return new Vector2i(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y));
    }

    /// <summary>
    /// Rounds each component separately to the nearest integer.
    /// </summary>
    public static Vector2i RoundToInt(Vector2 v)
    {
        return new Vector2i(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
    }
}
