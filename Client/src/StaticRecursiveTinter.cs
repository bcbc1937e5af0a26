/*
 * Applies TintManager's global tint amount, whatever this object's position.
 */
using UnityEngine;

public class StaticRecursiveTinter : RecursiveTinter
{
    protected override float TintAmount()
    {
        return TintManager.TintAmount;
    }
}
