/*
 * Extension that converts a SerialVector2 into a Unity Vector2 by copying X and Y.
 */
using UnityEngine;
using TickShared;

public static class Vector2Utility {

    public static Vector2 FromSerialVector2(this SerialVector2 v) {
        return new Vector2(v.X, v.Y);
    }
}
