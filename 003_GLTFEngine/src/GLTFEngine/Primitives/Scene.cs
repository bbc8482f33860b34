/*
 * Describes a glTF scene by its name and the indices of its root nodes, with JSON reading and
 * writing and a copy. The merger treats the scene at position 0 as the main one and concatenates
 * the second document's roots into it.
 */
using Newtonsoft.Json;

namespace GLTFEngine.Primitives
{
    /// <summary>
    ///     Сценарий, описаный в gltf. В файле главный сценарий будет первым.
    /// </summary>
    public class Scene : IGltfSerializable
    {
        /// <summary>
        /// The default name is empty, and Serialize leaves out an empty name.
        /// </summary>
        public Scene(int[] nodes, string name = "")
        {
            Nodes = nodes;
            Name = name;
        }

        public Scene()
        {
        }

        public string Name { get; set; }
        public int[] Nodes { get; set; }

        public void Serialize(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            if (!string.IsNullOrEmpty(Name))
            {
                writer.WritePropertyName("name");
                writer.WriteValue(Name);
            }

            // A null list is left out, while an empty list is written as [].
            if (Nodes != null)
            {
                writer.WritePropertyName("nodes");
                writer.WriteStartArray();
                foreach (var i in Nodes)
                    writer.WriteValue(i);
                writer.WriteEndArray();
            }
            writer.WriteEndObject();
        }

        /// <summary>
        ///     The method deserialise scene section
        /// </summary>
        /// <param name="jsonReader">The Object which read the line of gltf file</param>
        public void Deserialize(JsonTextReader jsonReader)
        {
            // Reads name and nodes until the EndObject at the depth where reading began; other
            // properties are passed over.
            var getDepth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == "name") Name = jsonReader.ReadAsString();
                    else if (jsonReader.Value?.ToString() == "nodes") Nodes = GetPoints(jsonReader);
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && getDepth == jsonReader.Depth)
                    break;
            }
        }

        public Scene Clone()
        {
            var scene = new Scene();

            if (!string.IsNullOrEmpty(Name)) scene.Name = string.Copy(Name);
            // The copy gets its own array, so the merger can shift its indices without touching
            // the source scene.
            if (Nodes != null) scene.Nodes = Nodes.Clone() as int[];

            return scene;
        }

        /// <summary>
        /// Accepts only Integer tokens, so non-integer entries are skipped. It stops at the
        /// EndArray at the property name's depth.
        /// </summary>
        private int[] GetPoints(JsonTextReader jsonReader)
        {
            var list = new System.Collections.Generic.List<int>();
            var getDepth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.Integer &&
                    !string.IsNullOrEmpty(jsonReader.Value?.ToString()))
                {
                    list.Add(System.Convert.ToInt32(jsonReader.Value.ToString()));
                    continue;
                }

                if (jsonReader.Depth == getDepth && jsonReader.TokenType == JsonToken.EndArray)
                    break;
            }

            return list.ToArray();
        }
    }
}
