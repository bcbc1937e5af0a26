/*
 * Maps map ids to asset and display info, loaded lazily into a static dictionary. The first lookup
 * deserializes the MapData text resource as JSON, and later lookups reuse that dictionary.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class MapData {
	public class MapInfo {
		public string Id;
		public string AssetName;
		public string DisplayName;
		public string ImageName;
	}

	private const string kMapDataPath = "MapData";
	private static bool _loaded = false;
	private static IDictionary<string, MapInfo> _mapData = null;

	public static MapInfo MapInfoFromId(string id) {
		if (!_loaded) {
			Load();
		}

		// The indexer throws KeyNotFoundException for an id absent from the JSON.
		return _mapData[id];
	}

	private static void Load() {
		TextAsset textAsset = Resources.Load(kMapDataPath) as TextAsset;
		using (TextReader textReader = new StringReader(textAsset.text)) {
			JsonFx.Json.JsonReader jsonReader = new JsonFx.Json.JsonReader(textReader);
			_mapData = jsonReader.Deserialize<Dictionary<string, MapInfo>>();
		}
		// The flag is set only after deserialization returns, so if loading throws, the next
		// lookup tries again.
		_loaded = true;
	}
}
