using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ixrinia.SmartFrame
{
    public partial class JsonDictionaryConverter<TValueType>
    {
        /// <summary>
        /// Reads an array of objects such as [{"name":"a","value":"1"}] into a dictionary keyed by the
        /// KeyName property (compared with KeyComparer), holding the ValueName property. Null gives null;
        /// an element without a key is skipped; a repeated key keeps the last value.
        /// </summary>
        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var result = new Dictionary<string, TValueType>(KeyComparer);
            foreach (JToken item in JArray.Load(reader))
            {
                string key = item[KeyName]?.Value<string>();
                if (key == null)
                {
                    continue;
                }

                JToken value = item[ValueName];
                result[key] = value == null || value.Type == JTokenType.Null ? default(TValueType) : value.ToObject<TValueType>(serializer);
            }

            return result;
        }
    }
}
