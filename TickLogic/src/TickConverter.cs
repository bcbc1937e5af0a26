/*
 * JsonFx converter for Vector2, Vector3, Vector2i and pairs of a Vector2i with an int or a float.
 * Vectors map to "x", "y" and, for Vector3, "z" keys. Pairs map to "f" for the first value and "s"
 * for the second. Reading a pair reads "f" again through ReadJson as a nested Vector2i dictionary.
 * Any other type throws NotImplementedException in both directions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JsonFx.Json;
using TickShared;

namespace TickLogic
{
    public class TickConverter : JsonConverter
    {
        public override bool CanConvert(Type type)
        {
            // Matches exact types only; a Pair with any other type arguments is not claimed.
            return type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector2i) || type == typeof(Pair<Vector2i, int>) || type == typeof(Pair<Vector2i, float>);
        }

        public override object ReadJson(Type type,
                                        Dictionary<string, object> values)
        {
            // A missing key makes the dictionary indexer throw KeyNotFoundException.
            if(type == typeof(Vector2)) {
                return new Vector2(
                    CastFloat(values["x"]),
                    CastFloat(values["y"]));
            } else if(type == typeof(Vector3)) {
                return new Vector3(
                    CastFloat(values["x"]),
                    CastFloat(values["y"]),
                    CastFloat(values["z"]));
            } else if(type == typeof(Vector2i)) {
                // Convert.ToInt32 rounds fractional numbers to the nearest even integer, so 2.5
                // reads as 2 and 3.5 as 4.
                return new Vector2i(
                    Convert.ToInt32(values["x"]),
                    Convert.ToInt32(values["y"]));
            } else if(type == typeof(Pair<Vector2i, int>)) {
                // "f" must already be parsed as a Dictionary<string, object>; anything else fails
                // the cast.
                return new Pair<Vector2i, int>((Vector2i)ReadJson(typeof(Vector2i), (Dictionary<string, object>)values["f"]),
                                               Convert.ToInt32(values["s"]));
            } else if(type == typeof(Pair<Vector2i, float>)) {
                return new Pair<Vector2i, float>((Vector2i)ReadJson(typeof(Vector2i), (Dictionary<string, object>)values["f"]),
                                                 CastFloat(values["s"]));
            } else {
                throw new NotImplementedException("Can only read Vector[2i|2|3], Pair<Vector2i,[float|int]>. Not objects of type " + type);
            }
        }

        public override Dictionary<string, object> WriteJson(Type type,
                                                             object value)
        {
            if(type == typeof(Vector2)) {
                Vector2 v = (Vector2)value;
                return new Dictionary<string, object> {
                        {"x", v.x},
                        {"y", v.y}
                    };
            } else if(type == typeof(Vector3)) {
                Vector3 v = (Vector3)value;
                return new Dictionary<string, object> {
                        {"x", v.x},
                        {"y", v.y},
                        {"z", v.z}
                    };
            } else if(type == typeof(Vector2i)) {
                Vector2i v = (Vector2i)value;
                // Stores the integer X and Y fields under the same lowercase keys that ReadJson
                // expects.
                return new Dictionary<string, object> {
                        {"x", v.X},
                        {"y", v.Y}
                    };
            } else if(type == typeof(Pair<Vector2i, float>)) {
                Pair<Vector2i, float> pair = (Pair<Vector2i, float>)value;
                // The Vector2i is returned under "f" as the value itself, not as a nested
                // dictionary.
                return new Dictionary<string, object> {
                        {"f", pair.First},
                        {"s", pair.Second}
                    };
            } else if(type == typeof(Pair<Vector2i, int>)) {
                Pair<Vector2i, int> pair = (Pair<Vector2i, int>)value;
                return new Dictionary<string, object> {
                        {"f", pair.First},
                        {"s", pair.Second}
                    };
            } else {
                throw new NotImplementedException("Can only write Vector[2i|2|3], Pair<Vector2i,[float|int]>. Not objects of type " + type);
            }
        }
    }
}
