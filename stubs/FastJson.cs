// Stand-in for the fastJSON library: only the members this program calls; the work is handed to
// Newtonsoft.Json.
//
// Shapes the callers rely on:
// - Parse gives plain structures: a JSON object is a Dictionary<string, object>, an array an
//   ArrayList, a string a string (dates are not converted), an integer a long, any other number
//   a double, true/false a bool, null a null. Text that is not JSON gives null.
// - ToObject(string) honours the "$type" of the top-level object. Its value is either the full
//   type name ("jData.media.TrackResultSet") or "full type name, assembly name"; the type is
//   looked up by full name in every loaded assembly (framework assemblies excepted). A top-level
//   object without "$type" comes back as a Dictionary<string, object>; any other top-level
//   value (null, true, [], ...) gives null. ToObject throws on text that is not JSON (including
//   an empty string) and on a "$type" that names no loaded type.
// - Nested objects carrying "$type" (e.g. the events of an EventList) become that class when the
//   member they land in is typed as a base class, as object, or as ArrayList.
// - Members typed object or ArrayList are filled with the plain structures above.
// - ToJSON writes public fields and properties; with the second argument true it adds "$type"
//   (full type name only) to every object. UseFastGuid and UseOptimizedDatasetSchema are accepted
//   and ignored.

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace fastJSON
{
    public class JSON
    {
        public static readonly JSON Instance = new JSON();

        public bool SerializeNullValues { get; set; } = true;
        public bool UseFastGuid { get; set; } = true;
        public bool UseOptimizedDatasetSchema { get; set; } = true;

        private JSON()
        {
        }

        public string ToJSON(object obj)
        {
            return ToJSON(obj, true);
        }

        public string ToJSON(object obj, bool enableSerializerExtensions)
        {
            return ToJSON(obj, enableSerializerExtensions, UseFastGuid, UseOptimizedDatasetSchema, SerializeNullValues);
        }

        public string ToJSON(object obj, bool enableSerializerExtensions, bool enableFastGuid, bool enableOptimizedDatasetSchema, bool serializeNullValues)
        {
            var settings = CreateSettings();
            settings.TypeNameHandling = enableSerializerExtensions ? TypeNameHandling.Objects : TypeNameHandling.None;
            settings.NullValueHandling = serializeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore;
            settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            if (serializeNullValues || obj == null)
            {
                return JsonConvert.SerializeObject(obj, settings);
            }
            // Newtonsoft keeps null dictionary entries, so those are removed from the tree here.
            var token = JToken.FromObject(obj, JsonSerializer.Create(settings));
            RemoveNulls(token);
            return token.ToString(Formatting.None);
        }

        private static void RemoveNulls(JToken token)
        {
            foreach (var child in token.Children().ToList())
            {
                var property = child as JProperty;
                if (property != null && property.Value.Type == JTokenType.Null)
                {
                    property.Remove();
                }
                else
                {
                    RemoveNulls(child);
                }
            }
        }

        /// <summary>
        /// Text that is not JSON gives null (TormeraCloudResponse relies on this).
        /// </summary>
        public object Parse(string json)
        {
            try
            {
                return ToPlain(ReadToken(json));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public object ToObject(string json)
        {
            var token = ReadToken(json) as JObject;
            if (token == null)
            {
                return null;
            }
            if (token["$type"] == null)
            {
                return ToPlain(token);
            }
            return token.ToObject(typeof(object), CreateSerializer());
        }

        public T ToObject<T>(string json)
        {
            return (T)ToObject(json, typeof(T));
        }

        public object ToObject(string json, Type type)
        {
            var token = ReadToken(json);
            return token.ToObject(type, CreateSerializer());
        }

        /// <summary>
        /// An object gives one instance of type; an array gives an ArrayList of instances, with
        /// null for each element that could not be converted. decodedEverything is false when
        /// any element failed.
        /// </summary>
        public object ToObject(string json, Type type, ref bool decodedEverything)
        {
            decodedEverything = true;
            var token = ReadToken(json);
            var serializer = CreateSerializer();
            if (token is JObject)
            {
                return token.ToObject(type, serializer);
            }
            if (!(token is JArray))
            {
                decodedEverything = false;
                return null;
            }
            var list = new ArrayList();
            foreach (var item in (JArray)token)
            {
                try
                {
                    list.Add(item.ToObject(type, serializer));
                }
                catch (Exception)
                {
                    list.Add(null);
                    decodedEverything = false;
                }
            }
            return list;
        }

        private static JToken ReadToken(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                return JToken.ReadFrom(reader);
            }
        }

        internal static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dictionary = new Dictionary<string, object>();
                    foreach (var property in ((JObject)token).Properties())
                    {
                        dictionary[property.Name] = ToPlain(property.Value);
                    }
                    return dictionary;
                case JTokenType.Array:
                    var list = new ArrayList();
                    foreach (var item in (JArray)token)
                    {
                        list.Add(ToPlain(item));
                    }
                    return list;
                default:
                    return ((JValue)token).Value;
            }
        }

        private static JsonSerializerSettings CreateSettings()
        {
            var settings = new JsonSerializerSettings();
            settings.TypeNameHandling = TypeNameHandling.Auto;
            settings.MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead;
            settings.SerializationBinder = new LoadedAssembliesBinder();
            settings.DateParseHandling = DateParseHandling.None;
            settings.Converters.Add(new PlainValueConverter());
            return settings;
        }

        private static JsonSerializer CreateSerializer()
        {
            return JsonSerializer.Create(CreateSettings());
        }

        /// <summary>
        /// Finds a "$type" name in the loaded assemblies. Framework assemblies are left out, so a
        /// reply cannot make the client build arbitrary framework objects.
        /// </summary>
        private class LoadedAssembliesBinder : ISerializationBinder
        {
            private static readonly string[] SkippedPrefixes = { "mscorlib", "System", "Microsoft", "Presentation", "WindowsBase", "Newtonsoft", "netstandard", "Mono" };

            public Type BindToType(string assemblyName, string typeName)
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !SkippedPrefixes.Any(p => a.GetName().Name.StartsWith(p, StringComparison.Ordinal)))
                    .OrderBy(a => a.GetName().Name == assemblyName ? 0 : 1);
                foreach (var assembly in assemblies)
                {
                    var type = assembly.GetType(typeName, false);
                    if (type != null)
                    {
                        return type;
                    }
                }
                throw new JsonSerializationException("Cannot determine type: " + typeName);
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
            }
        }

        /// <summary>
        /// Fills members typed object or ArrayList with plain structures; an object carrying
        /// "$type" becomes that class instead.
        /// </summary>
        private class PlainValueConverter : JsonConverter
        {
            public override bool CanWrite
            {
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(object) || objectType == typeof(ArrayList);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.ReadFrom(reader);
                if (objectType == typeof(ArrayList))
                {
                    if (token.Type != JTokenType.Array)
                    {
                        return null;
                    }
                    var list = new ArrayList();
                    foreach (var item in (JArray)token)
                    {
                        list.Add(ReadItem(item, serializer));
                    }
                    return list;
                }
                return ReadItem(token, serializer);
            }

            private static object ReadItem(JToken token, JsonSerializer serializer)
            {
                var typeName = token.Type == JTokenType.Object ? token["$type"] as JValue : null;
                if (typeName == null)
                {
                    return ToPlain(token);
                }
                string name = (string)typeName;
                string assemblyName = null;
                int comma = name.IndexOf(',');
                if (comma >= 0)
                {
                    assemblyName = name.Substring(comma + 1).Trim();
                    name = name.Substring(0, comma).Trim();
                }
                var type = serializer.SerializationBinder.BindToType(assemblyName, name);
                return token.ToObject(type, serializer);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
