/*
 * Shows a unit's character art on the sibling UITexture. It builds a Resources path from the
 * unit's asset id and a size suffix, and hides the texture when there is no unit or no matching
 * asset. On destroy it drops the texture reference and asks Unity to unload assets that are no
 * longer referenced.
 */
using UnityEngine;

public class UnitImage : MonoBehaviour
{
    /// <summary>
    /// Only the member names matter here, because ChangeToUnit uses size.ToString() as the
    /// file-name suffix, so renaming a member changes which asset is loaded.
    /// </summary>
    public enum Size { 
        C70x70 = 0, 
        C116x116 = 1,
        R2048x1536 = 2,
        R400x190 = 3,
        R400x400 = 4,
        R434x338 = 5,
        R524x322 = 6,
        R646x324 = 7,
        R656x190 = 8,
        R656x400 = 9,
        R138x182 = 10,
        R230x134 = 11,
        R248x222 = 12,
        R276x144 = 13,
        R350x106 = 14,
        R350x222 = 15,
        R656x232 = 16,
        C45x45 = 17,
        ark_unit = 18,
        deck_neutral = 19
    };

    private const string kResourcePath = "CharacterArt";

    protected virtual void OnDestroy()
    {
        // The texture is detached before UnloadUnusedAssets so this component no longer holds a
        // reference that would keep it loaded.
        UITexture texture = this.GetComponent<UITexture>();
        texture.mainTexture = null;
        Resources.UnloadUnusedAssets();
    }

    public void ChangeToUnit(TickShared.ClientUnitStats unit, Size size)
    {
        UITexture texture = this.GetComponent<UITexture>();
        if (unit == null)
        {
            texture.enabled = false;
            return;
        }
        string imageSizeSuffix = '_' + size.ToString();
        // The fallback applies only when AssetId is null; an empty AssetId is used as it is.
        string assetId = unit.AssetId ?? unit.TickObjectName;
        // Example: asset id "abc" with Size.R434x338 gives "CharacterArt/abc_R434x338".
        string resourcePath = kResourcePath + "/" + assetId + imageSizeSuffix;

        // The `as` cast yields null both when nothing is found at the path and when the asset is
        // not a Texture, and both cases hide the image.
        Texture texResource = Resources.Load(resourcePath) as Texture;
        if (texResource == null)
        {
            texture.enabled = false;
            return;
        }
        
        texture.mainTexture = texResource;
        texture.enabled = true;
    }
}
