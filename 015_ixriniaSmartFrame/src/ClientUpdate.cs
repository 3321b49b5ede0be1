using System.Collections.Generic;
using Newtonsoft.Json;

namespace ixrinia.SmartFrame
{
    /// <summary>
    /// Describes one client read from JSON: an id, an optional rectangle, a visibility flag and
    /// named parameters.
    /// </summary>
    public struct ClientUpdate
    {
        public string Id { get; set; }

        public ClientRect? Rect { get; set; }

        [JsonProperty("visible")]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Expects a JSON array of objects that have "name" and "value" fields.
        /// </summary>
        [JsonConverter(typeof(JsonDictionaryConverter<string>), "name", "value")]
        public IDictionary<string, string> Params { get; set; }
    }
}
