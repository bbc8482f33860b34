/*
 * Holds an RGB or RGBA colour as doubles and reads and writes it as a JSON array of three or four
 * numbers. Alpha uses -1 to mean absent: the three-argument and internal constructors set it,
 * HasAlpha tests A >= 0, and Serialize, ToString and GetHashCode all branch on that flag.
 * Deserialize scans forward to the first StartArray token and fills the channels from it, so the
 * reader should sit just before the colour's array.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using GLTFEngine.Primitives;
using Newtonsoft.Json;

namespace GLTFEngine.Primitives.MaterialPrimitives
{
    public class Color : IGltfSerializable
    {
        public Color(double red, double green, double blue)
        {
            this.R = red;
            this.G = green;
            this.B = blue;
            this.A = -1;
        }

        public Color(double red, double green, double blue, double alpha)
        {
            this.R = red;
            this.G = green;
            this.B = blue;
            this.A = alpha;
        }

        internal Color()
        {
            A = -1;
        }

        public double A { get; private set; }

        public double B { get; private set; }

        public double G { get; private set; }

        /// <summary>
        /// Any negative alpha, including the -1 marker, means no alpha, while 0 counts as a real,
        /// fully transparent alpha.
        /// </summary>
        public bool HasAlpha => A >= 0;

        public double R { get; private set; }

        public bool Equals(Color other)
        {
            // Two colours without alpha match because both hold -1, but one with alpha 0 differs
            // from one without, since |0 - (-1)| = 1 is not below the tolerance.
            return other != null && Math.Abs(R - other.R) < Constants.E && Math.Abs(G - other.G) < Constants.E && Math.Abs(B - other.B) < Constants.E && Math.Abs(A - other.A) < Constants.E;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Color);
        }

        public override int GetHashCode()
        {
            // Channels in 0..1 become bytes by truncation, e.g. 0.5 * 255 = 127.5 gives 127, and a
            // colour without alpha packs alpha as 255, so it hashes like an opaque one.
            byte red = (byte)(R * 255);
            byte green = (byte)(G * 255);
            byte blue = (byte)(B * 255);
            byte alpha = (byte)(HasAlpha ? (A * 255) : 255);

            // Layout is A<<24 | B<<16 | G<<8 | R, e.g. (1, 0, 0) without alpha gives 0xFF0000FF.
            return red | green << 8 | blue << 16 | alpha << 24;
        }

        public override string ToString()
        {
            if (HasAlpha)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", R, G, B, A);
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", R, G, B);
        }

        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartArray();
            writer.WriteValue(R);
            writer.WriteValue(G);
            writer.WriteValue(B);
            if (HasAlpha)
            {
                // Alpha is written only when present, so a colour without alpha round-trips as a
                // three-element array.
                writer.WriteValue(A);
            }
            writer.WriteEndArray();
        }

        public void Deserialize(JsonTextReader jsonReader)
        {
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.StartArray)
                {
                    // Each ReadAsDouble advances one token, and a null element becomes 0.
                    R = jsonReader.ReadAsDouble() ?? 0;
                    G = jsonReader.ReadAsDouble() ?? 0;
                    B = jsonReader.ReadAsDouble() ?? 0;
                    // A fourth token is read: if it is the array end, A keeps its current value
                    // (-1 after the internal constructor), otherwise it becomes alpha and the next
                    // loop pass reads the end.
                    if (jsonReader.Read())
                    {
                        if (jsonReader.TokenType != JsonToken.EndArray)
                        {
                            A = Convert.ToDouble(jsonReader.Value?.ToString());
                        }
                    }
                }
                // The loop stops at the first array end, so tokens after the colour stay unread.
                if (jsonReader.TokenType == JsonToken.EndArray)
                {
                    break;
                }
            }
        }

        public Color Clone()
        {
            // A is passed as is, including -1, so the clone keeps HasAlpha.
            return new Color(R, G, B, A);
        }
    }
}
