/*
 * Holds one JSON-serialized auto-color rule that pairs a prefix with a color name and a library;
 * rules are enabled unless set otherwise, and the three-argument constructor leaves Library null
 * until it is assigned or read from JSON.
 */
using Newtonsoft.Json;

namespace PigmentsCore.Domains.Rules
{
    /// <summary>
    /// Stores auto-color rule data.
    /// </summary>
    [JsonObject]
    public class ColorRule
    {
        [JsonProperty]
        public string Prefix { get; set; }
        [JsonProperty]
        public bool IsEnabled { get; set; } = true;
        [JsonProperty]
        public string ColorName { get; set; }
        [JsonProperty]
        public string Library { get; set; }

        public ColorRule() { } // For JSON deserialization use

        public ColorRule(string prefix, string colorName, bool isEnabled = true)
        {
            this.Prefix = prefix;
            this.ColorName = colorName;
            this.IsEnabled = isEnabled;
        }
    }
}
