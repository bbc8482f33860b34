/*
 * Extends TextureInfo with the normal-map scale used for glTF normalTexture entries, reading and
 * writing the index, texCoord and scale keys. The internal constructor starts Scale at 1, the glTF
 * default. Deserialize keeps that value when the key is absent, and Serialize omits it while
 * unchanged. Equality adds a Constants.E tolerance on Scale to the base comparison.
 */
using Math = System.Math;
using Newtonsoft.Json;
using GLTFEngine.Enums;

namespace GLTFEngine.Primitives.MaterialPrimitives
{
    public class NormalTextureInfo : TextureInfo
    {
        public NormalTextureInfo(int index, int textureCoordinate, float scale) : base(index, textureCoordinate)
        {
            this.Scale = scale;
        }

        /// <summary>
        /// Material.Deserialize uses this constructor before filling the instance from JSON.
        /// </summary>
        internal NormalTextureInfo()
        {
            Scale = 1f;
        }

        /// <summary>
        /// Scaled normal = normalize((<sampled normal texture value> *2.0 - 1.0) * vec3(<normal scale>, <normal scale>, 1.0))
        /// </summary>
        public float Scale { get; private set; }

        public NormalTextureInfo Clone()
        {
            return new NormalTextureInfo(Index, TextureCoordinate, Scale);
        }

        public bool Equals(NormalTextureInfo other)
        {
            return other != null &&
                    base.Equals(other) &&
                    Math.Abs(Scale - other.Scale) < Constants.E;
        }

        public override bool Equals(object obj)
        {
            if (obj is NormalTextureInfo texInfo)
            {
                return Equals(texInfo);
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Seeds with 149 * 97, adds the base hash and then mixes in Scale; unchecked lets
                // overflow wrap.
                return ((149 * 97) + base.GetHashCode()) * 97 + Scale.GetHashCode();
            }
        }

        /// <summary>
        /// Returns at the EndObject whose depth matches the depth at entry. A JSON null falls back
        /// to 0 for index and texCoord and to 1.0 for scale, and unknown keys are passed over.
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
                    else if (jsonReader.Value?.ToString() == "scale")
                        this.Scale = (float)(jsonReader.ReadAsDouble() ?? 1.0);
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
            // index is written unconditionally, even when it is 0.
            writer.WritePropertyName("index");
            writer.WriteValue(Index);

            // texCoord 0 is the glTF default and is left out, so only positive values are written.
            if (TextureCoordinate > 0)
            {
                writer.WritePropertyName("texCoord");
                writer.WriteValue(TextureCoordinate);
            }

            // Scale is written only when it differs from 1 by more than Constants.E: 0.8 is
            // written, while 1.0 is omitted.
            if (Math.Abs(Scale - 1f) > Constants.E)
            {
                writer.WritePropertyName("scale");
                writer.WriteValue(Scale);
            }

            writer.WriteEndObject();
        }
    }
}
