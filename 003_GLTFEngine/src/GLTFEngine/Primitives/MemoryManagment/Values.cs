using Newtonsoft.Json;

namespace GLTFEngine.Primitives.MemoryManagment
{
    /// <summary>
    ///     Values may be stored in a buffer(pointing to an index of the top-level buffers array) or may be embedded into the
    ///     glTF file as typed arrays using base64-encoded data URIs.
    /// </summary>
    public class Values : IGltfSerializable
    {
        public Values(int bufferViewId, int offset=0)
        {
            this.BufferViewId = bufferViewId;
            this.Offset = offset;
        }

        internal Values()
        {
        }

        /// <summary>
        ///     The index of the bufferView with sparse values.Referenced bufferView can't have ARRAY_BUFFER or
        ///     ELEMENT_ARRAY_BUFFER target
        /// </summary>
        public int BufferViewId { get; internal set; }

        /// <summary>
        ///     The offset relative to the start of the bufferView in bytes.Must be aligned
        /// </summary>
        public int Offset { get; internal set; }

        public bool Equals(Values other)
        {
            return other != null && (Offset == other.Offset && BufferViewId == other.BufferViewId);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Values);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked so large ids wrap instead of throwing. Example: BufferViewId 2, Offset
                // 4 gives (391 + 2) * 23 + 4 = 9043.
                int hash = 17 * 23;
                hash = (hash + BufferViewId) * 23;
                return hash + Offset;
            }
        }

        public void Deserialize(JsonTextReader jsonReader)
        {
            // Depth is taken at the token the reader starts on, so only the EndObject at that same
            // depth ends the loop; nested objects close deeper and are read past.
            int depth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == "bufferView")
                    {
                        // A JSON null here sets 0; a missing property keeps the current value.
                        BufferViewId = jsonReader.ReadAsInt32() ?? 0;
                    }
                    else if (jsonReader.Value?.ToString() == "byteOffset")
                    {
                        Offset = jsonReader.ReadAsInt32() ?? 0;
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && depth == jsonReader.Depth)
                {
                    break;
                }
            }
        }

        public void Serialize(JsonTextWriter writer)
        {
            // A null writer writes nothing and raises no error.
            if (writer == null)
            {
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName("bufferView");
            writer.WriteValue(BufferViewId);
            // A zero offset is omitted from the output, and so is a negative one.
            if (Offset > 0)
            {
                writer.WritePropertyName("byteOffset");
                writer.WriteValue(Offset);
            }
            writer.WriteEndObject();
        }
    }
}
