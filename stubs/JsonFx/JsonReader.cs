// Stand-in for JsonFx.Json.JsonReader: parses with System.Text.Json into dictionaries, arrays and numbers, or into typed objects (type hints, converters, public fields and properties).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace JsonFx.Json
{
	public class JsonReader
	{
		private static readonly ConcurrentDictionary<string, Type> HintedTypes = new ConcurrentDictionary<string, Type>();
		private readonly string _text;
		private readonly JsonReaderSettings _settings;

		public JsonReader(string input) : this(input, new JsonReaderSettings()) {}

		public JsonReader(TextReader input) : this(input.ReadToEnd(), new JsonReaderSettings()) {}

		public JsonReader(TextReader input, JsonReaderSettings settings) : this(input.ReadToEnd(), settings) {}

		public JsonReader(string input, JsonReaderSettings settings)
		{
			_text = input;
			_settings = settings;
		}

		public object Deserialize()
		{
			return Deserialize<object>();
		}

		public T Deserialize<T>()
		{
			var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
			using (JsonDocument document = JsonDocument.Parse(_text, options))
				return (T)Convert(Untyped(document.RootElement), typeof(T));
		}

		// JSON as JsonFx gives it untyped: objects as dictionaries, arrays of one item type as arrays of that type,
		// integers as int (long when larger), other numbers as double; type hints are applied here.
		private object Untyped(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var dictionary = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
						dictionary[p.Name] = Untyped(p.Value);
					object hint;
					if (_settings.TypeHintName != null && dictionary.TryGetValue(_settings.TypeHintName, out hint) && hint is string)
						return Convert(dictionary, HintedType((string)hint));
					return dictionary;
				case JsonValueKind.Array:
					object[] items = e.EnumerateArray().Select(Untyped).ToArray();
					Type itemType = items.Length > 0 && items.All(i => i != null && i.GetType() == items[0].GetType()) ? items[0].GetType() : typeof(object);
					Array array = Array.CreateInstance(itemType, items.Length);
					Array.Copy(items, array, items.Length);
					return array;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					int i32; long i64;
					if (e.TryGetInt32(out i32)) return i32;
					if (e.TryGetInt64(out i64)) return i64;
					return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		private static Type HintedType(string name)
		{
			return HintedTypes.GetOrAdd(name, n => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n)).FirstOrDefault(t => t != null)
				?? Type.GetType(n) ?? throw new JsonException("Unknown type hint " + n));
		}

		private object Convert(object value, Type type)
		{
			if (value == null || type == typeof(object) || type.IsInstanceOfType(value))
				return value;
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				return Convert(value, underlying);
			var dictionary = value as Dictionary<string, object>;
			JsonConverter converter = _settings.GetConverter(type);
			if (converter != null && dictionary != null)
				return converter.ReadJson(type, dictionary);
			if (type.IsEnum)
				return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value);
			var array = value as Array;
			if (array != null)
				return ConvertList(array, type);
			if (dictionary != null)
				return ConvertObject(dictionary, type);
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		private object ConvertList(Array items, Type type)
		{
			if (type.IsArray)
			{
				Array result = Array.CreateInstance(type.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++)
					result.SetValue(Convert(items.GetValue(i), type.GetElementType()), i);
				return result;
			}
			if (type.IsInterface)
			{
				Type itemType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
				return ConvertList(items, type.IsGenericType ? typeof(List<>).MakeGenericType(itemType) : typeof(object[]));
			}
			var list = (IList)Activator.CreateInstance(type);
			Type elementType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
			foreach (object item in items)
				list.Add(Convert(item, elementType));
			return list;
		}

		private object ConvertObject(Dictionary<string, object> values, Type type)
		{
			if (type.IsInterface && type.IsGenericType)
				type = typeof(Dictionary<,>).MakeGenericType(type.GetGenericArguments());
			var dictionary = Activator.CreateInstance(type, true) as IDictionary;
			if (dictionary != null)
			{
				Type valueType = type.IsGenericType ? type.GetGenericArguments()[1] : typeof(object);
				foreach (var pair in values)
					dictionary[pair.Key] = Convert(pair.Value, valueType);
				return dictionary;
			}
			object result = Activator.CreateInstance(type, true);
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
			foreach (var pair in values)
			{
				FieldInfo field = type.GetField(pair.Key, flags);
				PropertyInfo property = field == null ? type.GetProperty(pair.Key, flags) : null;
				if (field != null)
					field.SetValue(result, Convert(pair.Value, field.FieldType));
				else if (property != null && property.CanWrite)
					property.SetValue(result, Convert(pair.Value, property.PropertyType));
			}
			return result;
		}
	}
}
