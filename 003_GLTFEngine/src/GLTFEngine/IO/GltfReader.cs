/*
 * Wraps a text stream and its read settings for loading a document. One factory takes an open
 * StreamReader and leaves settings null; the other opens a file by path and builds settings from
 * that path. Dispose closes the stream in both cases, so the reader owns it.
 */
using System;
using System.IO;
using GLTFEngine.Settings;

namespace GLTFEngine.IO
{
    public sealed class GltfReader : IDisposable
    {
        private GltfReader(StreamReader streamReader, ReadSettings readSettings)
        {
            StreamReader = streamReader;
            ReadSettings = readSettings;
        }

        internal ReadSettings ReadSettings { get; set; }

        internal StreamReader StreamReader { get; set; }

        public static GltfReader CreateGltfReader(StreamReader streamReader)
        {
            // StreamReader.Null is rejected the same way as null.
            if (streamReader == null || streamReader == StreamReader.Null)
            {
                throw new ArgumentNullException(nameof(streamReader), "cannot be null");
            }

            return new GltfReader(streamReader, null);
        }

        public static GltfReader CreateGltfReader(string pathToFile)
        {
            if (!File.Exists(pathToFile))
            {
                throw new FileNotFoundException("File not found", pathToFile);
            }

            return new GltfReader(File.OpenText(pathToFile), new ReadSettings(pathToFile));
        }

        public void Dispose()
        {
            StreamReader.Dispose();
        }
    }
}
