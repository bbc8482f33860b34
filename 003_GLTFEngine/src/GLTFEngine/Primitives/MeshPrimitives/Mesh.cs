/*
 * Models a glTF mesh as an ordered collection of primitives, an optional array of morph target
 * weights and an optional name. Serialize writes a JSON object that includes each property only
 * when it has content. Deserialize walks tokens and dispatches the primitives, weights and name
 * properties until the object that was open on entry closes. Equals and GetHashCode consider
 * primitives and weights but ignore the name, so two meshes that differ only in name compare
 * equal. Clone builds a new mesh whose primitives come from Primitive.Clone.
 */
using GLTFEngine.Primitives.MemoryManagment;
using GLTFEngine.Extension;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GLTFEngine.Primitives.MeshPrimitives
{
    public class Mesh : IGltfSerializable
    {
        public Mesh()
        {
            Primitives = new GltfCollection<Primitive>();
        }

        public GltfCollection<Primitive> Primitives { get; internal set; }

        public double[] Weights { get; set; }

        public string Name { get; set; }

        public bool Equals(Mesh other)
        {
            return other != null && other.Primitives.SequenceEqual(Primitives) &&
                   Weights.CompareLists(other.Weights);
        }

        public override bool Equals(object obj)
        {
            return obj is Mesh item && Equals(item);
        }

        public override int GetHashCode()
        {
            // Seed 17 is multiplied by 29 for each element, so the same values in another order
            // usually give a different hash, matching the order-sensitive SequenceEqual in Equals;
            // a null Weights adds nothing.
            int hash = 17;

            foreach (Primitive primitive in Primitives)
            {
                hash = hash * 29 + primitive.GetHashCode();
            }

            if (Weights != null)
            {
                foreach (double weight in Weights)
                {
                    hash = hash * 29 + weight.GetHashCode();
                }
            }

            return hash;
        }

        public void AddPrimitive(int materialIndex)
        {
            Primitives.Add(new Primitive(materialIndex));
        }

        public void Serialize(JsonTextWriter writer)
        {
            // A null writer makes this a silent no-op rather than an exception.
            if (writer == null)
            {
                return;
            }

            writer.WriteStartObject();

            // An empty primitive collection leaves the property out entirely.
            if (Primitives.Count > 0)
            {
                Primitives.Serialize(writer, "primitives");
            }

            // A non-null but empty array still emits "weights": [].
            if (Weights != null)
            {
                writer.WritePropertyName("weights");
                writer.WriteStartArray();

                foreach (double weight in Weights)
                {
                    writer.WriteValue(weight);
                }

                writer.WriteEndArray();
            }

            if (!string.IsNullOrEmpty(Name))
            {
                writer.WritePropertyName("name");
                writer.WriteValue(Name);
            }

            writer.WriteEnd();
        }

        public void Deserialize(JsonTextReader jsonReader)
        {
            // Stopping only on the EndObject at the entry depth lets nested objects, such as those
            // inside primitives, close without ending this loop; properties other than the three
            // handled ones are stepped over token by token.
            int depth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == "primitives")
                    {
                        Primitives.Deserialize(jsonReader);
                    }
                    else if (jsonReader.Value?.ToString() == "weights")
                    {
                        Weights = GetWeights(jsonReader);
                    }
                    else if (jsonReader.Value?.ToString() == "name")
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

        public Mesh Clone()
        {
            var mesh = new Mesh();

            if (!string.IsNullOrEmpty(Name))
            {
                mesh.Name = string.Copy(Name);
            }

            // An empty weights array is not copied, so the clone's Weights stays null and its
            // serialized form leaves out the property the original would write as an empty array.
            if (Weights != null && Weights.Length > 0)
            {
                mesh.Weights = Weights.Clone() as double[];
            }

            if (Primitives != null)
            {
                mesh.Primitives.AddRange(Primitives
                    .Select(primitive => primitive.Clone()).ToList());
            }

            return mesh;
        }

        /// <summary>
        /// Called with the reader on the weights property name; the EndArray closing the following
        /// array reports that same depth, so the loop ends there. Integer and float tokens are both
        /// accepted, so [0.5, 1] yields {0.5, 1.0}; other tokens are skipped.
        /// </summary>
        private double[] GetWeights(JsonTextReader jsonReader)
        {
            var weights = new List<double>();
            int depth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if ((jsonReader.TokenType == JsonToken.Integer || jsonReader.TokenType == JsonToken.Float) &&
                    !string.IsNullOrEmpty(jsonReader.Value?.ToString()))
                {
                    weights.Add(Convert.ToDouble(jsonReader.Value.ToString()));
                }
                else if (jsonReader.TokenType == JsonToken.EndArray && depth == jsonReader.Depth)
                {
                    break;
                }
            }

            return weights.ToArray();
        }
    }
}
