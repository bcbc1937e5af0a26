/*
 * Base for tinters. At Start it collects the material instances of every renderer on this object
 * and its children that expose _Tint or _Untint. Each frame it then pushes the subclass's
 * TintAmount into them. Renderers added after Start are not picked up.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class will tint all the materials on self and all children (in recursive heirarchy)
/// </summary>
public abstract class RecursiveTinter : MonoBehaviour
{
    List<Material> _materialsToUpdate;
    Renderer[] _renderers;

    private void Start()
    {
        _renderers = GetComponentsInChildren<Renderer>();
        _materialsToUpdate = new List<Material>();
        foreach(Renderer renderer in _renderers)
        {
            foreach(Material material in renderer.materials)
            {
                if(material.HasProperty("_Tint") || material.HasProperty("_Untint"))
                {
                    _materialsToUpdate.Add(material);
                }
            }
        }
    }

    void Update()
    {
        float tintAmount = TintAmount();

        // On the render-texture path, materials get a binary _Untint flag: 1 when this object's
        // amount is 0, otherwise 0.
        if(CameraTintRenderTexture.IsUsingRenderTexture)
        {
            float untintValue = TintAmount() == 0 ? 1f : 0f;
            foreach(Material material in _materialsToUpdate)
            {
                material.SetFloat("_Untint",untintValue);
            }
        }
        else
        {
            foreach(Material material in _materialsToUpdate)
            {
                material.SetFloat("_Tint",tintAmount);
            }
        }
    }

    protected abstract float TintAmount();
}
