/*
 * Keeps one persistent instance that maps resource GUIDs to Resources paths and records maps, both
 * read from a text manifest. It also holds unit, ability and effect stats in online and offline
 * dictionary sets, and indexes unit prefabs by name. Every static accessor reads through
 * _instance, so it needs Awake to have run. Stats come from the server config when it has a value
 * and from the bundled asset otherwise. Config changes reload them. Lookups pick the offline set
 * only when the current main game is marked offline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using TickShared;
using UnityEngine;
public class ResourceManager : MonoBehaviour
{
	#region Declarations
	
	#region Classes

	/// <summary>
	/// Name is the map's file name and TextGuid is the GUID from its manifest line. HasScene
	/// becomes true only when a later "Scene:" line names the same map.
	/// </summary>
	public class MapData
	{
		public string Name;
		public string TextGuid;
		public bool HasScene;
		
		public MapData(string name, string textGuid)
		{
			Name = name;
			TextGuid = textGuid;
			HasScene = false;
		}
	}
	
	
	public struct ResourceManifestData
	{
		public Dictionary<string, string> GuidToPath;
		public Dictionary<string, MapData> MapNameToData;
	}

	#endregion	
	
	#region Public
	
	/// <summary>
	/// A manifest line whose first token equals this marks a scene. Such a line sets HasScene on
	/// the matching map and is never added to GuidToPath.
	/// </summary>
	public const string kResourceManifestResourceToken = "Scene:";
	
	#endregion
	
	#region Private
	
	/// <summary>
	/// Any manifest path that starts with this prefix is recorded as a map.
	/// </summary>
	private const string kMapsPath = "Maps";
	private const string kSerializedProtoPath = "ClientStats";
	private const string kSerializedProtoVersionPath = "ClientStatsVersion";

	/// <summary>
	/// Set by the first instance to wake; any later instance destroys its own GameObject in Awake.
	/// </summary>
	private static ResourceManager _instance = null;
	
	#endregion
	
	#region Exposed members

	/// <summary>
	/// Indexed in Awake by GameObject name; when two prefabs share a name, the earlier one in the
	/// array is kept.
	/// </summary>
	public GameObject[] UnitPrefabs;

	#endregion
	
	#region Dictionaries
	
	private Dictionary<string, string> _resourceGuidToPath;
	private Dictionary<string, ClientEffectStats> _onlineClientEffectStats;
	private Dictionary<string, ClientUnitStats> _onlineClientUnitStats;
	private Dictionary<string, ClientAbilityStats> _onlineClientAbilityStats;
	private Dictionary<string, ClientEffectStats> _offlineClientEffectStats;
	private Dictionary<string, ClientUnitStats> _offlineClientUnitStats;
	private Dictionary<string, ClientAbilityStats> _offlineClientAbilityStats;
	private Dictionary<string, MapData> _maps;
	private Dictionary<string, GameObject> _unitNameToPrefab;
	
	#endregion
	
	#endregion
	
	#region Lists
	
	/// <summary>
	/// Keeps only keys of the form "unit_" followed by digits. It sorts them by the number
	/// Utility.ExtractNumber returns, not by string order, and builds a new list on each read.
	/// </summary>
	public static List<string> Units
	{
		get
		{
			Regex unitNameRegex = new Regex("^unit_[0-9]+$");
			
			List<string> _unitNames = new List<string>();
			foreach (string key in _clientUnitStatsDict.Keys)
			{
				if (unitNameRegex.IsMatch(key))
				{
					_unitNames.Add(key);
				}
			}
			
			_unitNames.Sort(
				delegate (string x, string y)
				{
					return Utility.ExtractNumber(x).CompareTo(Utility.ExtractNumber(y));
				}
			);
			
			return _unitNames;
		}
	}

	/// <summary>
	/// Returns a sorted copy of the map names, so callers can change it without touching the
	/// manifest data.
	/// </summary>
	public static List<string> Maps
	{
		get 
		{
			List<string> maps = new List<string>(_instance._maps.Keys);
			maps.Sort();
			return maps;
		}
	}
	
	#endregion
	#region Properties
	
	/// <summary>
	/// Uses the offline table only when a main game is set and marked offline. With no main game
	/// info, as in army management, it uses the online table.
	/// </summary>
	private static Dictionary<string, ClientEffectStats> _clientEffectStatsDict
	{
		get
		{
			bool isOffline = (SceneManager.MainGameInfo != null && SceneManager.MainGameInfo.IsOffline);

			return isOffline ? _instance._offlineClientEffectStats : _instance._onlineClientEffectStats;
		}
	}
	
	private static Dictionary<string, ClientUnitStats> _clientUnitStatsDict
	{
		get
		{
			bool isOffline = (SceneManager.MainGameInfo != null && SceneManager.MainGameInfo.IsOffline);

			return isOffline ? _instance._offlineClientUnitStats : _instance._onlineClientUnitStats;
		}
	}
	
	private static Dictionary<string, ClientAbilityStats> _clientAbilityStatsDict
	{
		get
		{
			bool isOffline = (SceneManager.MainGameInfo != null && SceneManager.MainGameInfo.IsOffline);

			return isOffline ? _instance._offlineClientAbilityStats : _instance._onlineClientAbilityStats;
		}
	}
	
	#endregion
	
	#region Static methods
	
	/// <summary>
	/// Returns null when no map has that name.
	/// </summary>
	public static MapData MapDataWithName(string name) 
	{
		MapData mapData = null;
		
		_instance._maps.TryGetValue(name, out mapData);
		
		return mapData;
	}

	/// <summary>
	/// Loads the asset but does not instantiate it. For a GameObject asset, it returns the object
	/// itself when T is GameObject, or its root component when T derives from MonoBehaviour. Any
	/// other T gives null. An unknown GUID, a failed load or a type mismatch also gives null.
	/// </summary>
	public static T ResourceWithGuid<T>(string guid)
		where T : UnityEngine.Object
	{
		T resource = null;
		string resourcePath;
		
		if (_instance._resourceGuidToPath.TryGetValue(guid, out resourcePath))
		{
			UnityEngine.Object asset = Resources.Load(resourcePath);
			
			if (asset != null)
			{
				// If this is a GameObject, convert it to the requested component.
				if (asset is GameObject)
				{
					if (typeof(T).Equals(typeof(GameObject)))
					{
						resource = asset as T;
					}
					else if (typeof(T).IsSubclassOf(typeof(MonoBehaviour)))
					{
						resource = (asset as GameObject).GetComponent(typeof(T)) as T;
					}
				}
				else
				{
					resource = asset as T;
				}
			}
		}
		
		return resource;
	}

	/// <summary>
	/// The prefab registered under the unit's name wins. The GUID fallback is used only when no
	/// prefab has that name, so a named prefab without Attributes returns null instead of falling
	/// back.
	/// </summary>
	public static Attributes InstantiateUnitPrefab(string unitName, string fallbackGuid)
	{
		Attributes unit = null;
		GameObject prefab = null;

		if(_instance._unitNameToPrefab.TryGetValue(unitName, out prefab))
		{
			GameObject go = Instantiate(prefab) as GameObject;
			if(go != null)
			{
				unit = go.GetComponent<Attributes>();
			}
		}
		else
		{
			// fall back to guids until all unit prefabs are in the manifest
			unit = InstantiatePrefabWithGuid<Attributes>(fallbackGuid);
		}

		return unit;
	}
	
	/// <summary>
	/// Returns null when the GUID lookup fails; otherwise it returns a new instance at the given
	/// position and rotation.
	/// </summary>
	public static T InstantiatePrefabWithGuid<T>(string guid, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
		where T : UnityEngine.Object
	{
		T prefab = ResourceWithGuid<T>(guid);
		
		if (prefab != null)
		{
			prefab = Instantiate(prefab, position, rotation) as T;
		}
		
		return prefab;
	}

	/// <summary>
	/// Each stats getter returns null for an unknown name and reads from the online or offline
	/// table chosen at the moment of the call.
	/// </summary>
	public static ClientUnitStats GetClientUnitStats(string unitName)
	{
		ClientUnitStats clientUnitStats = null;
		_clientUnitStatsDict.TryGetValue(unitName, out clientUnitStats);
		return clientUnitStats;
	}
	
	public static ClientEffectStats GetClientEffectStats(string effectName)
	{
		ClientEffectStats clientEffectStats;
		if(_clientEffectStatsDict.TryGetValue(effectName, out clientEffectStats))
		{
			return clientEffectStats;
		}
		else
		{
			return null;
		}
	}

	public static ClientAbilityStats GetClientAbilityStats(string abilityName)
	{
		ClientAbilityStats clientAbilityStats;
		if(_clientAbilityStatsDict.TryGetValue(abilityName, out clientAbilityStats))
		{
			return clientAbilityStats;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Parses the manifest one line at a time. Text after '#' is removed, whitespace is trimmed,
	/// and the line is split on single spaces; lines with fewer than two tokens are skipped and
	/// extra tokens are ignored. For example, "a1 Maps/Forest" adds map "Forest" with TextGuid "a1"
	/// and maps a1 to "Maps/Forest". A later "Scene: Forest" then sets HasScene. If the manifest
	/// asset is missing, both dictionaries come back empty.
	/// </summary>
	public static ResourceManifestData LoadResourceManifest()
	{
		ResourceManifestData output;
		output.GuidToPath = new Dictionary<string, string>();
		output.MapNameToData = new Dictionary<string, MapData>();

		TextAsset manifestAsset = Resources.Load("ResourceManifest") as TextAsset;
		
		if (manifestAsset == null)
		{
			return output;
		}
		
		string[] manifestLines = manifestAsset.text.Split('\n');
		
		foreach (string line in manifestLines)
		{
			string content = line;
			
			// Remove trailing comments.
			int indexOfCommentOperator = content.IndexOf('#');
			
			if (indexOfCommentOperator >= 0)
			{
				content = content.Substring(0, indexOfCommentOperator);
			}
			
			// Remove surrounding whitespace.
			content = content.Trim();
			
			// Skip blank lines.
			if (content.Length == 0)
			{
				continue;
			}
			
			string[] tokens = content.Split(' ');
			
			// Must be at least two tokens.
			if (tokens.Length < 2)
			{
				continue;
			}
			
			// Collect maps.
			string guid = tokens[0];
			// Tokens come from a split on single spaces, so two spaces in a row make an empty path
			// token.
			string path = tokens[1];

			if (path.StartsWith(kMapsPath))
			{
				string mapName = Path.GetFileName(path);
				
				if (!output.MapNameToData.ContainsKey(mapName))
				{
					output.MapNameToData.Add(mapName, new MapData(mapName, guid));
				}
			}
			
			// Handle scenes.
			if (guid == kResourceManifestResourceToken)
			{
				MapData mapData;
				
				// Only a map listed before this line can be found, so the order of lines in the
				// manifest matters.
				if (output.MapNameToData.TryGetValue(path, out mapData))
				{
					mapData.HasScene = true;
				}
			}
			else
			{			
				// Dictionary.Add throws on a repeated GUID, which stops the parse.
				output.GuidToPath.Add(guid, path);
			}
		}
		
		return output;
	}

	#endregion
	#region Unity methods

	/// <summary>
	/// Stats are loaded before the manifest, and DontDestroyOnLoad keeps this instance through the
	/// LoadLevel calls that scene transitions make.
	/// </summary>
	protected virtual void Awake()
	{
		if (_instance != null)
		{
			Destroy(gameObject);
		}
		else
		{
			_instance = this;
	
			LoadClientStats();

			ResourceManifestData manifestData = LoadResourceManifest();
			
			_resourceGuidToPath = manifestData.GuidToPath;
			_maps = manifestData.MapNameToData;
			_unitNameToPrefab = new Dictionary<string, GameObject>();
			
			foreach( GameObject unitPrefab in UnitPrefabs )
			{
				if(!_unitNameToPrefab.ContainsKey(unitPrefab.name))
				{
					_unitNameToPrefab.Add(unitPrefab.name, unitPrefab);
				}
			}
			
			DontDestroyOnLoad(gameObject);
		}
	}
	
	protected virtual void Start()
	{
		ConfigManager.ConfigChanged += HandleConfigChanged;
	}
	
	protected virtual void OnDestroy()
	{
		ConfigManager.ConfigChanged -= HandleConfigChanged;
	}

	#endregion	
	
	#region Client stats loading.
	
	/// <summary>
	/// Any change to the client stats config rebuilds all six stats dictionaries from scratch.
	/// </summary>
	private void HandleConfigChanged(List<ConfigKey> changedConfigs)
	{
		if (changedConfigs.Contains(ConfigKey.ClientStats))
		{
			LoadClientStats();
		}
	}

	/// <summary>
	/// Online stats come from the base64 config value when one exists. Otherwise the bundled bytes
	/// and the trimmed version text are written to the config, and the online tables are filled
	/// from the bundled bytes. The offline tables always use the bundled bytes.
	/// </summary>
	private void LoadClientStats()
	{
		// Initialize containers
		_onlineClientUnitStats = new Dictionary<string, ClientUnitStats>();
		_onlineClientAbilityStats = new Dictionary<string, ClientAbilityStats>();
		_onlineClientEffectStats = new Dictionary<string, ClientEffectStats>();

		_offlineClientUnitStats = new Dictionary<string, ClientUnitStats>();
		_offlineClientAbilityStats = new Dictionary<string, ClientAbilityStats>();
		_offlineClientEffectStats = new Dictionary<string, ClientEffectStats>();

		byte[] onlineClientStatsBytes = null;
		byte[] offlineClientStatsBytes = null;
		TextAsset offlineClientStatsAsset = Resources.Load(kSerializedProtoPath) as TextAsset;
		TextAsset clientStatsVersionAsset = Resources.Load(kSerializedProtoVersionPath) as TextAsset;

		ConfigValue config = ConfigManager.GetConfig(ConfigKey.ClientStats);
		if (config != null && config.Value != null) {
			// Load from the server
			onlineClientStatsBytes = Convert.FromBase64String(config.Value as string);
		} else {
			// Load from disk, and submit
			ConfigManager.SetConfig(
				ConfigKey.ClientStats,
				Convert.ToBase64String(offlineClientStatsAsset.bytes),
				clientStatsVersionAsset.text.Trim()
			);
		}

		offlineClientStatsBytes = offlineClientStatsAsset.bytes;

		if (onlineClientStatsBytes != null) {
			LoadStats(onlineClientStatsBytes, false);
		} else {
			LoadStats(offlineClientStatsBytes, false);
		}

		LoadStats(offlineClientStatsBytes, true);
	}

	/// <summary>
	/// The first entry seen for each TickObjectName is kept. Top-level effects load first, then
	/// abilities and their effects, then units with their nested abilities and effects. Nested
	/// children are added only when their parent ability or unit was newly added.
	/// </summary>
	private void LoadStats(byte[] clientStatsBytes, bool offline)
	{
		Dictionary<string, ClientUnitStats> unitStatsMap = offline ? _offlineClientUnitStats : _onlineClientUnitStats;
		Dictionary<string, ClientAbilityStats> abilityStatsMap = offline ? _offlineClientAbilityStats : _onlineClientAbilityStats;
		Dictionary<string, ClientEffectStats> effectStatsMap = offline ? _offlineClientEffectStats : _onlineClientEffectStats;

		ClientStats clientStats = ClientStats.Deserialize(clientStatsBytes);

		foreach (ClientEffectStats clientEffectStats in clientStats.EffectStats)
		{
			if(!effectStatsMap.ContainsKey(clientEffectStats.TickObjectName))
			{
				effectStatsMap.Add(clientEffectStats.TickObjectName, clientEffectStats);
			}
		}
		
		foreach (ClientAbilityStats clientAbilityStats in clientStats.AbilityStats)
		{
			if(!abilityStatsMap.ContainsKey(clientAbilityStats.TickObjectName))
			{
				abilityStatsMap.Add(clientAbilityStats.TickObjectName, clientAbilityStats);
				
				foreach (ClientEffectStats clientEffectStats in clientAbilityStats.EffectStats)
				{
					if(!effectStatsMap.ContainsKey(clientEffectStats.TickObjectName))
					{
						effectStatsMap.Add(clientEffectStats.TickObjectName, clientEffectStats);
					}
				}
			}
		}

		foreach (ClientUnitStats clientUnitStats in clientStats.UnitStats)
		{
			if(!unitStatsMap.ContainsKey(clientUnitStats.TickObjectName))
			{
				unitStatsMap.Add(clientUnitStats.TickObjectName, clientUnitStats);
				
				foreach (ClientAbilityStats clientAbilityStats in clientUnitStats.Abilities)
				{
					if(!abilityStatsMap.ContainsKey(clientAbilityStats.TickObjectName))
					{
						abilityStatsMap.Add(clientAbilityStats.TickObjectName, clientAbilityStats);
						
						foreach (ClientEffectStats clientEffectStats in clientAbilityStats.EffectStats)
						{
							if(!effectStatsMap.ContainsKey(clientEffectStats.TickObjectName))
							{
								effectStatsMap.Add(clientEffectStats.TickObjectName, clientEffectStats);
							}
						}
					}
				}
			}
		}
	}
	
	#endregion	
}
