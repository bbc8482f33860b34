using Newtonsoft.Json;
using System;

namespace GLTFEngine.Primitives.MaterialPrimitives
{
    /// <summary>
    /// Read, write and clone are virtual so derived texture references can add their own
    /// properties.
    /// </summary>
    public class TextureInfo : IGltfSerializable
    {
        public TextureInfo(int index, int textureCoordinate)
        {
            Index = index;
            TextureCoordinate = textureCoordinate;
        }

        /// <summary>
        /// -1 marks an index not yet read. A texture coordinate of 0 is the default set.
        /// </summary>
        internal TextureInfo()
        {
            Index = -1;
            TextureCoordinate = 0;
        }

        /// <summary>
        /// Index of Texture.
        /// </summary>
        public int Index { get; internal set; }


        /// <summary>
        /// The texture coordinate index. 0 if undefined.
        /// </summary>
        public int TextureCoordinate { get; internal set; }

        /// <summary>
        /// Deep clone the current instance.
        /// </summary>
        /// <returns>The new clone.</returns>
        public virtual TextureInfo Clone()
        {
            // Builds a base TextureInfo only, so derived types must override this to keep their
            // extra fields.
            return new TextureInfo(Index, TextureCoordinate);
        }

        /// <summary>
        /// Indicates whether the current instance is equal to the specified <see cref="TextureInfo"/>.
        /// </summary>
        /// <param name="other">The <see cref="TextureInfo"/> to compare with the current instance.</param>
        /// <returns><c>True</c> if <paramref name="other"/> has the same value as the this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(TextureInfo other)
        {
            return other != null && Index == other.Index && TextureCoordinate == other.TextureCoordinate;
        }

        /// <summary>
        /// Compares the current <see cref="TextureInfo"/> to the specified <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with the current <see cref="TextureInfo"/>.</param>
        /// <returns><c>True</c> if <paramref name="obj"/> has the same set of values as this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as TextureInfo);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current <see cref="TextureInfo"/>.</returns>
        public override int GetHashCode()
        {
            // The seed is 149 * 97 = 14453, and factor 97 is used for the next field.
            var hash = unchecked(149 * 97) + Index.GetHashCode();
            hash = hash * 97 + TextureCoordinate.GetHashCode();

            return hash;
        }


        /// <summary>
        /// Deserializes the object from the specified <see cref="JsonTextReader"/> 
        /// </summary>
        /// <param name="jsonReader">The <see cref="JsonTextReader"/> of the object to deserialize.</param>
        public virtual void Deserialize(JsonTextReader jsonReader)
        {
            // Stops at the EndObject matching the starting depth. Unknown properties are passed
            // over.
            var depth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == GltfSchemaName.Index)
                    {
                        // A null index reads as 0, not the -1 set by the parameterless
                        // constructor.
                        Index = jsonReader.ReadAsInt32() ?? 0;
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.TexCoord)
                    {
                        TextureCoordinate = jsonReader.ReadAsInt32() ?? 0;
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && depth == jsonReader.Depth)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Serialize the current <see cref="TextureInfo"/> into the specified <see cref="JsonTextWriter"/>. 
        /// </summary>
        /// <param name="writer">The <see cref="JsonTextWriter"/> to serialize into.</param>
        public virtual void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartObject();

            // Index is always written, even when it is -1.
            writer.WritePropertyName(GltfSchemaName.Index);
            writer.WriteValue(Index);

            // 0 is omitted because a missing texCoord reads back as 0, so a write followed by a
            // read keeps the value.
            if(TextureCoordinate > 0)
            {
                writer.WritePropertyName(GltfSchemaName.TexCoord);
                writer.WriteValue(TextureCoordinate);
            }

            writer.WriteEndObject();
        }
    }
}
