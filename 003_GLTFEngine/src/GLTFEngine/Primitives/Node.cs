/*
 * Models one glTF node: indices of a mesh, camera and skin (-1 when absent), child node indices,
 * transform arrays and morph weights. It reads and writes the node as JSON using the glTF property
 * names, compares nodes by value and makes deep copies. On output it skips negative indices and
 * null or empty arrays, so these sentinels never reach the JSON. The merger relies on the -1
 * sentinels to decide which indices to offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GLTFEngine.Primitives
{
    /// <summary>
    ///     Узлы содержат иерархию, а также геометрические преобразования моделей и скинов
    /// </summary>
    public class Node : IGltfSerializable
    {
        /// <summary>
        /// -1 marks a missing mesh, camera or skin; Serialize and the merger both test for it.
        /// </summary>
        public Node()
        {
            Children = new List<int>();
            MeshIndex = -1;
            Camera = -1;
            Skin = -1;
        }

        public Node(int meshIndex)
        {
            Children = new List<int>();
            MeshIndex = meshIndex;
            Camera = -1;
            Skin = -1;
        }

        public int Camera { get; set; }

        public int Skin { get; set; }

        public double[] Weights { get; set; }

        /// <summary>
        ///     Геометрическая матрица вершин
        /// </summary>
        public double[] Matrix { get; set; }

        public double[] Rotation { get; set; }

        public double[] Scale { get; set; }

        public double[] Translation { get; set; }

        public List<int> Children { get; set; }

        public int MeshIndex { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Name takes no part in equality; arrays are compared element by element, and null equals
        /// only null.
        /// </summary>
        public bool Equals(Node other) => other != null &&
                                          MeshIndex == other.MeshIndex &&
                                          Skin == other.Skin &&
                                          Camera == other.Camera &&
                                          SequenceEquals(Weights, other.Weights) &&
                                          SequenceEquals(Matrix, other.Matrix) &&
                                          SequenceEquals(Rotation, other.Rotation) &&
                                          SequenceEquals(Scale, other.Scale) &&
                                          SequenceEquals(Translation, other.Translation) &&
                                          SequenceEquals(Children, other.Children);

        public override bool Equals(object obj) => Equals(obj as Node);

        /// <summary>
        /// Name is also left out here, matching Equals; a null or empty array adds nothing to the
        /// hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 17;

            hash = hash * 23 + Camera;
            hash = hash * 23 + MeshIndex;
            hash = hash * 23 + Skin;

            if (Children != null && Children.Count >= 1)
            {
                foreach (var e in Children)
                    hash = hash * 23 + e;
            }

            if (Weights != null && Weights.Length >= 1)
            {
                foreach (var e in Weights)
                    hash = hash * 23 + e.GetHashCode();
            }

            if (Matrix != null && Matrix.Length >= 1)
            {
                foreach (var e in Matrix)
                    hash = hash * 23 + e.GetHashCode();
            }

            if (Rotation != null && Rotation.Length >= 1)
            {
                foreach (var e in Rotation)
                    hash = hash * 23 + e.GetHashCode();
            }

            if (Scale != null && Scale.Length >= 1)
            {
                foreach (var e in Scale)
                    hash = hash * 23 + e.GetHashCode();
            }

            if (Translation != null && Translation.Length >= 1)
            {
                foreach (var e in Translation)
                    hash = hash * 23 + e.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Appends the indices 1 to count in order; for example, count 3 adds [1, 2, 3] after any
        /// existing children.
        /// </summary>
        public void AddChildren(int count)
        {
            var array = new int[count];
            for (var index = 1; index <= count; index++)
                array[index - 1] = index;
            Children.AddRange(array);
        }

        /// <summary>
        ///     Deep copy
        /// </summary>
        public Node Clone()
        {
            var node = new Node(MeshIndex) {Camera = Camera, Skin = Skin};
            if (!string.IsNullOrEmpty(Name)) node.Name = string.Copy(Name);
            // An empty array becomes null in the copy, which Serialize writes the same way, since
            // it skips both.
            if (Matrix != null && Matrix.Length > 0) node.Matrix = Matrix.Clone() as double[];
            if (Translation != null && Translation.Length > 0) node.Translation = Translation.Clone() as double[];
            if (Scale != null && Scale.Length > 0) node.Scale = Scale.Clone() as double[];
            if (Rotation != null && Rotation.Length > 0) node.Rotation = Rotation.Clone() as double[];
            if (Weights != null && Weights.Length > 0) node.Weights = Weights.Clone() as double[];
            // With no children the copy keeps the new list from its constructor, so the two nodes
            // never share a list.
            if (Children != null && Children.Count > 0) node.Children = new List<int>(Children);

            return node;
        }

        /// <summary>
        ///     The method deserialise node section
        /// </summary>
        /// <param name="jsonReader">The Object which read the line of gltf file</param>
        public void Deserialize(JsonTextReader jsonReader)
        {
            // Reads properties until the EndObject at the depth where reading began.
            var getDepth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    switch (jsonReader.Value)
                    {
                        case "mesh":
                            // A JSON null yields no int, and -1 is stored as the absent marker.
                            MeshIndex = jsonReader.ReadAsInt32() ?? -1;
                            break;
                        case "camera":
                            Camera = jsonReader.ReadAsInt32() ?? -1;
                            break;
                        case "skin":
                            Skin = jsonReader.ReadAsInt32() ?? -1;
                            break;
                        case "matrix":
                            Matrix = GetPoints<double>(jsonReader);
                            break;
                        case "weights":
                            Weights = GetPoints<double>(jsonReader);
                            break;
                        case "rotation":
                            Rotation = GetPoints<double>(jsonReader);
                            break;
                        case "scale":
                            Scale = GetPoints<double>(jsonReader);
                            break;
                        case "translation":
                            Translation = GetPoints<double>(jsonReader);
                            break;
                        case "children":
                            // The child indices arrive as an array and are kept as a list so they
                            // can be rewritten and extended.
                            Children = GetPoints<int>(jsonReader).ToList();
                            break;
                        case "name":
                            Name = jsonReader.ReadAsString();
                            break;
                    }
                }

                // Not an else branch: after a case has consumed its value, the current token is
                // that value or the array's EndArray. So only this object's own closing brace at
                // the starting depth ends the loop.
                if (jsonReader.TokenType == JsonToken.EndObject && getDepth == jsonReader.Depth)
                    break;
            }
        }

        #region Necessary methods

        public void Serialize(JsonTextWriter writer)
        {
            // With a null writer nothing is written and no exception is raised.
            if (writer == null) return;
            writer.WriteStartObject();

            if (MeshIndex >= 0)
            {
                writer.WritePropertyName("mesh");
                writer.WriteValue(MeshIndex);
            }

            if (Camera >= 0)
            {
                writer.WritePropertyName("camera");
                writer.WriteValue(Camera);
            }

            if (Skin >= 0)
            {
                writer.WritePropertyName("skin");
                writer.WriteValue(Skin);
            }

            // Each array is written only when it is non-null and non-empty, so a node without
            // children gets no "children" key.
            ArraySerialize(writer, Children.ToArray(), "children");
            ArraySerialize(writer, Matrix, "matrix");
            ArraySerialize(writer, Weights, "weights");
            ArraySerialize(writer, Translation, "translation");
            ArraySerialize(writer, Rotation, "rotation");
            ArraySerialize(writer, Scale, "scale");

            if (!string.IsNullOrEmpty(Name))
            {
                writer.WritePropertyName("name");
                writer.WriteValue(Name);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Null and non-null never match; two non-null sequences must have equal elements in the
        /// same order.
        /// </summary>
        private static bool SequenceEquals<T>(IEnumerable<T> first, IEnumerable<T> second) =>
            first == null ? second == null : second != null && first.SequenceEqual(second);

        /// <summary>
        /// Writes the name and a JSON array of the elements, or nothing at all for a null writer or
        /// a null or empty array.
        /// </summary>
        private void ArraySerialize<T>(JsonTextWriter writer, T[] array, string propertyName)
        {
            if (writer == null || array == null ||
                array.Length == 0) return;

            writer.WritePropertyName(propertyName);
            writer.WriteStartArray();
            foreach (var i in array)
                writer.WriteValue(i);
            writer.WriteEndArray();
        }

        /// <summary>
        /// Collects numeric tokens into an array of T by converting each through its string form.
        /// It stops at the EndArray at the depth the reader held on entry, which is the depth of
        /// the property name. For example, "scale": [1, 2.5, 1] read as double gives {1.0, 2.5,
        /// 1.0}.
        /// </summary>
        private T[] GetPoints<T>(JsonTextReader jsonReader)
        {
            var list = new List<T>();
            var getDepth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if ((jsonReader.TokenType == JsonToken.Float || jsonReader.TokenType == JsonToken.Integer) &&
                    !string.IsNullOrEmpty(jsonReader.Value?.ToString()))
                {
                    list.Add((T) Convert.ChangeType(jsonReader.Value.ToString(), typeof(T)));
                    continue;
                }

                if (jsonReader.Depth == getDepth && jsonReader.TokenType == JsonToken.EndArray)
                    break;
            }

            return list.ToArray();
        }

        #endregion
    }
}
