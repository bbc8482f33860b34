/*
 * Holds where, and in which glTF layout, a document is saved. The parameterless constructor picks
 * Embedded and leaves both paths null. The directory is derived only in the constructor, so
 * setting FileSavingPath afterwards does not update FileSavingDirectory.
 */
using GLTFEngine.Enums;
using GLTFEngine.Extension;

namespace GLTFEngine.Settings
{
    internal class WriteSettings
    {
        internal WriteSettings() => GltfType = GltfTypes.Embedded;

        internal WriteSettings(string fileSavingPath, GltfTypes gltfType)
        {
            FileSavingPath = fileSavingPath;
            GltfType = gltfType;
            FileSavingDirectory = FileSavingPath.GetDirectoryName();
        }

        internal string FileSavingPath { get; set; }
        internal GltfTypes GltfType { get; }
        internal string FileSavingDirectory { get; set; }
    }
}
