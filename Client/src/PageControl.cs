/*
 * Lays out a row of page-indicator dots under this object, reusing, creating or destroying prefab
 * copies so that exactly numPages remain, and gives the highlighted index a different sprite.
 * Awake must run before UpdatePageControl because it creates the sprite list.
 */
using UnityEngine;
using System.Collections.Generic;



public class PageControl : MonoBehaviour
{
	[SerializeField]
    float columnSpacing = 36.0f;
	[SerializeField]
	UISprite pagePrefab;
	List<UISprite> sprites;
	Transform thisTransform;

    public void UpdatePageControl(int numPages, int highlightedIndex)
    {
        // Centres the row on this object: for 3 pages at 36 spacing the dots sit at x = -36, 0 and
        // 36.
        Vector2 basePosition = new Vector2(-0.5f * (numPages - 1) * columnSpacing, 0.0f);
		for(int i=0; i<numPages; i++)
		{
			UISprite sprite;
			// get the sprite, create it if we need it
			if(i<sprites.Count)
			{
				sprite = sprites[i];
			}
			else
			{
				Vector3 scale = pagePrefab.transform.localScale;
				sprite = Instantiate(pagePrefab) as UISprite;
				sprite.transform.parent = thisTransform;
				sprite.transform.localScale = scale;
				sprites.Add(sprite);
			}
			
			Vector2 position = basePosition;
			position.x += columnSpacing * i;
			sprite.transform.localPosition = position;
			sprite.spriteName = (i == highlightedIndex) ? "img_page_ctrl_dot_d" : "img_page_ctrl_dot";
	
			// The scale comes from the inner size of the chosen sprite times the atlas pixel size,
			// so it must follow the spriteName assignment.
			Vector2 spriteSize = sprite.atlas.pixelSize * new Vector2(sprite.sprite.inner.width, sprite.sprite.inner.height);
			sprite.transform.localScale = spriteSize;
		}
		
		// delete any remaining sprites
		for(int i=sprites.Count-1; i >= numPages; i--)
		{
			// Works from the end so each removal leaves the remaining indices unchanged; nothing
			// is removed when the list already holds numPages or fewer.
			UISprite oldSprite = sprites[i];
			sprites.RemoveAt(i);
			Destroy(oldSprite.gameObject);
		}
	}
	
	void Awake()
	{
		sprites = new List<UISprite>();
		thisTransform = transform;
	}
}
