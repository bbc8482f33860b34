/*
 * Extends TextureInfo with the occlusion strength used for glTF occlusionTexture entries, reading
 * and writing the index, texCoord and strength keys. It mirrors the normal-texture class, but it
 * writes strength only when the value lies in [0, 1). Both the default 1 and values outside that
 * range are therefore omitted from JSON. Equality adds a Constants.E tolerance on Strength to the
 * base comparison.
 */
using Math = System.Math;
using Newtonsoft.Json;
using GLTFEngine.Enums;

namespace GLTFEngine.Primitives.MaterialPrimitives
{
    public class OcclusionTextureInfo : TextureInfo
    {
        public OcclusionTextureInfo(int index, int textureCoordinate, float strength) : base(index, textureCoordinate)
        {
            this.Strength = strength;
        }

        /// <summary>
        /// Strength 1 is the glTF default; with it the formula below returns the sampled value
        /// unchanged. Material.Deserialize uses this constructor before reading JSON into the
        /// instance.
        /// </summary>
        internal OcclusionTextureInfo()
        {
            Strength = 1f;
        }

        /// <summary>
        /// Occluded AO = 1.0 + strength * (<sampled AO texture value> - 1.0);
        /// </summary>
        public float Strength { get; private set; }

        public bool Equals(OcclusionTextureInfo other)
        {
            return other != null &&
                    base.Equals(other) &&
                    Math.Abs(Strength - other.Strength) < Constants.E;
        }

        public override bool Equals(object obj)
        {
            if (obj is OcclusionTextureInfo texInfo)
            {
                return Equals(texInfo);
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Same hashing pattern as the normal-texture class, with Strength in place of
                // Scale.
                return ((149 * 97) + base.GetHashCode()) * 97 + Strength.GetHashCode();
            }
        }

        public OcclusionTextureInfo Clone()
        {
            return new OcclusionTextureInfo(Index, TextureCoordinate, Strength);
        }

        /// <summary>
        /// Uses the same depth-matching loop as the other readers and returns at the EndObject at
        /// the entry depth. A JSON null falls back to 0 for index and texCoord and to 1.0 for
        /// strength.
        /// </summary>
        public override void Deserialize(JsonTextReader jsonReader)
        {
            int rootDepth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == "index")
                        this.Index = jsonReader.ReadAsInt32() ?? 0;
                    else if (jsonReader.Value?.ToString() == "texCoord")
                        this.TextureCoordinate = jsonReader.ReadAsInt32() ?? 0;
                    else if (jsonReader.Value?.ToString() == "strength")
                        this.Strength = (float)(jsonReader.ReadAsDouble() ?? 1.0);
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && rootDepth == jsonReader.Depth)
                {
                    return;
                }
            }
        }

        public override void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
                return;

            writer.WriteStartObject();
            writer.WritePropertyName("index");
            writer.WriteValue(Index);

            if (TextureCoordinate > 0)
            {
                writer.WritePropertyName("texCoord");
                writer.WriteValue(TextureCoordinate);
            }

            // Only strengths in [0, 1) are written: 0.4 is written, while 1, 1.5 and -0.2 are
            // omitted, so this class reads them back as 1.
            if (Strength < 1f && Strength >= 0)
            {
                writer.WritePropertyName("strength");
                writer.WriteValue(Strength);
            }

            writer.WriteEndObject();
        }
    }
}
