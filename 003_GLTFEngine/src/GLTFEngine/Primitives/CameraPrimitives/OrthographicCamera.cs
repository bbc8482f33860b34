/*
 * Holds the four orthographic projection values of a glTF camera and reads and writes them as one
 * JSON object. The public constructor checks the clipping distances, while the internal
 * parameterless one leaves every value at zero for Deserialize to fill without checks. Deserialize
 * turns a JSON null znear into -1.0. Serialize leaves out a znear at or below -1.0 and a zfar at
 * or below zero. Equality compares values within the Constants.E tolerance.
 */
using Newtonsoft.Json;
using System;

namespace GLTFEngine.Primitives.CameraPrimitives
{
    public class OrthographicCamera : IGltfSerializable
    {
        /// <summary>
        /// Only the clipping planes are checked: zfar must be above zero and znear at least zero.
        /// Xmag and ymag accept any value, including zero and negatives. Zfar is checked first, so
        /// a call with both invalid reports zfar.
        /// </summary>
        public OrthographicCamera(double xmag, double ymag, double zfar, double znear)
        {
            Xmag = xmag;
            Ymag = ymag;

            if(zfar <= 0.0)
            {
                throw new ArgumentOutOfRangeException("zfar", zfar, "Expected value to be greater than 0");
            }

            Zfar = zfar;

            if (znear < 0.0)
            {
                throw new ArgumentOutOfRangeException("znear", znear, "Expected value to be greater than or equal to 0");
            }

            Znear = znear;
        }

        /// <summary>
        /// Skips all checks so Deserialize can store values exactly as read; any value not read
        /// stays 0.0.
        /// </summary>
        internal OrthographicCamera()
        { }

        public double Xmag { get; private set; }

        public double Ymag { get; private set; }

        public double Zfar { get; private set; }

        public double Znear { get; private set; }

        public bool Equals(OrthographicCamera other)
        {
            // Each pair of values must differ by less than Constants.E, so small rounding
            // differences still compare equal.
            return other != null && Math.Abs(Zfar - other.Zfar) < Constants.E && Math.Abs(Xmag - other.Xmag) < Constants.E
                && Math.Abs(Znear - other.Znear) < Constants.E && Math.Abs(Ymag - other.Ymag) < Constants.E;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OrthographicCamera);
        }

        public override int GetHashCode()
        {
            var hash = unchecked(149 * 23) + Ymag.GetHashCode();
            hash = hash * 23 + Zfar.GetHashCode();
            hash = hash * 23 + Znear.GetHashCode();
            hash = hash * 23 + Xmag.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Deep clone the current instance.
        /// </summary>
        /// <returns>The new clone.</returns>
        public OrthographicCamera Clone()
        {
            // Goes through the public constructor, so its zfar and znear range checks run on the
            // copied values and can throw.
            return new OrthographicCamera(Xmag, Ymag, Zfar, Znear);
        }

        /// <summary>
        /// Serialize the current <see cref="OrthographicCamera"/> into the specified <see cref="JsonTextWriter"/>. 
        /// </summary>
        /// <param name="writer">The <see cref="JsonTextWriter"/> to serialize into.</param>
        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(GltfSchemaName.Xmag);
            writer.WriteValue(Xmag);

            writer.WritePropertyName(GltfSchemaName.Ymag);
            writer.WriteValue(Ymag);

            // A Zfar of zero or less is left out; that includes the 0.0 from the internal
            // constructor and from a null value on reading.
            if (Zfar > 0.0)
            {
                writer.WritePropertyName(GltfSchemaName.Zfar);
                writer.WriteValue(Zfar);
            }

            // The value -1.0 marks an unset znear, while zero is still written. For example, a
            // JSON znear of null reads as -1.0 and is then left out, but a missing znear keeps 0.0
            // from the internal constructor and is written as 0.
            if (Znear > -1.0)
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
            // This is the depth of the starting token; only the EndObject at this depth stops the
            // loop, and tokens of unknown properties are passed over one by one.
            var depth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == GltfSchemaName.Xmag)
                    {
                        // ReadAsDouble returns null for a JSON null, which falls back to 0.0 here.
                        Xmag = jsonReader.ReadAsDouble() ?? 0.0;
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Ymag)
                    {
                        Ymag = jsonReader.ReadAsDouble() ?? 0.0;
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Zfar)
                    {
                        Zfar = jsonReader.ReadAsDouble() ?? 0.0;
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Znear)
                    {
                        // Unlike the other values, a null znear falls back to -1.0, the marker
                        // Serialize uses to leave it out.
                        Znear = jsonReader.ReadAsDouble() ?? -1.0;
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
