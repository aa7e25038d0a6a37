using System.Drawing;
using Newtonsoft.Json;

namespace PigMent
{
    /// <summary>
    /// Stores color preset data.
    /// </summary>
    [JsonObject]
    public class ColorData
    {
        [JsonProperty]
        public string Name { get; set; }
        [JsonProperty]
        public int R { get; set; }
        [JsonProperty]
        public int G { get; set; }
        [JsonProperty]
        public int B { get; set; }
        [JsonProperty]
        public int A { get; set; } = 255;

        public ColorData() { } // For JSON deserialization use

        public ColorData(string name, Color color)
        {
            this.Name = name;
            this.R = color.R;
            this.G = color.G;
            this.B = color.B;
            this.A = color.A;
        }

        public Color ToDrawingColor() => Color.FromArgb(this.A, this.R, this.G, this.B);
        public override string ToString() => $"{this.R},{this.G},{this.B} ({this.A})";
        public Eto.Drawing.Color ToEtoColor() => Eto.Drawing.Color.FromArgb(this.R, this.G, this.B, this.A);
    }

    /// <summary>
    /// Stores auto-color rule data.
    /// </summary>
    [JsonObject]
    public class AutoColorRule
    {
        [JsonProperty]
        public string Prefix { get; set; }
        [JsonProperty]
        public bool IsEnabled { get; set; } = true;
        [JsonProperty]
        public string ColorName { get; set; }

        public AutoColorRule() { } // For JSON deserialization use

        public AutoColorRule(string prefix, string colorName, bool isEnabled = true)
        {
            this.Prefix = prefix;
            this.ColorName = colorName;
            this.IsEnabled = isEnabled;
        }
    }
}
