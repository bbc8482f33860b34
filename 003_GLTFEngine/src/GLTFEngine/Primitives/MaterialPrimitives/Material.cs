/*
 * Models a glTF material and converts it to and from its JSON object with Newtonsoft's streaming
 * reader and writer. The constructor seeds -1 sentinels for the metallic and roughness factors and
 * the alpha cutoff. Serialize omits any property still at a sentinel or at its glTF default, so a
 * material read from JSON without those keys writes back without them. Deserialize fills the same
 * properties Serialize emits, with base color and metallic-roughness data nested inside
 * "pbrMetallicRoughness". Equals compares floating values within Constants.E, and Clone
 * deep-copies every non-null member.
 */
using Newtonsoft.Json;
using System;
using GLTFEngine.Enums;
using Math = System.Math;

namespace GLTFEngine.Primitives.MaterialPrimitives
{
    public class Material : IGltfSerializable
    {
        public Material()
        {
            // Both textures are created here rather than left null because Serialize reads their
            // Index without a null check, and Deserialize fills these existing instances in place
            // instead of creating new ones.
            this.BaseTexture = new TextureInfo();
            this.MetallicRoughnessTexture = new TextureInfo();
            // -1 marks the factor as unset: Serialize writes metallicFactor and roughnessFactor
            // only when the value is greater than -1, so a default-constructed material omits
            // both.
            this.MetallicFactor = -1d;
            this.RoughnessFactor = -1d;
            this.EmissiveFactor = null;
            // BLEND is only a stored default; alphaMode is written only when RenderAlpha is true,
            // so this value never reaches JSON on its own.
            this.AlphaMode = AlphaModes.BLEND;
            // A negative cutoff means unset, because Serialize writes alphaCutoff only when it is
            // at least 0.
            this.AlphaCutoff = -1;
        }

        public Color BaseColor { get; internal set; }

        public TextureInfo BaseTexture { get; internal set; }

        public bool DoubleSided { get; internal set; }
        public Color EmissiveFactor { get; internal set; }
        public AlphaModes AlphaMode { get; internal set; }
        public float AlphaCutoff { get; internal set; }

        public double MetallicFactor { get; internal set; }

        public TextureInfo MetallicRoughnessTexture { get; internal set; }

        /// <summary>
        /// Gates the output of alphaMode in Serialize; Deserialize sets it whenever the JSON
        /// contains alphaMode, so a mode that was read is also written back.
        /// </summary>
        public bool RenderAlpha { get; internal set; }

        public double RoughnessFactor { get; internal set; }

        public NormalTextureInfo NormalTexture { get; internal set; }

        public OcclusionTextureInfo OcclusionTexture { get; internal set; }

        public TextureInfo EmissiveTexture { get; internal set; }

        public string Name { get; internal set; }

        public static MaterialBuilder CreateBuilder()
        {
            return new MaterialBuilder();
        }

        /// <summary>
        /// Reference members are equal when both are null or their own Equals agrees; the two
        /// double factors and the float cutoff count as equal when they differ by less than
        /// Constants.E, so values that differ only by rounding below that bound still match.
        /// </summary>
        public bool Equals(Material other)
        {
            return other != null &&
                   (BaseColor?.Equals(other.BaseColor) ?? other.BaseColor == null) &&
                   (BaseTexture?.Equals(other.BaseTexture) ?? other.BaseTexture == null) &&
                   RenderAlpha == other.RenderAlpha &&
                   DoubleSided == other.DoubleSided &&
                   AlphaMode == other.AlphaMode &&
                   (EmissiveFactor?.Equals(other.EmissiveFactor) ?? other.EmissiveFactor == null) &&
                   (Name?.Equals(other.Name) ?? other.Name == null) &&
                   (OcclusionTexture?.Equals(other.OcclusionTexture) ?? other.OcclusionTexture == null) &&
                   (NormalTexture?.Equals(other.NormalTexture) ?? other.NormalTexture == null) &&
                   (EmissiveTexture?.Equals(other.EmissiveTexture) ?? other.EmissiveTexture == null) &&
                    Math.Abs(RoughnessFactor - other.RoughnessFactor) < Constants.E &&
                    Math.Abs(MetallicFactor - other.MetallicFactor) < Constants.E &&
                   (MetallicRoughnessTexture?.Equals(other.MetallicRoughnessTexture) ?? other.MetallicRoughnessTexture == null) &&
                   Math.Abs(AlphaCutoff - other.AlphaCutoff) < Constants.E;
        }

