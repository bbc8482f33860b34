using GLTFEngine.Enums;
using GLTFEngine.Extension;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GLTFEngine.Primitives.MemoryManagment
{
    /// <summary>
    /// Class that encapsulates specifications about how a set of primitive data is stored within a buffer.
    /// </summary>
    public class Accessor : IGltfSerializable
    {
        /// <summary>
        /// A default constructor of the <see cref="Accessor"/>
        /// </summary>
        public Accessor()
        {
        }

        /// <summary>
        /// A constructor for the <see cref="Accessor"/> class.
        /// </summary>
        /// <param name="bufferViewId">The index of the bufferView.</param>
        /// <param name="offset">The offset relative to the start of the bufferView in bytes.</param>
        /// <param name="componentType">The component type.</param>
        /// <param name="count">The number of attributes.</param>
        /// <param name="type">The vector type.</param>
        /// <param name="normalized">Specifies whether integer data values should be normalized.</param>
        public Accessor(int bufferViewId, long offset, ComponentType componentType, int count, float[] min, float[] max, ContainerType type, bool normalized = false)
        {
            // The min and max arrays are stored as given, not copied.
            Normalized = normalized;
            BufferViewId = bufferViewId;
            Offset = offset;
            ComponentType = componentType;
            Count = count;
            Min = min;
            Max = max;
            ContainerType = type;
        }

        /// <summary>
        /// A constructor for the <see cref="Accessor"/> class.
        /// </summary>
        /// <param name="bufferViewId">The index of the bufferView.</param>
        /// <param name="offset">The offset relative to the start of the bufferView in bytes.</param>
        /// <param name="componentType">The component type.</param>
        /// <param name="count">The number of attributes.</param>
        /// <param name="type">The vector type.</param>
        /// <param name="normalized">Specifies whether integer data values should be normalized.</param>
        public Accessor(int bufferViewId, long offset, ComponentType componentType, int count, float min, float max, ContainerType type, bool normalized = false)
            : this(bufferViewId, offset, componentType, count, new float[] { min }, new float[] { max }, type, normalized)
        { }

        /// <summary>
        /// Id of the bufferView.
        /// </summary>
        public int BufferViewId { get; internal set; }

        /// <summary>
        /// Component data type.
        /// </summary>
        public ComponentType ComponentType { get; internal set; }

        /// <summary>
        /// Vector type.
        /// </summary>
        public ContainerType ContainerType { get; internal set; }

        /// <summary>
        /// Number of attributes. 
        /// </summary>
        public int Count { get; internal set; }

        /// <summary>
        /// Specifies whether integer data values should be normalized. 
        /// </summary>
        public bool Normalized { get; internal set; }

        /// <summary>
        /// Maximum value of each component in this attribute. Array elements must be treated as having the same data type as accessor’s componentType. 
        /// </summary>
        public float[] Max { get; internal set; }

        /// <summary>
        /// Minimum value of each component in this attribute. Array elements must be treated as having the same data type as accessor’s componentType.  
        /// </summary>
        public float[] Min { get; internal set; }

        /// <summary>
        /// The offset relative to the start of the bufferView in bytes.
        /// </summary>
        public long Offset { get; internal set; }

        /// <summary>
        /// Sparse storage of attributes that deviate from their initialization value.
        /// </summary>
        public Sparse Sparse { get; internal set; }

        /// <summary>
        /// The name of the accessor.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Check if the accessors are equal.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Accessor other)
        {
            // Name is not compared. Min and Max go through CompareLists, and Sparse uses its own
            // Equals, with two nulls counting as equal.
            return other != null
                && BufferViewId == other.BufferViewId
                && ComponentType.Equals(other.ComponentType)
                && ContainerType.Equals(other.ContainerType)
                && Count == other.Count
                && Normalized == other.Normalized
                && Offset == other.Offset
                && (Sparse?.Equals(other.Sparse) ?? other.Sparse == null)
                && Max.CompareLists(other.Max)
                && Min.CompareLists(other.Min);
        }

        /// <summary>
        /// Check if the accessors are equal.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) => (obj is Accessor accessor) && Equals(accessor);

        /// <summary>
        /// Generic method for hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Every element of Max and then Min feeds the hash in order. A null Sparse adds the
            // constant 17.
            int hash = 17;
            hash = (hash * 29) + BufferViewId;
            hash = (hash * 29) + Count;
            hash = (hash * 29) + ComponentType.GetHashCode();
            hash = (hash * 29) + ContainerType.GetHashCode();
            hash = (hash * 29) + Normalized.GetHashCode();
            hash = (hash * 29) + Offset.GetHashCode();
            hash = (hash * 29) + (Sparse?.GetHashCode() ?? 17);
            if (Max != null)
                foreach (float value in Max)
                    hash = (hash * 29) + value.GetHashCode();
            if (Min != null)
                foreach (float value in Min)
                    hash = (hash * 29) + value.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Serialize accessor.
        /// </summary>
        /// <param name="writer"></param>
        public void Serialize(JsonTextWriter writer)
        {
            // A null writer writes nothing.
            if (writer is null)
                return;

            writer.WriteStartObject();
            writer.WritePropertyName("bufferView");
            writer.WriteValue(BufferViewId);
            writer.WritePropertyName("byteOffset");
            // byteOffset is always written, even when it is 0.
            writer.WriteValue(Offset);
            writer.WritePropertyName("componentType");
            writer.WriteValue(ComponentType);
            writer.WritePropertyName("count");
            writer.WriteValue(Count);
            if (Sparse != null)
            {
                writer.WritePropertyName("sparse");
                Sparse.Serialize(writer);
            }
            if (Normalized)
            {
                writer.WritePropertyName("normalized");
                writer.WriteValue(Normalized);
            }
            // A non-null array is written even when empty, giving "max": []. A null array is
            // omitted.
            if (Max != null)
            {
                writer.WritePropertyName("max");
                writer.WriteStartArray();
                foreach (float value in Max)
                    writer.WriteValue(value);
                writer.WriteEndArray();
            }
            if (Min != null)
            {
                writer.WritePropertyName("min");
                writer.WriteStartArray();
                foreach (float value in Min)
                    writer.WriteValue(value);
                writer.WriteEndArray();
            }
            writer.WritePropertyName("type");
            // The enum name is written as-is. Deserialize parses it case-insensitively.
            writer.WriteValue(ContainerType.ToString());
            if (!string.IsNullOrEmpty(Name))
            {
                writer.WritePropertyName("name");
                writer.WriteValue(Name);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Deserialize accessor.
        /// </summary>
        /// <param name="jsonReader"></param>
        public void Deserialize(JsonTextReader jsonReader)
        {
            // Expects the reader on the accessor's StartObject. Only the EndObject at this depth
            // ends the loop.
            int depth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    switch (jsonReader.Value as string)
                    {
                        case "bufferView":
                            BufferViewId = jsonReader.ReadAsInt32().GetValueOrDefault();
                            // Each handled case consumes its value, so continuing skips the
                            // EndObject check for that token.
                            continue;
                        case "byteOffset":
                            // The offset is read as a 32-bit value although it is stored as long.
                            Offset = jsonReader.ReadAsInt32().GetValueOrDefault();
                            continue;
                        case "componentType":
                            // A null componentType falls back to FLOAT.
                            ComponentType = (ComponentType)jsonReader.ReadAsInt32().GetValueOrDefault((int)ComponentType.FLOAT);
                            continue;
                        case "count":
                            Count = jsonReader.ReadAsInt32().GetValueOrDefault();
                            continue;
                        case "normalized":
                            Normalized = jsonReader.ReadAsBoolean().GetValueOrDefault();
                            continue;
                        case "sparse":
                            Sparse = new Sparse();
                            // Sparse reads its own object. The loop resumes after it.
                            Sparse.Deserialize(jsonReader);
                            continue;
                        case "max":
                            Max = GetPoints(jsonReader);
                            continue;
                        case "min":
                            Min = GetPoints(jsonReader);
                            continue;
                        case "type":
                            // Enum.Parse throws on a null or unknown type name.
                            ContainerType = (ContainerType)Enum.Parse(typeof(ContainerType), jsonReader.ReadAsString(), true);
                            continue;
                        case "name":
                            Name = jsonReader.ReadAsString();
                            continue;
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
        /// Called with the reader on the "max" or "min" property name. That name's depth equals the
        /// depth of the array's EndArray, which ends the loop. Integer and float tokens are both
        /// collected; others are skipped. An empty array yields an empty result, not null.
        /// </summary>
        private float[] GetPoints(JsonTextReader jsonReader)
        {
            List<float> list = new List<float>();
            int depth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.Float || jsonReader.TokenType == JsonToken.Integer)
                {
                    if (!string.IsNullOrEmpty(jsonReader.Value?.ToString()))
                        list.Add(Convert.ToSingle(jsonReader.Value.ToString()));
                }
                else if (jsonReader.TokenType == JsonToken.EndArray)
                {
                    if (depth == jsonReader.Depth)
                        break;
                }
            }
            return list.ToArray();
        }
    }
}
