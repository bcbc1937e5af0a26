using UnityEngine;

/// <summary>
/// Drives the tint from TintManager.TintAmount, and hides the renderer while the amount is zero or
/// less.
/// </summary>
public class CameraTint : MonoBehaviour
{
	private Material _material;
	private Renderer _renderer;
	
	private void Awake()
	{
		_renderer = renderer;
        _material = _renderer.material;

        // If the device doesn't support stencil buffers, we want to fallback
        // to a camera post processing filter instead.
        if (SystemInfo.supportsStencil == 0)
        {
            Camera.main.gameObject.AddComponent<CameraTintRenderTexture>();
            Destroy(gameObject);
        }
	}
	
	private void Update()
	{
        _renderer.enabled = TintManager.TintAmount > 0.0f;

        if (_renderer.enabled)
    		_material.SetFloat("_Tint", TintManager.TintAmount);
	}
}
