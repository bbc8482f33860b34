using GLTFEngine.Enums;
using Newtonsoft.Json;

namespace GLTFEngine.Primitives.MemoryManagment
{
    /// <summary>
    /// A view into a buffer generally representing a subset of the buffer <see cref="Buffer"/>.
    /// </summary>
    public class BufferView : IGltfSerializable
    {
        /// <summary>
        /// Default constructor for <see cref="BufferView"/>.
        /// </summary>
        public BufferView()
        {
            // Target stays null here, so a default view writes no target.
            BufferId = 0;
            ByteOffset = 0;
        }

        /// <summary>
        /// The constructor for <see cref="BufferView"/>
        /// </summary>
        /// <param name="offset">The offset into the buffer in bytes.</param>
        /// <param name="length">The length of the the bufferView in bytes.</param>
        /// <param name="target">The target that the GPU buffer should be bound to.</param>
        /// <param name="stride">The stride, in bytes, between vertex attributes (GLTF 2.0 default 0 - data is not interleaved)</param>
        /// <param name="bufferId">The id of the buffer.</param>
        public BufferView(long offset, long length, BufferViewTargets target = BufferViewTargets.NONE, int stride = 0, int bufferId = 0)
        {
            ByteOffset = offset;
            Length = length;
            Target = target;
            Stride = stride;
            BufferId = bufferId;
        }

        /// <summary>
        /// The id of the buffer.
        /// </summary>
        public int BufferId { get; private set; }

        /// <summary>
        /// The byteOffset of the bufferView.
        /// </summary>
        public long ByteOffset { get; private set; }

        /// <summary>
        /// The byteLength of the bufferView.
        /// </summary>
        public long Length { get; private set; }

        /// <summary>
        /// The stride, in bytes, between vertex attributes.When this is not defined, data is tightly packed.
        /// </summary>
        public int Stride { get; private set; }

        /// <summary>
        /// The hint representing the intended GPU buffer type to use with this buffer view.
        /// </summary>
        public BufferViewTargets? Target { get; private set; }

        /// <summary>
        /// The name of the bufferView.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Check if the bufferViews are equal.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(BufferView other)
        {
            // Name is not compared, so views that differ only by name are equal.
            return other != null
                && BufferId == other.BufferId
                && Target.Equals(other.Target)
                && ByteOffset == other.ByteOffset
                && Length == other.Length
                && Stride == other.Stride;
        }

        /// <summary>
        /// Check if the bufferViews are equal.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) => (obj is BufferView bufferView) && Equals(bufferView);

        /// <summary>
        /// Generic method for hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Uses the same fields as Equals and leaves out Name, so equal views share a hash.
            // Example: all fields zero and Target null gives 17*29 = 493, then 493*29 = 14297, and
            // so on.
            int hash = 17;
            hash = (hash * 29) + BufferId;
            hash = (hash * 29) + Stride;
            hash = (hash * 29) + Target.GetHashCode();
            hash = (hash * 29) + Length.GetHashCode();
            hash = (hash * 29) + ByteOffset.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Serialize BufferView.
        /// </summary>
        /// <param name="writer"></param>
        public void Serialize(JsonTextWriter writer)
        {
            // A null writer writes nothing and raises no error.
            if (writer is null)
                return;

            writer.WriteStartObject();
            writer.WritePropertyName("buffer");
            writer.WriteValue(BufferId);
            writer.WritePropertyName("byteOffset");
            writer.WriteValue(ByteOffset);
            writer.WritePropertyName("byteLength");
            writer.WriteValue(Length);
            // Any stride outside 4 to 252, including the default 0, is left out of the output,
            // which marks the data as tightly packed.
            if (Stride >= 4 && Stride <= 252)
            {
                writer.WritePropertyName("byteStride");
                writer.WriteValue(Stride);
            }
            // A null Target compares as false here, so it is omitted along with any value not
            // above zero.
            if (Target > 0)
            {
                writer.WritePropertyName("target");
                writer.WriteValue(Target);
            }
            if (!string.IsNullOrEmpty(Name))
            {
                writer.WritePropertyName("name");
                writer.WriteValue(Name);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Deserialize BufferView.
        /// </summary>
        /// <param name="jsonReader"></param>
        public void Deserialize(JsonTextReader jsonReader)
        {
            // The depth is taken before reading, so only the EndObject at this same depth ends the
            // loop; closing braces of nested objects inside the view are skipped over.
            int depth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == "buffer")
                    {
                        // A missing or null value becomes 0 through GetValueOrDefault, and
                        // properties absent from the JSON keep their current values.
                        BufferId = jsonReader.ReadAsInt32().GetValueOrDefault();
                    }
                    if (jsonReader.Value?.ToString() == "byteOffset")
                    {
                        ByteOffset = jsonReader.ReadAsInt32().GetValueOrDefault();
                    }
                    else if (jsonReader.Value?.ToString() == "byteLength")
                    {
                        Length = jsonReader.ReadAsInt32().GetValueOrDefault();
                    }
                    else if (jsonReader.Value?.ToString() == "target")
                    {
                        // The cast accepts any integer, including ones with no named member.
                        Target = (BufferViewTargets)jsonReader.ReadAsInt32().GetValueOrDefault();
                    }
                    else if (jsonReader.Value?.ToString() == "byteStride")
                    {
                        Stride = jsonReader.ReadAsInt32().GetValueOrDefault();
                    }
                    else if (jsonReader.Value?.ToString() == "name")
                    {
                        Name = jsonReader.ReadAsString();
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndObject)
                {
                    if (depth == jsonReader.Depth)
                        break;
                }
            }
        }
    }
}
