/*
 * Names the node and property an animation channel drives, with -1 meaning no node, and reads and
 * writes that pair as a JSON object. Equality and hashing use both values.
 */
using System;
using GLTFEngine.Enums;
using Newtonsoft.Json;

namespace GLTFEngine.Primitives.Animation
{
    public class ChannelTarget : IGltfSerializable
    {
        public ChannelTarget(TargetPath path, int node = -1)
        {
            Path = path;
            Node = node;
        }

        /// <summary>
        /// Matches the public default, so a target built for reading has no node until one is read.
        /// </summary>
        internal ChannelTarget()
        {
            Node = -1;
        }

        public int Node { get; internal set; }

        public TargetPath Path { get; private set; }

        public bool Equals(ChannelTarget other)
        {
            return other != null &&  other.Node == Node && other.Path == Path;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ChannelTarget target))
            {
                return false;
            }

            return Equals(target);
        }

        public override int GetHashCode()
        {
            // With Node -1, this is 3426 * 23 = 78798 plus the path's hash.
            return (149 * 23 + Node) * 23 + Path.GetHashCode();
        }

        public ChannelTarget Clone()
        {
            return new ChannelTarget(Path, Node);
        }

        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartObject();

            if (Node > -1)
            {
                writer.WritePropertyName("node");
                writer.WriteValue(Node);
            }

            writer.WritePropertyName("path");
            // Writes the member name in lower case, such as rotation for ROTATION. Deserialize
            // parses case-insensitively, so the value round-trips.
            writer.WriteValue(Path.ToString().ToLowerInvariant());

            writer.WriteEndObject();
        }

        public void Deserialize(JsonTextReader jsonReader)
        {
            var rootDepth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    var valueStr = jsonReader.Value?.ToString();

                    if (valueStr == "node")
                    {
                        // A null or missing value leaves -1, which Serialize then omits.
                        Node = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (valueStr == "path")
                    {
                        // An unknown path string makes Enum.Parse throw. An absent path leaves
                        // Path unchanged, which is TRANSLATION for a target made by the internal
                        // constructor.
                        Path = (TargetPath) Enum.Parse(typeof(TargetPath), jsonReader.ReadAsString(), true);
                    }
                }

                else if (jsonReader.TokenType == JsonToken.EndObject && rootDepth == jsonReader.Depth)
                {
                    break;
                }
            }
        }
    }
}
