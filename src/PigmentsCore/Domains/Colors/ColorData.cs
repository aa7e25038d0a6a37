/*
 * Holds one named color as integer channels serialized to JSON and converts it to System.Drawing
 * and Eto colors; FromEtoColor scales Eto's 0..1 channels by 255 and rounds, so 0.5 becomes 128.
 */
using System.Drawing;
using Newtonsoft.Json;

namespace PigmentsCore.Domains.Colors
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
        /// <summary>
        /// The 255 default means a JSON entry with no A value loads as fully opaque.
        /// </summary>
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
        /// <summary>
        /// Gives red, green, blue, then alpha in brackets, for example "255,128,0 (255)".
        /// </summary>
        public override string ToString() => $"{this.R},{this.G},{this.B} ({this.A})";
        /// <summary>
        /// Eto's FromArgb takes alpha last, unlike the System.Drawing call above, which takes it
        /// first.
        /// </summary>
        public Eto.Drawing.Color ToEtoColor() => Eto.Drawing.Color.FromArgb(this.R, this.G, this.B, this.A);

        /// <summary>
        /// Creates a named color from an Eto color (channels 0..1 scaled to 0..255).
        /// </summary>
        public static ColorData FromEtoColor(Eto.Drawing.Color color, string name) => new ColorData
        {
            Name = name,
            R = (int)System.Math.Round(color.R * 255),
            G = (int)System.Math.Round(color.G * 255),
            B = (int)System.Math.Round(color.B * 255),
            A = (int)System.Math.Round(color.A * 255)
        };
    }
}
