/*
 * Models the sparse part of an accessor: a count plus references to index storage and value
 * storage, read from and written to a JSON object. Deserialize walks the object's properties and
 * hands the reader to fresh Indices and Values instances for their nested objects, stopping at the
 * matching end. Serialize always writes count and writes the other two only when set. Equality
 * needs both parts and the count to match, while the hash uses only the two parts.
 */
using Newtonsoft.Json;
using System;

namespace GLTFEngine.Primitives.MemoryManagment
{
    public class Sparse : IGltfSerializable
    {
        public Sparse(Values values, Indices indices, int count)
        {
            this.Values = values;
            this.Indices = indices;
            this.Count = count;
        }

        internal Sparse()
        {
        }

        public int Count { get; internal set; }

        public Indices Indices { get; internal set; }

        public Values Values { get; internal set; }

        public bool Equals(Sparse other)
        {
            if (other != null)
            {

                if (Values?.Equals(other.Values) ?? other.Values == null)
                {
                    if (Indices?.Equals(other.Indices) ?? other.Indices == null)
                    {
                        return Count == other.Count;
                    }
                }
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Sparse);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17 * 29;
                // A null Indices makes the sum null so the term becomes 29, then it is multiplied
                // by 29.
                hash = (Indices?.GetHashCode() + hash ?? 29) * 29;
                // A null Values makes the result 29 whatever Indices held.
                return Values?.GetHashCode() + hash ?? 29;
            }
        }

        public void Deserialize(JsonTextReader jsonReader)
        {
            int depth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == "count")
                    {
                        // A null count becomes 1.
                        Count = jsonReader.ReadAsInt32() ?? 1;
                    }
                    else if (jsonReader.Value?.ToString() == "indices")
                    {
                        this.Indices = new Indices();
                        // The nested object is read by the child's own Deserialize before this
                        // loop continues.
                        Indices.Deserialize(jsonReader);
                    }
                    else if (jsonReader.Value?.ToString() == "values")
                    {
                        Values = new Values();
                        Values.Deserialize(jsonReader);
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && depth == jsonReader.Depth)
                {
                    // Only the EndObject at the depth captured on entry ends the loop, since the
                    // ends of nested objects sit deeper.
                    break;
                }
            }
        }

        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }
            writer.WriteStartObject();
            // count is always written, even the 0 left by the internal constructor.
            writer.WritePropertyName("count");
            writer.WriteValue(Count);
            if (Indices != null)
            {
                writer.WritePropertyName("indices");
                Indices.Serialize(writer);
            }
            if (Values != null)
            {
                writer.WritePropertyName("values");
                Values.Serialize(writer);
            }
            writer.WriteEndObject();
        }
    }
}