        public override bool Equals(object obj)
        {
            return obj is Material mat && Equals(mat);
        }

        /// <summary>
        /// Mixes fields with the multiply-by-29 pattern, and unchecked lets the running product
        /// wrap on overflow instead of throwing. A null member contributes the constant 29, and
        /// Name and AlphaMode are not part of the hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 13;
                hash = hash * 29 + DoubleSided.GetHashCode();
                hash = hash * 29 + RenderAlpha.GetHashCode();
                hash = hash * 29 + RoughnessFactor.GetHashCode();
                hash = hash * 29 + MetallicFactor.GetHashCode();
                hash = hash * 29 + AlphaCutoff.GetHashCode();
                hash = hash * 29 + (BaseColor?.GetHashCode() ?? 29);
                hash = hash * 29 + (BaseTexture?.GetHashCode() ?? 29);
                hash = hash * 29 + (MetallicRoughnessTexture?.GetHashCode() ?? 29);
                hash = hash * 29 + (EmissiveFactor?.GetHashCode() ?? 29);
                hash = hash * 29 + (OcclusionTexture?.GetHashCode() ?? 29);
                hash = hash * 29 + (NormalTexture?.GetHashCode() ?? 29);
                hash = hash * 29 + (EmissiveTexture?.GetHashCode() ?? 29);
                return hash;
            }
        }

        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
                return;

            writer.WriteStartObject();
            // The cutoff is skipped both for the negative sentinel and for 0.5, the glTF default,
            // within Constants.E: 0.3 is written, while -1 and 0.5 are not.
            if (Math.Abs(AlphaCutoff - 0.5) > Constants.E && AlphaCutoff >= 0)
            {
                writer.WritePropertyName("alphaCutoff");
                writer.WriteValue(AlphaCutoff);
            }
            if (NormalTexture != null)
            {
                writer.WritePropertyName("normalTexture");
                NormalTexture.Serialize(writer);
            }
            if (OcclusionTexture != null)
            {
                writer.WritePropertyName("occlusionTexture");
                OcclusionTexture.Serialize(writer);
            }
            if (EmissiveTexture != null)
            {
                writer.WritePropertyName("emissiveTexture");
                EmissiveTexture.Serialize(writer);
            }

            // pbrMetallicRoughness is always emitted and becomes an empty object when every inner
            // property below is skipped.
            writer.WritePropertyName("pbrMetallicRoughness");
            writer.WriteStartObject();
            if (BaseColor != null)
            {
                writer.WritePropertyName("baseColorFactor");
                BaseColor.Serialize(writer);
            }

            // An Index of -1 is treated as no texture assigned; BaseTexture itself must not be
            // null here, since it is read without a check.
            if (BaseTexture.Index != -1)
            {
                writer.WritePropertyName("baseColorTexture");
                BaseTexture.Serialize(writer);
            }
            if (MetallicFactor > -1)
            {
                writer.WritePropertyName("metallicFactor");
                writer.WriteValue(MetallicFactor);
            }
            if (RoughnessFactor > -1)
            {
                writer.WritePropertyName("roughnessFactor");
                writer.WriteValue(RoughnessFactor);
            }
            if (MetallicRoughnessTexture.Index != -1)
            {
                writer.WritePropertyName("metallicRoughnessTexture");
                MetallicRoughnessTexture.Serialize(writer);
            }
            // Closes pbrMetallicRoughness; emissiveFactor and everything after it belong to the
            // outer material object.
            writer.WriteEndObject();
            if (EmissiveFactor != null)
            {
                writer.WritePropertyName("emissiveFactor");
                EmissiveFactor.Serialize(writer);
            }
            if (DoubleSided)
            {
                writer.WritePropertyName("doubleSided");
                writer.WriteValue(DoubleSided);
            }

            // Pairs with Deserialize, which parses this upper-cased name back case-insensitively.
            if (RenderAlpha)
            {
                writer.WritePropertyName("alphaMode");
                writer.WriteValue(AlphaMode.ToString().ToUpper());
            }
            if (!string.IsNullOrEmpty(Name))
            {
                writer.WritePropertyName("name");
                writer.WriteValue(Name);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// The reader's depth at entry is recorded, and the loop returns at the first EndObject
        /// with that same depth; EndObject tokens of nested objects such as texture infos sit
        /// deeper and are passed over.
        /// </summary>
        public void Deserialize(JsonTextReader jsonReader)
        {
            int rootDepth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    // Names with no matching case are ignored; the next Read steps onto their
                    // value token, which the loop then passes over.
                    switch (jsonReader.Value as string)
                    {
                        case "baseColorFactor":
                            BaseColor = new Color();
                            BaseColor.Deserialize(jsonReader);
                            break;
                        case "metallicFactor":
                            // A JSON null falls back to 1.0, the glTF default, while an absent key
                            // leaves the -1 sentinel set by the constructor.
                            MetallicFactor = jsonReader.ReadAsDouble() ?? 1.0;
                            break;
                        case "roughnessFactor":
                            RoughnessFactor = jsonReader.ReadAsDouble() ?? 1.0;
                            break;
                        case "alphaCutoff":
                            AlphaCutoff = (float)(jsonReader.ReadAsDouble() ?? 0.5);
                            break;
                        case "baseColorTexture":
                            // Fills the TextureInfo instance created in the constructor rather
                            // than a new one.
                            BaseTexture.Deserialize(jsonReader);
                            break;
                        case "metallicRoughnessTexture":
                            MetallicRoughnessTexture.Deserialize(jsonReader);
                            break;
                        case "doubleSided":
                            DoubleSided = jsonReader.ReadAsBoolean() ?? false;
                            break;
                        case "alphaMode":
                            // RenderAlpha is set so that Serialize writes alphaMode back out.
                            // Enum.Parse ignores case, so "blend" and "BLEND" give the same
                            // member, and it throws on a name that is not an AlphaModes member.
                            RenderAlpha = true;
                            AlphaMode = (AlphaModes)Enum.Parse(typeof(AlphaModes), jsonReader.ReadAsString(), true);
                            break;
                        case "emissiveFactor":
                            EmissiveFactor = new Color();
                            EmissiveFactor.Deserialize(jsonReader);
                            break;
                        case "occlusionTexture":
                            OcclusionTexture = new OcclusionTextureInfo();
                            OcclusionTexture.Deserialize(jsonReader);
                            break;
                        case "normalTexture":
                            NormalTexture = new NormalTextureInfo();
                            NormalTexture.Deserialize(jsonReader);
                            break;
                        case "emissiveTexture":
                            EmissiveTexture = new TextureInfo();
                            EmissiveTexture.Deserialize(jsonReader);
                            break;
                        case "name":
                            this.Name = jsonReader.ReadAsString();
                            break;
                    }
                    continue;
                }

                if (jsonReader.TokenType == JsonToken.EndObject && rootDepth == jsonReader.Depth)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Value members are copied directly. Each reference member is cloned only when non-null;
        /// otherwise the clone keeps what the constructor set, which is a fresh TextureInfo for the
        /// base and metallic-roughness textures and null for the rest. string.Copy gives the clone
        /// its own string instance.
        /// </summary>
        public Material Clone()
        {
            Material clone = new Material
            {
                RoughnessFactor = this.RoughnessFactor,
                DoubleSided = this.DoubleSided,
                AlphaMode = this.AlphaMode,
                AlphaCutoff = this.AlphaCutoff,
                MetallicFactor = this.MetallicFactor,
                RenderAlpha = this.RenderAlpha
            };

            if (!string.IsNullOrEmpty(this.Name))
                clone.Name = string.Copy(this.Name);
            if (this.MetallicRoughnessTexture != null)
                clone.MetallicRoughnessTexture = this.MetallicRoughnessTexture.Clone();
            if (this.NormalTexture != null)
                clone.NormalTexture = this.NormalTexture.Clone();
            if (this.BaseColor != null)
                clone.BaseColor = this.BaseColor.Clone();
            if (this.BaseTexture != null)
                clone.BaseTexture = this.BaseTexture.Clone();
            if (this.EmissiveFactor != null)
                clone.EmissiveFactor = this.EmissiveFactor.Clone();
            if (this.EmissiveTexture != null)
                clone.EmissiveTexture = this.EmissiveTexture.Clone();
            if (this.OcclusionTexture != null)
                clone.OcclusionTexture = this.OcclusionTexture.Clone();

            return clone;
        }
    }
}
