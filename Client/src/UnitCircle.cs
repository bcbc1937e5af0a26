/*
 * Recolors or retextures a unit's circle through its renderer's material.
 */
using UnityEngine;

public class UnitCircle : MonoBehaviour 
{
    public void ChangeColor(Color color)
    {
        renderer.material.color = color;
    }

    public void ChangeTexture(Texture texture)
    {
        renderer.material.mainTexture = texture;
    }
}
