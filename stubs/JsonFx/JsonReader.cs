// Stand-in for JsonFx's JsonFx.Json.JsonReader: hands the text on to Newtonsoft.Json; untyped results come back as
// JsonFx gives them (objects as Dictionary<string, object>, arrays as typed arrays when the items share a type).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    public class JsonReader
    {
        public static T Deserialize<T>(string value)
        {
            if (typeof(T) == typeof(object) || typeof(T) == typeof(Dictionary<string, object>))
                return (T)Plain(JToken.Parse(value));
            return JsonConvert.DeserializeObject<T>(value);
        }

        static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array:
                    object[] items = token.Select(Plain).ToArray();
                    Type type = items.Length > 0 && items.All(i => i != null && i.GetType() == items[0].GetType()) ? items[0].GetType() : typeof(object);
                    Array typed = Array.CreateInstance(type, items.Length);
                    Array.Copy(items, typed, items.Length);
                    return typed;
                case JTokenType.Integer:
                    long l = token.Value<long>();
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
