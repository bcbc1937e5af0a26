/*
 * Renders a tint mask and applies it as a full-screen post effect. Awake builds a disabled helper
 * camera that follows the main camera and draws only the tile and character layers into a
 * screen-sized render texture. While TintManager.TintAmount is above zero, OnPreRender fills that
 * texture with a replacement-shader pass, and OnRenderImage blends the frame through a material
 * that samples it.
 */
using UnityEngine;

public class CameraTintRenderTexture : MonoBehaviour
{
    private const string kCameraName = "TileTintCamera";

    private static CameraTintRenderTexture _instance;

    private int _untintedLayer;
    private RenderTexture _renderTexture;
    private Camera _camera;

    private Shader _replacementShader;
    private Material _blitMaterial; 

    public static bool IsUsingRenderTexture { get { return _instance != null; } }

    /// <summary>
    /// True only during the helper camera's own pass, because Camera.current is that camera while
    /// RenderWithShader runs.
    /// </summary>
    public static bool IsRenderingTint { get { return _instance != null && Camera.current == _instance._camera; } }

    private void Awake()
    {
        _instance = this;

        var mainCamera = Camera.main;

        _renderTexture = RenderTexture.GetTemporary(UI.ScreenWidth, UI.ScreenHeight, 24, RenderTextureFormat.ARGB32);

        _camera = new GameObject("RenderTextureCamera").AddComponent<Camera>();
        _camera.CopyFrom(mainCamera);
        _camera.name = kCameraName;
        _camera.cullingMask = (1 << LayerMask.NameToLayer("Tiles")) | (1 << LayerMask.NameToLayer("Characters"));
        _camera.depthTextureMode = DepthTextureMode.None;
        // The white clear gives pixels not covered by tiles or characters a fixed value in the
        // mask texture.
        _camera.clearFlags = CameraClearFlags.SolidColor;
        _camera.backgroundColor = new Color(1, 1, 1, 1);
        // Parented at zero offset and rotation, so the helper camera follows every move of the
        // main camera.
        _camera.transform.parent = mainCamera.transform;
        _camera.transform.localPosition = Vector3.zero;
        _camera.transform.localRotation = Quaternion.identity;
        _camera.targetTexture = _renderTexture;

        _replacementShader = Shader.Find("Custom/TileReplacement"); 
        // Disabled so it draws only when OnPreRender calls RenderWithShader, not as part of normal
        // camera rendering.
        _camera.enabled = false;

        _blitMaterial = new Material(Shader.Find("Custom/TileTintingRenderTexture"));
        _blitMaterial.SetTexture("_IsTinted", _renderTexture);
    }

    private void OnPreRender()
    {
        if (TintManager.TintAmount > 0.0f)
        {
            _camera.RenderWithShader(_replacementShader, string.Empty);
        }
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (TintManager.TintAmount > 0.0f)
        {
            _blitMaterial.SetFloat("_Tint", TintManager.TintAmount);
            Graphics.Blit(source, destination, _blitMaterial);
        }
        else
        {
            // With no tint, the frame is copied unchanged and the mask pass in OnPreRender is
            // skipped as well.
            Graphics.Blit(source, destination);
        }
    }
}
