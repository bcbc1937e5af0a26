using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using JsonFx.Json;

namespace TickLogic
{
	/// <summary>
	/// Store of the game's stats (by TickObjectName), map texts (by map name) and global config; creates tick
	/// objects by name as the class their data's TickObjectType names.
	/// </summary>
	public class GameDatabase
	{
		public class DuplicateStatsException : Exception
		{
			public DuplicateStatsException(string name)
				: base(string.Format("[DuplicateStats] {0} already exists in game database", name))
			{
			}
		}

		public class DuplicateMapException : Exception
		{
			public DuplicateMapException(string name)
				: base(string.Format("[DuplicateMap] {0} already exists in game database", name))
			{
			}
		}

		private static GameDatabase _instance;
		public static GameDatabase Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GameDatabase();
				}
				return _instance;
			}
		}

		/// <summary>
		/// The next Instance access builds a fresh, empty store.
		/// </summary>
		public static void ReleaseInstance()
		{
			_instance = null;
		}

		private readonly Dictionary<string, SerializedData> _data = new Dictionary<string, SerializedData>();
		private readonly Dictionary<string, string> _maps = new Dictionary<string, string>();
		private GlobalConfig _globalConfig = new GlobalConfig();

		public GlobalConfig GlobalConfig { get { return _globalConfig; } }

		/// <summary>
		/// Null for an unknown name or data of another type.
		/// </summary>
		public T SerializedDataWithName<T>(string name) where T : SerializedData
		{
			SerializedData data;
			_data.TryGetValue(name, out data);
			return data as T;
		}

		/// <summary>
		/// Null for an unknown name or an object that is no T.
		/// </summary>
		public T Instantiate<T>(Game game, string name) where T : TickObject
		{
			SerializedData data = SerializedDataWithName<SerializedData>(name);
			return data == null ? null : Create<T>(game, name, data);
		}

		public T Instantiate<T>(Game game, EffectStats stats) where T : TickObject
		{
			return Create<T>(game, stats.TickObjectName, stats);
		}

		private static T Create<T>(Game game, string name, SerializedData data) where T : TickObject
		{
			Type type = typeof(GameDatabase).Assembly.GetType(data.TickObjectType);
			T obj = type == null ? null : Activator.CreateInstance(type, true) as T;
			if (obj != null)
			{
				obj.InitializeObject(game, name, data);
			}
			return obj;
		}

		public Map InstantiateMapWithName(Game game, string mapName)
		{
			Map map = new Map();
			map.InitializeObject(game, mapName, null);
			map.LoadFromText(_maps[mapName]);
			return map;
		}

		public void LoadMapData(string mapName, string text)
		{
			if (_maps.ContainsKey(mapName))
			{
				throw new DuplicateMapException(mapName);
			}
			_maps.Add(mapName, text);
		}

		/// <summary>
		/// Reads one JSON list of stats with "__type" hints. A parse failure is logged and adds nothing; a repeated
		/// name or an entry that is no named SerializedData throws, keeping the entries before it.
		/// </summary>
		public void LoadObjectData(TextReader textReader)
		{
			IList stats = null;
			try
			{
				stats = Reader(textReader).Deserialize<IList>();
			}
			catch (Exception error)
			{
				Logging.LogError(Logging.Category.Resource, error.ToString());
			}
			if (null == stats)
			{
				return;
			}

			foreach (object init in stats)
			{
				SerializedData data = init as SerializedData;
				if (null == data || null == data.TickObjectName)
				{
					throw new AiDatabase.InvalidStatsException(init == null ? "null" : init.ToString());
				}
				if (_data.ContainsKey(data.TickObjectName))
				{
					throw new DuplicateStatsException(data.TickObjectName);
				}
				_data.Add(data.TickObjectName, data);
			}
		}

		public void LoadGlobalConfig(TextReader textReader)
		{
			object obj = Reader(textReader).Deserialize<object>();
			GlobalConfig config = obj as GlobalConfig;
			if (null == config)
			{
				throw new AiDatabase.InvalidStatsException(null != obj ? obj.ToString() : "null");
			}
			_globalConfig = config;
		}

		private static JsonReader Reader(TextReader textReader)
		{
			JsonReaderSettings jsonSettings = new JsonReaderSettings();
			jsonSettings.AddTypeConverter(new TickConverter());
			jsonSettings.TypeHintName = "__type";
			return new JsonReader(textReader, jsonSettings);
		}
	}
}
