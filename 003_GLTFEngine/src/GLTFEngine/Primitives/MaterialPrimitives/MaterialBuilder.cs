/*
 * Builds a Material through chained setters, each of which changes one property of a single
 * wrapped instance and returns the builder. The constructor replaces the Material sentinels with
 * glTF defaults: a white base color and metallic and roughness factors of 1, so a built material
 * writes those values explicitly. Build returns that same instance on every call, so setters
 * called after Build change materials already handed out.
 */
using GLTFEngine.Enums;
using System;

namespace GLTFEngine.Primitives.MaterialPrimitives
{
    public class MaterialBuilder
    {
        private readonly Material _material;

        public MaterialBuilder()
        {
            _material = new Material();
            // Replaces the null base color of a bare Material, so baseColorFactor is serialized
            // unless SetBaseColor(null) is called later.
            _material.BaseColor = new Color(1d, 1d, 1d, 1d);
            _material.MetallicFactor = 1;
            _material.RoughnessFactor = 1;
            _material.BaseTexture = new TextureInfo();
            _material.MetallicRoughnessTexture = new TextureInfo();
        }

        /// <summary>
        /// Lets a builder be passed wherever a Material is expected; a null builder converts to
        /// null instead of throwing.
        /// </summary>
        public static implicit operator Material(MaterialBuilder builder)
        {
            return builder == null ? null : builder.Build();
        }

        public Material Build()
        {
            return _material;
        }

        /// <summary>
        /// Required for alphaMode to be written at all; SetAlphaMode alone only stores the value.
        /// </summary>
        public MaterialBuilder EnableAlphaRender()
        {
            _material.RenderAlpha = true;

            return this;
        }

        public MaterialBuilder EnableDoubleSided()
        {
            _material.DoubleSided = true;

            return this;
        }

        /// <summary>
        /// Null is accepted and clears the base color, after which Serialize omits baseColorFactor;
        /// a non-null color without alpha throws ArgumentException.
        /// </summary>
        public MaterialBuilder SetBaseColor(Color baseColor)
        {
            if (baseColor != null)
                if (!baseColor.HasAlpha)
                    throw new ArgumentException("Base color requires alpha to be set", nameof(baseColor));

            _material.BaseColor = baseColor;
            return this;
        }

        /// <summary>
        /// Must not be null, because Material.Serialize reads BaseTexture.Index without a null
        /// check; the same holds for SetMetallicRoughnessTexture.
        /// </summary>
        public MaterialBuilder SetBaseTexture(TextureInfo textureInfo)
        {
            _material.BaseTexture = textureInfo;

            return this;
        }

        public MaterialBuilder SetAlphaMode(AlphaModes alphaMode)
        {
            _material.AlphaMode = alphaMode;

            return this;
        }

        /// <summary>
        /// No range check is made here; Serialize drops negative cutoffs and 0.5, so those values
        /// never reach the JSON.
        /// </summary>
        public MaterialBuilder SetAlphaCutoff(float alphaCutoff)
        {
            _material.AlphaCutoff = alphaCutoff;

            return this;
        }

        /// <summary>
        /// Emissive factor does not have alpha channel, and will be read as such
        /// </summary>
        /// <param name="emissiveFactor"></param>
        /// <returns></returns>
        public MaterialBuilder SetEmissiveFactor(Color emissiveFactor)
        {
            // Mirrors SetBaseColor: null clears the factor, and a color that carries alpha is
            // rejected.
            if (emissiveFactor != null)
                if (emissiveFactor.HasAlpha)
                    throw new ArgumentException("Emissive factor does not support alpha", nameof(emissiveFactor));

            _material.EmissiveFactor = emissiveFactor;

            return this;
        }
        /// <summary>
        /// Values of -1 or below are treated by Serialize as unset and are not written;
        /// SetRoughnessFactor follows the same rule.
        /// </summary>
        public MaterialBuilder SetMetallicFactor(double metallicFactor)
        {
            _material.MetallicFactor = metallicFactor;

            return this;
        }

        public MaterialBuilder SetMetallicRoughnessTexture(TextureInfo metallicRoughnessTexture)
        {
            _material.MetallicRoughnessTexture = metallicRoughnessTexture;

            return this;
        }

        public MaterialBuilder SetNormalTexture(NormalTextureInfo normalTextureInfo)
        {
            _material.NormalTexture = normalTextureInfo;

            return this;
        }

        public MaterialBuilder SetEmissiveTexture(TextureInfo emissiveTexture)
        {
            _material.EmissiveTexture = emissiveTexture;

            return this;
        }

        public MaterialBuilder SetNameOfMaterial(string name)
        {
            _material.Name = name;

            return this;
        }

        public MaterialBuilder SetOcclusionTexture(OcclusionTextureInfo occlusionTextureInfo)
        {
            _material.OcclusionTexture = occlusionTextureInfo;

            return this;
        }

        public MaterialBuilder SetRoughnessFactor(double roughnessFactor)
        {
            _material.RoughnessFactor = roughnessFactor;

            return this;
        }
    }
}
