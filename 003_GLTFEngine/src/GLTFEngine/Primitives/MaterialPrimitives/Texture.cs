using Newtonsoft.Json;
using System;

namespace GLTFEngine.Primitives.MaterialPrimitives
{
    /// <summary>
    /// Refers to an image and an optional sampler by index.
    /// </summary>
    public class Texture : IGltfSerializable
    {
        /// <summary>
        /// -1 marks both indices as unset. Deserialize and Clone start from here.
        /// </summary>
        public Texture()
        {
            ImageIndex = -1;
            SamplerIndex = -1;
        }

        public Texture(int imageIndex, int samplerIndex = -1)
        {
            // Only this constructor validates the image index. A samplerIndex of -1 means no
            // sampler.
            if(imageIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(imageIndex), imageIndex, "Expected value to be greater than or equal to 0");
            }

            ImageIndex = imageIndex;
            SamplerIndex = samplerIndex;
        }

        /// <summary>
        /// Identifier of Image
        /// </summary>
        public int ImageIndex { get; internal set; }

        /// <summary>
        /// Identifier of Sampler
        /// </summary>
        public int SamplerIndex { get; internal set; }

        /// <summary>
        /// Name of Texture.
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Indicates whether the current instance is equal to the specified <see cref="Texture"/>.
        /// </summary>
        /// <param name="other">The <see cref="Texture"/> to compare with the current instance.</param>
        /// <returns><c>True</c> if <paramref name="other"/> has the same value as the this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(Texture other)
        {
            // Name is excluded from both equality and the hash.
            return other != null && ImageIndex == other.ImageIndex && SamplerIndex == other.SamplerIndex;
        }

        /// <summary>
        /// Compares the current <see cref="Texture"/> to the specified <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with the current <see cref="Texture"/>.</param>
        /// <returns><c>True</c> if <paramref name="obj"/> has the same set of values as this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as Texture);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Texture"/>.</returns>
        public override int GetHashCode()
        {
            // The seed is 17 * 23 = 391.
            var hash = unchecked(17 * 23) + ImageIndex;
            hash = hash * 23 + SamplerIndex;

            return hash;
        }

        /// <summary>
        /// Serialize the current <see cref="Texture"/> into the specified <see cref="JsonTextWriter"/>. 
        /// </summary>
        /// <param name="writer">The <see cref="JsonTextWriter"/> to serialize into.</param>
        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartObject();

            // The sampler is omitted when it is -1.
            if(SamplerIndex > -1)
            {
                writer.WritePropertyName(GltfSchemaName.Sampler);
                writer.WriteValue(SamplerIndex);
            }

            // Source is always written, even when it is still -1 from the parameterless
            // constructor.
            writer.WritePropertyName(GltfSchemaName.Source);
            writer.WriteValue(ImageIndex);

            if (!string.IsNullOrEmpty(Name))
            {
                writer.WritePropertyName(GltfSchemaName.Name);
                writer.WriteValue(Name);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Deserializes the object from the specified <see cref="JsonTextReader"/> 
        /// </summary>
        /// <param name="jsonReader">The <see cref="JsonTextReader"/> of the object to deserialize.</param>
        public void Deserialize(JsonTextReader jsonReader)
        {
            var depth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == GltfSchemaName.Source)
                    {
                        // A null source reads as 0, while a missing source stays -1. A null
                        // sampler reads as -1.
                        ImageIndex = jsonReader.ReadAsInt32() ?? 0;
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Sampler)
                    {
                        SamplerIndex = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Name)
                    {
                        Name = jsonReader.ReadAsString();
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && depth == jsonReader.Depth)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Deep clone the current instance.
        /// </summary>
        /// <returns>The new clone.</returns>
        public Texture Clone()
        {
            // The internal setters skip the constructor check, so a -1 image index clones without
            // throwing.
            var clone = new Texture { ImageIndex = ImageIndex, SamplerIndex = SamplerIndex };

            if (!string.IsNullOrEmpty(Name))
            {
                // string.Copy gives the clone its own string instance.
                clone.Name = string.Copy(Name);
            }

            return clone;
        }
    }
}
