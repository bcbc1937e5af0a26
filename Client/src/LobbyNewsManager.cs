/*
 * Fills the serialized news slots from the NewsNotices config. It handles the current value at
 * Start and then every later change, decoding the JSON into LobbyNewsNoticeData and assigning
 * items to slots in order.
 */
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using UnityEngine;

public class LobbyNewsManager : MonoBehaviour
{
	[SerializeField]
	private LobbyNewsItem[] _featureItems;

	protected virtual void Start()
	{
		var configsList = new List<ConfigKey>() { ConfigKey.NewsNotices };
		HandleConfigChanged(configsList);

		ConfigManager.ConfigChanged += HandleConfigChanged;
	}

	protected virtual void OnDestroy()
	{
		ConfigManager.ConfigChanged -= HandleConfigChanged;
	}

	private void HandleConfigChanged(List<ConfigKey> changedConfigs)
	{
		if (changedConfigs.Contains(ConfigKey.NewsNotices))
		{
			string configJson = null;
			ConfigValue config = ConfigManager.GetConfig(ConfigKey.NewsNotices);
			// A missing config or value leaves the slots as they are.
			if (config != null && config.Value != null)
			{
				configJson = config.Value as string;
			}
			else
			{
				return;
			}

			using (TextReader reader = new StringReader(configJson))
			{
				JsonReader jsonReader = new JsonReader(reader);
				LobbyNewsNoticeData news = new LobbyNewsNoticeData(jsonReader.Deserialize<Dictionary<string, object>>());
				UpdateNewsItems(news);
			}
		}
	}

	private void UpdateNewsItems(LobbyNewsNoticeData newsNoticeData)
	{
		// Slots beyond the number of news items are cleared, and news items beyond the number of
		// slots are not shown.
		for (int i = 0; i < _featureItems.Length; ++i)
		{
			if (i >= newsNoticeData.NewsItems.Count)
			{
				_featureItems[i].Set(null);
			}
			else
			{
				_featureItems[i].Set(newsNoticeData.NewsItems[i]);
			}
		}
	}
}
