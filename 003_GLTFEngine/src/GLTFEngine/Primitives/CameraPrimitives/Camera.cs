/*
 * Holds one glTF camera entry: a name plus either a perspective or an orthographic projection
 * object, read from and written to JSON with Newtonsoft readers and writers. The two projection
 * types read and write their own values. The camera writes only the surrounding object, the type
 * string and the name, and hands the reader or writer to the child when it meets the matching
 * property. CameraType can be set only by the typed constructors, Deserialize or Clone, so it
 * follows whichever child was supplied. Equality, hashing and cloning all treat a missing child as
 * a value in its own right.
 */
using GLTFEngine.Enums;
using Newtonsoft.Json;

namespace GLTFEngine.Primitives.CameraPrimitives
{
    public class Camera : IGltfSerializable
    {
        /// <summary>
        /// Leaves both projections null and CameraType at its default; Clone starts from this and
        /// then fills the fields itself.
        /// </summary>
        public Camera()
        {}

        public Camera(PerspectiveCamera perspective)
        {
            CameraType = CameraType.PERSPECTIVE;
            Perspective = perspective;
        }

        public Camera(OrthographicCamera orthographic)
        {
            CameraType = CameraType.ORTHOGRAPHIC;
            Orthographic = orthographic;
        }

        /// <summary>
        /// Name of Camera.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Between PERSPECTIVE and ORTHOGRAPHIC.
        /// </summary>
        internal CameraType CameraType { get; private set; }

        /// <summary>
        /// An orthographic camera containing properties to create an orthographic projection.
        /// </summary>
        internal OrthographicCamera Orthographic { get; private set; }

        /// <summary>
        /// A perspective camera containing properties to create a perspective projection.
        /// </summary>
        internal PerspectiveCamera Perspective { get; private set; }

        public bool Equals(Camera other)
        {
            // A null child on both sides counts as equal, while a null on only one side fails
            // through the ?? fallback; Name uses ordinal string ==.
            return other != null && 
                    (Perspective?.Equals(other.Perspective) ?? other.Perspective == null) &&
                    (Orthographic?.Equals(other.Orthographic) ?? other.Orthographic == null) && 
                    CameraType.Equals(other.CameraType) && Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Camera);
        }

        public override int GetHashCode()
        {
            // This is nullable int arithmetic: a null child or name makes the running hash null,
            // and the next step replaces it with 193. For example, with both children and Name
            // null, every step gives null until the last, which gives 193 * 23 +
            // CameraType.GetHashCode(). That last term is never null, so hash.Value cannot throw.
            var hash = unchecked(149 * 23) + Orthographic?.GetHashCode();
            hash = (hash ?? 193) * 23 + Perspective?.GetHashCode();
            hash = (hash ?? 193) * 23 + Name?.GetHashCode();
            hash = (hash ?? 193) * 23 + CameraType.GetHashCode();

            return hash.Value;
        }

        /// <summary>
        /// Deserializes the object from the specified <see cref="JsonTextReader"/> 
        /// </summary>
        /// <param name="jsonReader">The <see cref="JsonTextReader"/> of the object to deserialize.</param>
        public void Deserialize(JsonTextReader jsonReader)
        {
            // This is the depth of the starting token, and only the EndObject at this same depth
            // stops the loop. The nested projection objects are consumed by the children's own
            // Deserialize calls.
            var depth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    // The JSON type property is not read; CameraType is inferred from which
                    // projection object appears.
                    if (jsonReader.Value?.ToString() == GltfSchemaName.Perspective)
                    {
                        CameraType = CameraType.PERSPECTIVE;
                        Perspective = new PerspectiveCamera();
                        Perspective.Deserialize(jsonReader);
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Orthographic)
                    {
                        CameraType = CameraType.ORTHOGRAPHIC;
                        Orthographic = new OrthographicCamera();
                        Orthographic.Deserialize(jsonReader);
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Name)
                    {
                        // ReadAsString advances onto the value, so the next Read in the loop moves
                        // past it.
                        Name = jsonReader.ReadAsString();
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && depth == jsonReader.Depth)
                {
                    break;
                }
            }
        }


        /// <summary>
        /// Serialize the current <see cref="Camera"/> into the specified <see cref="JsonTextWriter"/>. 
        /// </summary>
        /// <param name="writer">The <see cref="JsonTextWriter"/> to serialize into.</param>
        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(GltfSchemaName.Type);
            // The enum name is lower-cased, so PERSPECTIVE is written as "perspective".
            writer.WriteValue(CameraType.ToString().ToLowerInvariant());

            // Perspective is checked first, so if both children are set, only the perspective
            // object is written.
            if(Perspective != null)
            {
                writer.WritePropertyName(GltfSchemaName.Perspective);
                Perspective.Serialize(writer);
            }
            else if(Orthographic != null)
            {
                writer.WritePropertyName(GltfSchemaName.Orthographic);
                Orthographic.Serialize(writer);
            }

            // Null or empty names are left out rather than written as empty strings.
            if (!string.IsNullOrEmpty(Name))
            {
                writer.WritePropertyName(GltfSchemaName.Name);
                writer.WriteValue(Name);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Deep clone the current instance.
        /// </summary>
        /// <returns>The new clone.</returns>
        public Camera Clone()
        {
            var clone = new Camera();

            // Orthographic is checked first here. Each child clone is a new instance, so changes
            // to the clone do not reach this camera.
            if (Orthographic != null)
            {
                clone.Orthographic = Orthographic.Clone();
            }
            else if (Perspective != null)
            {
                clone.Perspective = Perspective.Clone();
            }

            clone.CameraType = CameraType;
            clone.Name = Name;

            return clone;
        }
    }
}
