// Stand-in for JsonFx.Json.JsonReaderSettings: holds the type-hint key and the type converters a JsonReader uses.
using System;
using System.Collections.Generic;

namespace JsonFx.Json
{
	public class JsonReaderSettings
	{
		private readonly List<JsonConverter> _converters = new List<JsonConverter>();

		public string TypeHintName { get; set; }

		public void AddTypeConverter(JsonConverter converter)
		{
			_converters.Add(converter);
		}

		internal JsonConverter GetConverter(Type type)
		{
			return _converters.Find(c => c.CanConvert(type));
		}
	}
}
