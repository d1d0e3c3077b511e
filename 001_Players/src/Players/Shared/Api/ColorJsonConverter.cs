using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Android.Graphics;
using Newtonsoft.Json;

namespace Players.Shared.Api
{
    /// <summary>
    /// Reads the colour strings of presentation JSON: #rrggbb, #aarrggbb, colour names,
    /// rgb(r, g, b) and rgba(r, g, b, a) with a from 0 to 1; null or "" is transparent. Writes
    /// #AARRGGBB.
    /// </summary>
    public class ColorJsonConverter : JsonConverter<Color>
    {
        private static readonly Regex RgbPattern = new Regex(@"^rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*(?:,\s*([\d.]+)\s*)?\)$");

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var text = (reader.Value as string)?.Trim();
            if (string.IsNullOrEmpty(text))
                return Color.Transparent;

            var match = RgbPattern.Match(text);
            if (!match.Success)
                return (Color)ColorParser.FromHex(text);

            var color = ColorParser.FromRGB(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value));
            if (!match.Groups[4].Success)
                return color;

            var alpha = (int)Math.Round(double.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture) * 255);
            return Color.Argb(alpha, color.R, color.G, color.B);
        }

        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            writer.WriteValue($"#{value.ToArgb():X8}");
        }
    }
}
