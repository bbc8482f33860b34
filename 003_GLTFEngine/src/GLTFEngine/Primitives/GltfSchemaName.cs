namespace GLTFEngine.Primitives
{
    /// <summary>
    /// The names of the glTF 2.0 properties.
    /// </summary>
    internal static class GltfSchemaName
    {
        /// <summary>
        /// Values must match the glTF property names exactly, including case, because JSON keys are
        /// case-sensitive.
        /// </summary>
        internal const string AspectRatio = "aspectRatio";
        internal const string Index = "index";
        internal const string InverseBindMatrices = "inverseBindMatrices";
        internal const string Joints = "joints";
        internal const string Name = "name";
        internal const string Orthographic = "orthographic";
        internal const string Perspective = "perspective";
        internal const string Sampler = "sampler";
        internal const string Skeleton = "skeleton";
        internal const string Source = "source";
        internal const string TexCoord = "texCoord";
        internal const string Type = "type";
        internal const string Xmag = "xmag";
        internal const string Yfov = "yfov";
        internal const string Ymag = "ymag";
        internal const string Zfar = "zfar";
        internal const string Znear = "znear";
    }
}
