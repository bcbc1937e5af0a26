/*
 * Tints by the amount TintManager gives for the tile under this object's current position.
 */
using UnityEngine;

public class PositionBasedRecursiveTinter : RecursiveTinter 
{
    protected override float TintAmount()
    {
        return TintManager.TintAmountAtPosition(transform.position);
    }
}
