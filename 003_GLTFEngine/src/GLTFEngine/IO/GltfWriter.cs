/*
 * Creates writers that pair an output stream with WriteSettings and an empty WriteResult. A bare
 * stream is accepted only for the embedded and binary kinds. The path overloads resolve the path,
 * can move it into a new subdirectory named after the file, record the saving directory and open
 * the file. Dispose closes the stream.
 */
using System;
using System.IO;
using GLTFEngine.Enums;
using GLTFEngine.Extension;
using GLTFEngine.Settings;

namespace GLTFEngine.IO
{
    public sealed class GltfWriter : IDisposable
    {
        private GltfWriter(StreamWriter streamWriter, WriteSettings writeSettings)
        {
            StreamWriter = streamWriter;
            WriteSettings = writeSettings;
            WriteResult = new WriteResult();
        }

        internal WriteResult WriteResult { get; }

        internal WriteSettings WriteSettings { get; set; }

        internal StreamWriter StreamWriter { get; set; }

        public static GltfWriter CreateGltfWriter(StreamWriter streamWriter, GltfTypes gltfType)
        {
            if (streamWriter == null || streamWriter == StreamWriter.Null)
            {
                throw new ArgumentNullException(nameof(streamWriter), "cannot be null");
            }

            // Gltf is refused because this overload has no file path; the other kinds get settings
            // with an empty path.
            if (gltfType == GltfTypes.Gltf)
            {
                throw new ArgumentException(
                    "cannot be glTF, you must use another method to create an instance of writer, with this type of document",
                    nameof(gltfType));
            }

            return new GltfWriter(streamWriter, new WriteSettings(string.Empty, gltfType));
        }

        public static GltfWriter CreateGltfWriter(string directoryPath, string fileName, GltfTypes gltfType)
        {
            // Never creates a subdirectory. Path.Combine throws if either part is null.
            return CreateGltfWriter(Path.Combine(directoryPath, fileName), gltfType, false);
        }

        public static GltfWriter CreateGltfWriter(string pathToFile, GltfTypes gltfType, bool createNewDirectory)
        {
            if (!PathExtension.TryGetFullPath(pathToFile, out var settingsPath))
            {
                throw new ArgumentException("not valid", nameof(pathToFile));
            }

            // This deletes any existing folder of that name, with its contents, before the file is
            // opened.
            if (createNewDirectory)
            {
                settingsPath = PathExtension.CreateSubdirectoryNamedAsFile(settingsPath);
            }

            var writerSettings = new WriteSettings(settingsPath, gltfType)
            {
                FileSavingDirectory = Path.GetDirectoryName(settingsPath)
            };

            // The file is opened at the settings' FileSavingPath, so that property decides where
            // the output lands.
            return new GltfWriter(new StreamWriter(writerSettings.FileSavingPath), writerSettings);
        }

        public void Dispose()
        {
            StreamWriter.Dispose();
        }
    }
}
