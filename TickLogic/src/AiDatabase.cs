/*
 * Loads AI configuration and per-unit AI stats from JSON text through JsonFx, where a
 * TickConverter is registered and a "__type" property picks each object's concrete type, and keeps
 * them in a lazily created shared instance. LoadDefaultData loads the config first and then the
 * unit stats. Unit stats pile up across load calls, while each config load replaces the previous
 * config. ReleaseInstance drops the shared instance, so the next Instance access starts again from
 * an empty database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using JsonFx.Json;

namespace TickLogic
{
    // Helper class to read the files, and provide access to the corresponding stats
    public class AiDatabase
    {
        private const string kDefaultAiUnitStatsPath = "Resources/Stats/AiUnitStats.txt";
        private const string kDefaultConfigPath = "Resources/Stats/AiConfig.txt";

        public class InvalidStatsException : Exception
        {
            public InvalidStatsException(string name)
                : base(string.Format("[InvalidStats] Could not parse: {0}", name))
            {
            }
        }

        public class DuplicateStatsException : Exception
        {
            public DuplicateStatsException(string name)
                : base(string.Format("[DuplicateStats] {0} already exists in game database", name))
            {
            }
        }

        private static AiDatabase _instance;
        public static AiDatabase Instance
        {
            get
            {
                // Created on first access, and again after ReleaseInstance has cleared the field.
                if (_instance == null)
                {
                    _instance = new AiDatabase();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Keyed by each entry's TargetTickObjectName; nothing here removes entries, so repeated
        /// loads add to the same map.
        /// </summary>
        private Dictionary<string, AiUnitStats> _aiUnitStats;
        public AiConfig Config { get { return _config; } }
        
        /// <summary>
        /// Starts as a default AiConfig so Config is non-null before any file is loaded.
        /// </summary>
        private AiConfig _config;
        public Dictionary<string, AiUnitStats> AiUnitStats { get { return _aiUnitStats; } }

        public AiDatabase()
        {
            _aiUnitStats = new Dictionary<string, AiUnitStats>();
            _config = new AiConfig();
        }

        public static void ReleaseInstance()
        {
            _instance = null;
        }

        public AiUnitStats AiStatsForUnit(string tickObjectUnitName)
        {
            AiUnitStats aiUnitStats = null;
            // TryGetValue sets the out value to null on a miss, so an unknown name returns null
            // rather than throwing.
            _aiUnitStats.TryGetValue(tickObjectUnitName, out aiUnitStats);
            return aiUnitStats;
        }

        public void LoadDefaultData()
        {
            LoadAiConfig(kDefaultConfigPath);
            LoadAiUnitStats(kDefaultAiUnitStatsPath);
        }

        public void LoadDefaultData(string path)
        {
            // The prefix is joined with "/", so "Data" gives "Data/Resources/Stats/AiConfig.txt".
            LoadAiConfig(path + "/" + kDefaultConfigPath);
            LoadAiUnitStats(path + "/" + kDefaultAiUnitStatsPath);
        }

        public void LoadAiUnitStats(string path)
        {
            LoadAiUnitStats(new StreamReader(path));
        }

        public void LoadAiConfig(string path)
        {
            LoadAiConfig(new StreamReader(path));
        }

        public void LoadAiUnitStats(TextReader textReader)
        {
            JsonReaderSettings jsonSettings = new JsonReaderSettings();
            jsonSettings.AddTypeConverter(new TickConverter());
            jsonSettings.TypeHintName = "__type";
            JsonReader reader = new JsonReader(textReader, jsonSettings);

            // If deserialization throws, the error is only logged and stats stays null, so the
            // early return below leaves the map unchanged.
            IList stats = null;
            try
            {
                stats = reader.Deserialize<IList>();
            }
            catch (Exception error)
            {
                Logging.LogError(Logging.Category.Resource, error.ToString());
            }
            if (null == stats)
            {
                return;
            }

            // Entries before a failing one stay in the map when an exception is thrown partway
            // through the list.
            foreach (object init in stats)
            {
                AiUnitStats aiUnitStats = init as AiUnitStats;
                // An entry counts only if the type hint produced an AiUnitStats and it names a
                // target object.
                if (null != aiUnitStats && null != aiUnitStats.TargetTickObjectName)
                {
                    AiUnitStats existingInitData;
                    if (!_aiUnitStats.TryGetValue(aiUnitStats.TargetTickObjectName, out existingInitData))
                    {
                        _aiUnitStats.Add(aiUnitStats.TargetTickObjectName, aiUnitStats);
                    }
                    else
                    {
                        // Names already loaded by earlier calls count too, so loading the same
                        // file twice throws on its first entry.
                        throw new DuplicateStatsException(aiUnitStats.TargetTickObjectName);
                    }
                }
                else
                {
                    // For an entry that did not become AiUnitStats, its TargetTickObjectName is
                    // used in the message when it is a dictionary that has one; otherwise the
                    // entry's ToString() is used.
                    Dictionary<string, object> dictionary = init as Dictionary<string, object>;
                    string invalid;
                    object invalidName;
                    if (null != dictionary && dictionary.TryGetValue("TargetTickObjectName", out invalidName))
                    {
                        invalid = invalidName.ToString();
                    }
                    else
                    {
                        invalid = init.ToString();
                    }
                    throw new InvalidStatsException(invalid);
                }
            }
        }

        public void LoadAiConfig(TextReader textReader)
        {
            JsonReaderSettings jsonSettings = new JsonReaderSettings();
            jsonSettings.AddTypeConverter(new TickConverter());
            jsonSettings.TypeHintName = "__type";
            JsonReader reader = new JsonReader(textReader, jsonSettings);

            object obj = null;
            try
            {
                // Deserializing as object lets the "__type" hint decide the resulting type.
                obj = reader.Deserialize<object>();
            }
            catch (Exception error)
            {
                Logging.LogError(Logging.Category.Resource, error.ToString());
            }

            // A parse failure leaves obj null, so unlike the unit stats path this throws with
            // "null". The current config stays in place in that case.
            AiConfig config = obj as AiConfig;
            if (null != config)
            {
                _config = config;
            }
            else
            {
                throw new InvalidStatsException(null != obj ? obj.ToString() : "null");
            }
        }
    }
}
