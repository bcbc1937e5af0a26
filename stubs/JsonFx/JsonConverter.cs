// Stand-in for JsonFx.Json.JsonConverter: lets a converter read and write a type as a dictionary of raw JSON values.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace JsonFx.Json
{
	public abstract class JsonConverter
	{
		public abstract bool CanConvert(Type type);

		public abstract object ReadJson(Type type, Dictionary<string, object> values);

		public abstract Dictionary<string, object> WriteJson(Type type, object value);

		protected float CastFloat(object value)
		{
			return Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}
	}
}
