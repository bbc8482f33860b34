/*
 * Declares the enumerations the engine shares: document kinds, image types, accessor layout,
 * primitive modes, animation targets and interpolation, cameras, texture sampling, alpha modes,
 * buffer views and axes.
 */
namespace GLTFEngine.Enums
{
    public enum GltfTypes
    {
        Embedded,
        Gltf,
        Glb
    }

    public enum MimeTypes
    {
        image_jpeg,
        image_png
    }

    /// <summary>
    /// Members carry numeric codes. GetCountOfByte maps each one to a component size and throws for
    /// any other value.
    /// </summary>
    public enum ComponentType
    {
        BYTE = 5120,
        UNSIGNED_BYTE = 5121,
        SHORT = 5122,
        UNSIGNED_SHORT = 5123,
        UNSIGNED_INT = 5125,
        FLOAT = 5126
    }

    /// <summary>
    /// Each value is the number of components in one element. Sampler divides a flat float count by
    /// it, so 8 floats as VEC4 give 2 elements. MAT2 and VEC4 share the value 4.
    /// </summary>
    public enum ContainerType
    {
        SCALAR = 1,
        VEC2 = 2,
        VEC3 = 3,
        VEC4 = 4,
        MAT2 = 4,
        MAT3 = 9,
        MAT4 = 16
    }

    public enum MeshTypes : int
    {
        POINTS = 0,
        LINES = 1,
        LINE_LOOP = 2,
        LINE_STRIP = 3,
        TRIANGLES = 4,
        TRIANGLE_STRIP = 5,
        TRIANGLE_FAN = 6
    }

    /// <summary>
    /// ChannelTarget writes these names in lower case and parses them case-insensitively, so
    /// renaming a member changes the JSON path strings.
    /// </summary>
    public enum TargetPath
    {
        TRANSLATION = 0,
        ROTATION = 1,
        SCALE = 2,
        WEIGHTS = 3
    }

    public enum CameraType
    {
        PERSPECTIVE = 0,
        ORTHOGRAPHIC = 1
    }

    public enum WrapEnum
    {
        CLAMP_TO_EDGE = 33071,
        MIRRORED_REPEAT = 33648,
        REPEAT = 10497
    }

    public enum MinFilter
    {
        NEAREST = 9728,
        LINEAR = 9729,

        NEAREST_MIPMAP_NEAREST = 9984,
        LINEAR_MIPMAP_NEAREST = 9985,

        NEAREST_MIPMAP_LINEAR = 9986,
        LINEAR_MIPMAP_LINEAR = 9987
    }

    public enum MagFilter
    {
        NEAREST = 9728,
        LINEAR = 9729
    }


    public enum AlphaModes
    {
        BLEND,
        MASK,
        OPAQUE
    }

    /// <summary>
    /// Sampler writes these names unchanged and parses them case-insensitively.
    /// </summary>
    public enum Interpolation
    {
        LINEAR,
        STEP,
        CUBICSPLINE
    }

    public enum BufferViewTargets
    {
        NONE = 0,
        ARRAY_BUFFER = 34962,
        ELEMENT_ARRAY_BUFFER = 34963
    }

    public enum BufferViewIDs
    {
        INDICES_ID,
        DATA_ID,
        TEXTURE_COORDINATES_ID,
        MATRIX_ID,
        INPUTSAMPLER_ID,
        OUTPUTSAMPLER_ID,
        MESHTARGETS_ID,
        MESHATTRIBUTES_ID
    }

    public enum AxisTypes : byte
    {
        X,
        Y,
        Z
    }
}
