using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Models.AML.ItemTypes;
using Newtonsoft.Json.Linq;

namespace Models.Helpers
{
    public static class SerializeUtils
    {
        /// <summary>
        /// Reads one AML item (or js_info) into T. Whitespace between elements is dropped, as
        /// Relationships reads its children node by node; no DTD or external resource is read.
        /// Empty AML gives an item marked IsNull with no relationships.
        /// </summary>
        public static T GetItemFromAml<T>(string aml) where T : Item, new()
        {
            if (string.IsNullOrEmpty(aml))
            {
                return new T { IsNull = true };
            }

            using (var reader = new XmlTextReader(new StringReader(aml)))
            {
                reader.WhitespaceHandling = WhitespaceHandling.None;
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// Parses a JSON object into a dictionary. Values of a string dictionary are taken as text; for
    /// an item type a string value is read as AML, an object value through its JSON members.
    /// </summary>
    public static class JsonDictionary<T>
    {
        public static Dictionary<string, T> ParseDictionary(string json)
        {
            var result = new Dictionary<string, T>();
            if (string.IsNullOrEmpty(json))
            {
                return result;
            }

            foreach (var pair in JObject.Parse(json))
            {
                result[pair.Key] = ParseValue(pair.Value);
            }
            return result;
        }

        private static T ParseValue(JToken value)
        {
            if (value == null || value.Type == JTokenType.Null)
            {
                return default(T);
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)(value.Type == JTokenType.String ? (string)value : value.ToString(Newtonsoft.Json.Formatting.None));
            }
            if (value.Type == JTokenType.String && typeof(Item).IsAssignableFrom(typeof(T)))
            {
                using (var reader = new XmlTextReader(new StringReader((string)value)))
                {
                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    reader.XmlResolver = null;
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            return value.ToObject<T>();
        }
    }
}
