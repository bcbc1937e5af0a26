/*
 * Wraps the decoded news config, converting each entry of the news_notices array into a
 * LobbyNewsData once at construction and exposing them in their original order.
 */
using System.Collections.Generic;

public class LobbyNewsNoticeData
{
	private Dictionary<string, object> _data;
	private List<LobbyNewsData> _newsItems = new List<LobbyNewsData>();

	public LobbyNewsNoticeData(Dictionary<string, object> data)
	{
		_data = data;

		Dictionary<string, object>[] newsNotices = Utility.GetValue<Dictionary<string, object>[]>(_data, "news_notices");
		foreach (Dictionary<string, object> newsItem in newsNotices)
		{
			_newsItems.Add(new LobbyNewsData(newsItem));
		}
	}

	public List<LobbyNewsData> NewsItems
	{
		get { return _newsItems; }
	}
}
