/*
 * One page of the lobby banner carousel. Create instantiates the prefab under the scrolling panel,
 * fits its texture to the container and starts downloading the banner image. Update feeds download
 * progress to the spinner until the download coroutine swaps in the new texture and refits it.
 * CreateInvisible builds a fully transparent copy with no data and no download.
 */
using System.Collections;
using UnityEngine;

public class LobbyBannerItem : MonoBehaviour
{
	private const string kPrefabPath = "UI/Lobby/LobbyBannerItem";

	public LobbyBannerData BannerData;

	[SerializeField]
	private UITexture _backgroundImage;
	[SerializeField]
	private ProgressSpinner _spinner;

	private WWW _webRequest;

	private UIWidget _widgetContainer;

	public static LobbyBannerItem Create(LobbyBannerData bannerData, GameObject parent, UIWidget widgetContainer, int index)
	{
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		GameObject itemGameObject = NGUITools.AddChild(parent, prefab);
		
		LobbyBannerItem bannerItem = itemGameObject.GetComponent<LobbyBannerItem>();
		bannerItem.BannerData = bannerData;
		bannerItem._widgetContainer = widgetContainer;
		bannerItem.UpdateImageSize();
		
		// The coroutine runs on the ArmyManagement instance, not on this item, so destroying this
		// item does not stop the download.
		ArmyManagement.Instance.StartCoroutine(bannerItem.DownloadImage(bannerData.ImageUrl));

		return bannerItem;
	}

	// Used for creating behind-the-scenes banners that aren't seen but work
	// for determining the banner manager's bounding logic.
	public static LobbyBannerItem CreateInvisible(GameObject parent, UIWidget widgetContainer)
	{
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		GameObject itemGameObject = NGUITools.AddChild(parent, prefab);
		
		LobbyBannerItem bannerItem = itemGameObject.GetComponent<LobbyBannerItem>();
		bannerItem._widgetContainer = widgetContainer;
		UI.SetAlphaRecursively(bannerItem.gameObject, 0f);
		bannerItem.UpdateImageSize();
		
		return bannerItem;
	}

	protected virtual void Update()
	{
		if (_webRequest != null)
		{
			_spinner.SetProgress(_webRequest.progress);
		}
	}

	private void UpdateImageSize()
	{
		// The container's transform scale is used as the banner's width and height.
		float bannerWidth = _widgetContainer.transform.localScale.x;
		float bannerHeight = _widgetContainer.transform.localScale.y;
		
		float imageWidth = _backgroundImage.mainTexture.width;
		float imageHeight = _backgroundImage.mainTexture.height;

		// We size this so that the image always takes up the full banner item and crops based on aspect ratio
		float xScale = bannerWidth / imageWidth;
		float yScale = bannerHeight / imageHeight;

		// Cover-fit by cropping UVs. A banner of 800x200 and an image of 400x400 give xScale 2 and
		// yScale 0.5, so maxScale is 2. The uv width is then 1, the height 0.25 and the y offset
		// 0.375, which shows the vertical middle quarter of the image.
		float maxScale = Mathf.Max(xScale, yScale);

		Rect textureRect = _backgroundImage.uvRect;
		textureRect.width = xScale / maxScale;
		textureRect.height = yScale / maxScale;
		textureRect.x = (1 - textureRect.width) / 2;
		textureRect.y = (1 - textureRect.height) / 2;
		_backgroundImage.uvRect = textureRect;
	}

	private IEnumerator DownloadImage(string url)
	{
		_webRequest = new WWW(url);
		
		// Yielding the WWW suspends until the download completes; meanwhile Update polls its
		// progress.
		yield return _webRequest;

		_backgroundImage.material = new Material(Shader.Find("Unlit/Transparent Colored"));
		_backgroundImage.mainTexture = _webRequest.texture;
		UpdateImageSize();

		_spinner.Hide();

		// Clearing the request stops Update from driving the spinner.
		_webRequest = null;
	}
}
