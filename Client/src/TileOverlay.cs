/*
 * Sets which highlight material a tile's overlay renderer uses, and shows or hides the overlay.
 * Selected tiles share one material tinted with the given color. Unselected tiles use a preset
 * material for five standard colors; any other color tints the renderer's own material.
 */
using UnityEngine;

public class TileOverlay : MonoBehaviour
{
    [SerializeField] private Material _selectedMaterial;
    [SerializeField] private Material _redMaterial;
    [SerializeField] private Material _greenMaterial;
    [SerializeField] private Material _yellowMaterial;
    [SerializeField] private Material _blueMaterial;
    [SerializeField] private Material _whiteMaterial;

    public void SetOverlay(Color color, bool selected)
    {
        if (selected)
        {
            // This changes the color of the shared material asset itself, so every overlay that
            // uses it takes the most recent selected color.
            _selectedMaterial.color = color;
            this.renderer.sharedMaterial = _selectedMaterial;
        }
        else
        {
            // Colors must match exactly to pick a preset; cyan maps to the blue material.
            Material material = null;
            if (color == Color.red)
            {
                material = _redMaterial;
            }
            else if (color == Color.white)
            {
                material = _whiteMaterial;
            }
            else if (color == Color.green)
            {
                material = _greenMaterial;
            }
            else if (color == Color.yellow)
            {
                material = _yellowMaterial;
            }
            else if (color == Color.cyan)
            {
                material = _blueMaterial;
            }

            if (material != null)
            {
                this.renderer.sharedMaterial = material;
            }
            else
            {
                // renderer.material gives this renderer its own material instance, so the custom
                // color affects only this tile.
                this.renderer.material.SetFloat("_TexSwitcher", 0f);
                this.renderer.material.SetColor("_Color", color);
            }
        }

        // Every call also activates the overlay, which undoes DisableOverlay.
        this.gameObject.SetActive(true);
    }

    public void SetOverlayMaterial(Material material)
    {
        this.renderer.sharedMaterial = material;
    }

    public void DisableOverlay()
    {
        this.gameObject.SetActive(false);
    }
}
