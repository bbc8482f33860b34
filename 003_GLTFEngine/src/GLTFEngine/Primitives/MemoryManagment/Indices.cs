using GLTFEngine.Enums;
using Newtonsoft.Json;

namespace GLTFEngine.Primitives.MemoryManagment
{
    /// <summary>
    /// The indices of the <see cref="MeshPrimitives.MeshPrimitive"/>.
    /// </summary>
    public class Indices : IGltfSerializable
    {
        /// <summary>
        /// A constructor for the <see cref="Indices"/> class.
        /// </summary>
        /// <param name="bufferViewId">The index of the bufferView.</param>
        /// <param name="componentType">The component type.</param>
        /// <param name="offset">The offset relative to the buffer view in bytes.</param>
        public Indices(int bufferViewId, ComponentType componentType, int offset = 0)
        {
            BufferViewId = bufferViewId;
            ComponentType = componentType;
            Offset = offset;
        }

        /// <summary>
        /// Used by Sparse.Deserialize, which fills the fields afterwards.
        /// </summary>
        internal Indices()
        { }

        /// <summary>
        /// Id of the indices bufferView.
        /// </summary>
        public int BufferViewId { get; internal set; }

        /// <summary>
        /// Component data type - one of (UNSIGNED_BYTE, UNSIGNED_INT, UNSIGNED_SHORT).
        /// </summary>
        public ComponentType ComponentType { get; internal set; }

        /// <summary>
        /// The offset relative to the start of the buffer view in bytes.
        /// </summary>
        public long Offset { get; internal set; }

        /// <summary>
        /// Check if the indices are equal.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Indices other)
        {
            // This is value equality over the same three fields that GetHashCode combines, so
            // equal Indices hash alike.
            return other != null
                && Offset == other.Offset
                && ComponentType.Equals(other.ComponentType)
                && BufferViewId == other.BufferViewId;
        }

        /// <summary>
        /// Check if the indices are equal.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) => (obj is Indices indices) && Equals(indices);

        /// <summary>
        /// Generic method for hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = (hash * 29) + Offset.GetHashCode();
            hash = (hash * 29) + ComponentType.GetHashCode();
            hash = (hash * 29) + BufferViewId;

            return hash;
        }

        /// <summary>
        /// Deserialize indices.
        /// </summary>
        /// <param name="jsonReader"></param>
        public void Deserialize(JsonTextReader jsonReader)
        {
            // The loop stops only at the EndObject with the same depth as the starting token.
            int depth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == "bufferView")
                    {
                        BufferViewId = jsonReader.ReadAsInt32().GetValueOrDefault();
                    }
                    else if (jsonReader.Value?.ToString() == "byteOffset")
                    {
                        // A null byteOffset becomes 0, which Serialize then omits.
                        Offset = jsonReader.ReadAsInt32().GetValueOrDefault();
                    }
                    else if (jsonReader.Value?.ToString() == "componentType")
                    {
                        // A null componentType falls back to UNSIGNED_INT. If the property is
                        // absent, the field keeps its current value.
                        ComponentType = (ComponentType)jsonReader.ReadAsInt32().GetValueOrDefault((int)ComponentType.UNSIGNED_INT);
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndObject)
                {
                    if (depth == jsonReader.Depth)
                        break;
                }
            }
        }

        /// <summary>
        /// Serialize indices.
        /// </summary>
        /// <param name="writer"></param>
        public void Serialize(JsonTextWriter writer)
        {
            if (writer is null)
                return;

            writer.WriteStartObject();
            writer.WritePropertyName("bufferView");
            writer.WriteValue(BufferViewId);
            // byteOffset is written only when positive, so an offset of 0 round-trips as an absent
            // property.
            if (Offset > 0)
            {
                writer.WritePropertyName("byteOffset");
                writer.WriteValue(Offset);
            }
            writer.WritePropertyName("componentType");
            writer.WriteValue(ComponentType);
            writer.WriteEndObject();
        }
    }
}
