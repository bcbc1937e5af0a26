/*
 * Component that draws a gem as a sprite. The gem's type and prefix visuals pick the sprite name,
 * and its suffix visual picks a tint color. Gems of the shared type are converted to the API type
 * and drawn the same way.
 */
using UnityEngine;

using TickApi;

public class GemImage : MonoBehaviour
{
	[SerializeField] private UISprite _gemSprite;

	public UISprite Sprite
	{
		get { return _gemSprite; }
	}

	

	public void CheckParent()
	{
		Sprite.CheckParent();
	}

	public void Set( TickApi.Gem gem )
	{
		GemTypeData type = GemData.GetTypeOfGem(gem);
		GemAttributeData prefix = GemData.GetAttributeOfGem(gem, "prefix");
		GemAttributeData suffix = GemData.GetAttributeOfGem(gem, "suffix");

		// Type visual "x" with prefix visual "y" gives sprite "x_y".
		_gemSprite.spriteName = type.Visual + "_" + prefix.Visual;
		switch ( suffix.Visual )
		{
			case "blue": _gemSprite.color = new Color(0f, 0.760784328f, 1f); break;
			case "green": _gemSprite.color = new Color(0.5490196f, 1f, 0.3921569f); break;
			case "purple": _gemSprite.color = new Color(0.5882353f, 0.3921569f, 1f); break;
			case "red": _gemSprite.color = new Color(1f, 0.2588235f, 0.2352941f); break;
			case "white": _gemSprite.color = new Color(1f, 1f, 1f); break;
			case "yellow": _gemSprite.color = new Color(1f, 0.6509804f, 0f); break;
			// An unknown suffix logs an error and leaves the sprite's previous color in place.
			default: Debug.LogError("Invalid color: " + suffix.Visual); break;
		}

		_gemSprite.MakePixelPerfect();
	}

	public void Set( TickShared.Gem gem )
	{
		Set( GemData.ConvertSharedGemToApiGem(gem) );
	}
}
