using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace GLTFEngine.IO
{
    /// <summary>
    /// The glTF 2.0 binary container (.glb): a 12-byte header, then a JSON chunk and a BIN chunk.
    /// </summary>
    internal static class GlbDocument
    {
        /// <summary>
        /// Header and chunk-type values of the glTF 2.0 binary format. They are compared and
        /// written as 32-bit unsigned integers.
        /// </summary>
        private const uint Magic = 0x46546C67;
        private const uint Version = 2;
        internal const uint JsonChunkType = 0x4E4F534A;
        internal const uint BinChunkType = 0x004E4942;
        private const int HeaderLength = 12;
        private const int ChunkHeaderLength = 8;

        /// <summary>
        /// Determines whether the stream starts with the GLB magic; the position of the stream is kept.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns><c>true</c> if the stream holds a GLB document.</returns>
        internal static bool IsGlbDocument(Stream stream)
        {
            // The stream must be seekable. The position is restored so a later reader starts at
            // the magic again. A stream shorter than four bytes gives false.
            long position = stream.Position;
            byte[] magic = new byte[4];
            int read = stream.Read(magic, 0, magic.Length);
            stream.Position = position;

            return read == magic.Length && System.BitConverter.ToUInt32(magic, 0) == Magic;
        }

        /// <summary>
        /// Reads the chunks of a GLB document.
        /// </summary>
        /// <param name="stream">The stream of the document.</param>
        /// <returns>The content of each chunk by its type.</returns>
        /// <exception cref="InvalidDataException">The stream is not a GLB document of version 2.</exception>
        internal static Dictionary<uint, byte[]> ReadBinaryFile(Stream stream)
        {
            using BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true);

            // This needs a seekable stream. Fewer than 12 bytes left, or a wrong magic, is
            // rejected before anything else is read.
            if (stream.Length - stream.Position < HeaderLength || reader.ReadUInt32() != Magic)
            {
                throw new InvalidDataException("The stream is not a GLB document.");
            }

            if (reader.ReadUInt32() != Version)
            {
                throw new InvalidDataException("Only GLB documents of version 2 are supported.");
            }

            // The total length is counted from the start of the document, so the chunk offset
            // below starts at 12.
            uint length = reader.ReadUInt32();
            var chunks = new Dictionary<uint, byte[]>();

            long offset = HeaderLength;

            // A chunk is read only while its 8-byte header fits inside the declared length.
            // Example: a length of 1000 and a 600-byte JSON chunk put the offset at 620 for the
            // next header.
            while (offset + ChunkHeaderLength <= length)
            {
                int chunkLength = reader.ReadInt32();
                uint chunkType = reader.ReadUInt32();
                byte[] content = reader.ReadBytes(chunkLength);

                // ReadBytes returns fewer bytes at the end of the stream instead of throwing, so a
                // truncated chunk is caught here.
                if (content.Length != chunkLength)
                {
                    throw new InvalidDataException("The GLB chunk is shorter than its length.");
                }

                // A repeated chunk type replaces the earlier content.
                chunks[chunkType] = content;
                offset += ChunkHeaderLength + chunkLength;
            }

            return chunks;
        }

        /// <summary>
        /// Writes the document, with its first buffer as the BIN chunk, to the stream.
        /// </summary>
        /// <param name="document">The built document.</param>
        /// <param name="stream">The stream.</param>
        internal static void WriteDocumentToStream(GltfDocument document, Stream stream)
        {
            // The document is changed in place. The first buffer loses its Uri and takes the
            // embedded length before the JSON is built, so the JSON describes the BIN chunk. A
            // document without buffers fails here.
            byte[] binary = document.Buffers[0].BufferContent ?? new byte[0];
            document.Buffers[0].Uri = null;
            document.Buffers[0].Length = binary.Length;

            StringBuilder json = new StringBuilder();

            using (StringWriter stringWriter = new StringWriter(json))
            using (JsonTextWriter jsonWriter = new JsonTextWriter(stringWriter))
            {
                document.Serialize(jsonWriter);
            }

            byte[] jsonBytes = Encoding.UTF8.GetBytes(json.ToString());
            // Chunk lengths are padded to a multiple of 4, and the header length counts the padded
            // sizes.
            int jsonLength = Align(jsonBytes.Length);
            int binaryLength = Align(binary.Length);
            int length = HeaderLength + ChunkHeaderLength + jsonLength;

            // An empty buffer writes no BIN chunk at all.
            if (binary.Length > 0)
            {
                length += ChunkHeaderLength + binaryLength;
            }

            using BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true);
            writer.Write(Magic);
            writer.Write(Version);
            writer.Write((uint)length);

            writer.Write(jsonLength);
            writer.Write(JsonChunkType);
            writer.Write(jsonBytes);
            // JSON padding is spaces so the chunk stays valid JSON. BIN padding below is zeros.
            writer.Write(Padding(jsonLength - jsonBytes.Length, 0x20));

            if (binary.Length > 0)
            {
                writer.Write(binaryLength);
                writer.Write(BinChunkType);
                writer.Write(binary);
                writer.Write(Padding(binaryLength - binary.Length, 0));
            }

            writer.Flush();
        }

        private static int Align(int length)
        {
            // Rounds up to a multiple of 4: 13 gives 16, and 16 stays 16.
            return (length + 3) / 4 * 4;
        }

        private static byte[] Padding(int count, byte value)
        {
            byte[] padding = new byte[count];

            for (int i = 0; i < count; i++)
            {
                padding[i] = value;
            }

            return padding;
        }
    }
}
