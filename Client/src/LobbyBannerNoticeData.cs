/*
 * Wraps the decoded banner config. The constructor turns each entry of the banner_notices array
 * into a LobbyBannerData once and keeps them in order, while DisplayInterval reads
 * display_interval_ms from the nested settings object on every access.
 */
using System.Collections.Generic;

public class LobbyBannerNoticeData
{
	private Dictionary<string, object> _data;
	private List<LobbyBannerData> _banners = new List<LobbyBannerData>();

	public LobbyBannerNoticeData(Dictionary<string, object> data)
	{
		_data = data;

		Dictionary<string, object>[] banners = Utility.GetValue<Dictionary<string, object>[]>(_data, "banner_notices");
		foreach (Dictionary<string, object> banner in banners)
		{
			_banners.Add(new LobbyBannerData(banner));
		}
	}

	public int DisplayInterval
	{
		get { return Utility.GetValue<int>(_settings, "display_interval_ms"); }
	}

	public List<LobbyBannerData> Banners
	{
		get { return _banners; }
	}

	private Dictionary<string, object> _settings
	{
		get { return Utility.GetValue<Dictionary<string, object>>(_data, "settings"); }
	}
}
