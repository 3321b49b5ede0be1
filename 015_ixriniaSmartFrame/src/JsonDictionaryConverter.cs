/*
 * A Json.NET converter for targets that are IDictionary<string,string>. It holds the property
 * names that identify the key and the value in each JSON element, together with a key comparer. It
 * only reads: CanWrite is false, and WriteJson throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ixrinia.SmartFrame
{
    // https://stackoverflow.com/questions/3015188/deserialize-json-array-object-to-c-sharp-dictionary
    public partial class JsonDictionaryConverter<TValueType> : JsonConverter
    {
        public string KeyName { get; }
        public string ValueName { get; }
        public StringComparer KeyComparer { get; }

        public JsonDictionaryConverter(
            string keyName,
            string valueName,
            StringComparer keyComparer
        )
        {
            KeyName = keyName;
            ValueName = valueName;
            // A null comparer throws right away.
            KeyComparer = keyComparer ?? throw new ArgumentNullException(nameof(keyComparer));
        }

        /// <summary>
        /// Defaults to the names "Key" and "Value" with ordinal, case-insensitive keys;
        /// ClientUpdate passes "name" and "value".
        /// </summary>
        public JsonDictionaryConverter(
            string keyName = "Key",
            string valueName = "Value"
        ) : this(keyName, valueName, StringComparer.OrdinalIgnoreCase)
        {
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        #region Reading JSon 

        public override bool CanConvert(Type objectType)
        {
            // True for IDictionary<string,string> and for types that implement it, such as
            // Dictionary<string,string>.
            return typeof(IDictionary<string, string>).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// With CanWrite false, Json.NET serializes the value itself and never calls WriteJson.
        /// </summary>
        public override bool CanWrite => false;


        #endregion
    }
}
