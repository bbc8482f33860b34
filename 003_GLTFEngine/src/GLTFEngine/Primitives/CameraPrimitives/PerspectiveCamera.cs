/*
 * Holds the perspective projection values of a glTF camera and reads and writes them as one JSON
 * object. AspectRatio and Zfar use -1.0 to mean unset, both as the optional constructor defaults
 * and in the internal constructor that Camera uses before calling Deserialize. Serialize writes
 * each value only when it is above zero, so unset markers, zeros and negatives are all left out.
 * No value is range-checked anywhere in the type. Equality compares the four values within the
 * Constants.E tolerance.
 */
using Newtonsoft.Json;
using System;

namespace GLTFEngine.Primitives.CameraPrimitives
{
    public class PerspectiveCamera : IGltfSerializable
    {
        /// <param name="zfar">The floating-point distance to the far clipping plane. If zfar is undefined, the client SHOULD use an infinite projection matrix.</param>
        public PerspectiveCamera(double yfov, double znear, double aspectRatio = -1.0, double zfar = -1.0)
        {
            AspectRatio = aspectRatio;
            Yfov = yfov;
            Zfar = zfar;
            Znear = znear;
        }

        /// <summary>
        /// Sets the unset markers for AspectRatio and Zfar; Yfov and Znear start at 0.0, which
        /// Serialize also leaves out.
        /// </summary>
        internal PerspectiveCamera()
        {
            AspectRatio = -1.0;
            Zfar = -1.0;
        }

        public double AspectRatio { get; private set; }

        public double Yfov { get; private set; }

        public double Zfar { get; private set; }

        public double Znear { get; private set; }

        public bool Equals(PerspectiveCamera other)
        {
            // This is a tolerance comparison on all four values, so two cameras that both have
            // AspectRatio at the -1.0 marker compare equal on that value.
            return other != null && Math.Abs(Zfar - other.Zfar) < Constants.E && Math.Abs(AspectRatio - other.AspectRatio) < Constants.E
                && Math.Abs(Znear - other.Znear) < Constants.E && Math.Abs(Yfov - other.Yfov) < Constants.E;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PerspectiveCamera);
        }

        public override int GetHashCode()
        {
            var hash = unchecked(149 * 23) + AspectRatio.GetHashCode();
            hash = hash * 23 + Zfar.GetHashCode();
            hash = hash * 23 + Znear.GetHashCode();
            hash = hash * 23 + Yfov.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Deep clone the current instance.
        /// </summary>
        /// <returns>The new clone.</returns>
        public PerspectiveCamera Clone()
        {
            // The argument order follows the constructor (yfov, znear, aspectRatio, zfar), not the
            // property order. Since nothing is checked, swapped arguments would copy the wrong
            // values without any error.
            return new PerspectiveCamera(Yfov, Znear, AspectRatio, Zfar);
        }

        /// <summary>
        /// Serialize the current <see cref="PerspectiveCamera"/> into the specified <see cref="JsonTextWriter"/>. 
        /// </summary>
        /// <param name="writer">The <see cref="JsonTextWriter"/> to serialize into.</param>
        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartObject();

            // Only positive values are written. For example, AspectRatio -1.0 and Yfov 0.8 write
            // yfov but no aspectRatio, plus zfar and znear only if they are above zero.
            if(AspectRatio > 0.0)
            {
                writer.WritePropertyName(GltfSchemaName.AspectRatio);
                writer.WriteValue(AspectRatio);
            }

            if(Yfov > 0.0)
            {
                writer.WritePropertyName(GltfSchemaName.Yfov);
                writer.WriteValue(Yfov);
            }


            // A Zfar left at -1.0 is not written, so the output has no far plane.
            if (Zfar > 0.0)
            {
                writer.WritePropertyName(GltfSchemaName.Zfar);
                writer.WriteValue(Zfar);
            }

            // A Znear of exactly 0.0 is also dropped here, unlike the orthographic camera, which
            // writes a zero znear.
            if (Znear > 0.0)
            {
                writer.WritePropertyName(GltfSchemaName.Znear);
                writer.WriteValue(Znear);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Deserializes the object from the specified <see cref="JsonTextReader"/> 
        /// </summary>
        /// <param name="jsonReader">The <see cref="JsonTextReader"/> of the object to deserialize.</param>
        public void Deserialize(JsonTextReader jsonReader)
        {
            // This is the depth of the starting token; only the EndObject at this depth ends the
            // loop.
            var depth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == GltfSchemaName.AspectRatio)
                    {
                        // A JSON null becomes 0.0 rather than the -1.0 marker, but Serialize
                        // leaves out both, so the output is the same.
                        AspectRatio = jsonReader.ReadAsDouble() ?? 0.0;
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Yfov)
                    {
                        Yfov = jsonReader.ReadAsDouble() ?? 0.0;
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Zfar)
                    {
                        Zfar = jsonReader.ReadAsDouble() ?? 0.0;
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Znear)
                    {
                        Znear = jsonReader.ReadAsDouble() ?? 0.0;
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && depth == jsonReader.Depth)
                {
                    break;
                }
            }
        }
    }
}
