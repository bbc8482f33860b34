/*
 * Holds a glTF texture sampler: optional magnification and minification filters, S and T wrap
 * modes and a name, whose enum values Deserialize reads back as integers. Serialize leaves out
 * properties that still hold their defaults. Deserialize keeps the constructor's REPEAT wrap modes
 * and null filters for any key the JSON lacks. Equals and GetHashCode use only the filters and
 * wrap modes, so two samplers that differ only in Name compare equal.
 */
using GLTFEngine.Enums;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace GLTFEngine.Primitives.MaterialPrimitives
{
    public class Sampler : IGltfSerializable
    {
        /// <summary>
        /// Initialises a sampler with default parameters
        /// </summary>
        public Sampler()
        {
            WrapS = WrapEnum.REPEAT;
            WrapT = WrapEnum.REPEAT;
        }

        /// <summary>
        /// wrapT comes before wrapS in the parameter list, and Clone passes them in that order.
        /// </summary>
        public Sampler(MagFilter? magFilter, MinFilter? minFilter, WrapEnum wrapT = WrapEnum.REPEAT, WrapEnum wrapS = WrapEnum.REPEAT)
        {
            this.MagFilter = magFilter;
            this.MinFilter = minFilter;
            this.WrapT = wrapT;
            this.WrapS = wrapS;
        }

        /// <summary>
        /// Magnification filter, if null, magnification won't be defined according to the GLTF Specification
        /// </summary>
        public MagFilter? MagFilter { get; internal set; }
        /// <summary>
        /// Minification filter, if null, minification won't be defined according to the GLTF Specification
        /// </summary>
        public MinFilter? MinFilter { get; internal set; }

        /// <summary>
        /// S (u) wrapping mode.
        /// </summary>
        public WrapEnum WrapS { get; internal set; }
        /// <summary>
        /// T (v) wrapping mode.
        /// </summary>
        public WrapEnum WrapT { get; internal set; }
        /// <summary>
        /// Name of the sampler, will be exported
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Nullable filters compare with lifted ==, so two nulls are equal, while a null and a set
        /// value are not.
        /// </summary>
        public bool Equals(Sampler other)
        {
            return other != null &&
                   other.WrapS == WrapS &&
                   other.WrapT == WrapT &&
                   other.MagFilter == MagFilter &&
                   other.MinFilter == MinFilter;
        }

        public override bool Equals(object obj)
        {
            if (obj is Sampler sampler)
            {
                return Equals(sampler);
            }
            return false;
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // A null filter contributes the constant 193, and unchecked lets the products wrap
                // on overflow.
                int hash = ((17 * 23) + WrapT.GetHashCode()) * 23 + (MinFilter?.GetHashCode() ?? 193);
                hash = hash * 23 + (MagFilter?.GetHashCode() ?? 193);
                return hash * 23 + WrapS.GetHashCode();
            }
        }
        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
                return;

            writer.WriteStartObject();
            if (MagFilter.HasValue)
            {
                writer.WritePropertyName("magFilter");
                writer.WriteValue(MagFilter);
            }
            if (MinFilter.HasValue)
            {
                writer.WritePropertyName("minFilter");
                writer.WriteValue(MinFilter);
            }

            // wrapS and wrapT are written as a pair whenever any field differs from the defaults,
            // including when only a filter is set. With all defaults, the object holds at most the
            // name.
            if (MagFilter.HasValue || MinFilter.HasValue || WrapS != WrapEnum.REPEAT || WrapT != WrapEnum.REPEAT)
            {
                writer.WritePropertyName("wrapS");
                writer.WriteValue(WrapS);
                writer.WritePropertyName("wrapT");
                writer.WriteValue(WrapT);
            }

            if (!string.IsNullOrEmpty(Name))
            {
                writer.WritePropertyName("name");
                writer.WriteValue(Name);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Returns at the EndObject at the entry depth. A JSON null gives filter value 0 cast to
        /// the enum, or REPEAT for the wrap modes.
        /// </summary>
        public void Deserialize(JsonTextReader jsonReader)
        {
            int rootDepth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == "magFilter")
                        MagFilter = (MagFilter)(jsonReader.ReadAsInt32() ?? 0);
                    else if (jsonReader.Value?.ToString() == "minFilter")
                        MinFilter = (MinFilter)(jsonReader.ReadAsInt32() ?? 0);
                    else if (jsonReader.Value?.ToString() == "wrapS")
                        WrapS = (WrapEnum)(jsonReader.ReadAsInt32() ?? (int)WrapEnum.REPEAT);
                    else if (jsonReader.Value?.ToString() == "wrapT")
                        WrapT = (WrapEnum)(jsonReader.ReadAsInt32() ?? (int)WrapEnum.REPEAT);
                    else if (jsonReader.Value?.ToString() == "name")
                        Name = jsonReader.ReadAsString();
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && rootDepth == jsonReader.Depth)
                {
                    return;
                }
            }
        }

        public Sampler Clone()
        {
            // Unlike Equals, Clone also carries Name over to the copy.
            return new Sampler(MagFilter, MinFilter, WrapT, WrapS) { Name = Name };
        }
    }
}
