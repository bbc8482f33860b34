using GLTFEngine.Extension;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace GLTFEngine.Primitives.MemoryManagment
{
    /// <summary>
    /// A class that points to binary geometry, animation, or skins.
    /// </summary>
    public class Buffer : IGltfSerializable
    {
        /// <summary>
        /// These are the two data-uri prefixes recognised on load. Saving always uses the
        /// octet-stream prefix.
        /// </summary>
        private const string embeddedOCTETBuffer = "data:application/octet-stream;base64,";
        private const string embeddedGLTFBuffer = "data:application/gltf-buffer;base64,";

        /// <summary>
        /// Default constructor for <see cref="Buffer"/>.
        /// </summary>
        public Buffer()
        {
        }

        /// <summary>
        /// The constructor for <see cref="Buffer"/>.
        /// </summary>
        /// <param name="base64Content">The base64 encoded contents of the buffer in bytes.</param>
        /// <param name="length">The length in bytes.</param>
        public Buffer(string base64Content, long length)
        {
            // The encoded text is stored as the uri, and BufferContent stays null until ResolveUri
            // decodes it.
            Uri = base64Content;
            Length = length;
        }

        /// <summary>
        /// The constructor for <see cref="Buffer"/>.
        /// </summary>
        /// <param name="bufferContent">The the contents of the buffer in bytes.</param>
        public Buffer(byte[] bufferContent)
        {
            BufferContent = bufferContent;
        }

        /// <summary>
        /// The length of the buffer in bytes.
        /// </summary>
        public long Length { get; internal set; }

        /// <summary>
        /// The uri of the buffer. Relative paths are relative to the .gltf file. Instead of referencing an external file, the uri can also be embedded as a data-uri (see 5.16 for details).
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// The name of the buffer.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// The byte content of the buffer.
        /// </summary>
        public byte[] BufferContent { get; internal set; }

        /// <summary>
        /// Check if the buffers are equal.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Buffer other) => other != null && BufferContent.CompareLists(other.BufferContent);

        /// <summary>
        /// Check if the buffers are equal.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) => (obj is Buffer buffer) && Equals(buffer);

        /// <summary>
        /// Generic method for hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash folds in every byte in order, so it depends only on the contents that
            // Equals compares. Null content hashes to 17.
            int hash = 17;
            if (BufferContent != null)
                foreach (byte i in BufferContent)
                    hash = (hash * 29) + i.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Serialize buffer.
        /// </summary>
        /// <param name="writer"></param>
        public void Serialize(JsonTextWriter writer)
        {
            if (writer is null)
                return;

            writer.WriteStartObject();
            writer.WritePropertyName("byteLength");
            writer.WriteValue(Length);
            // The uri is optional and is left out when null or blank, so only byteLength is
            // written.
            if (!string.IsNullOrWhiteSpace(Uri))
            {
                writer.WritePropertyName("uri");
                writer.WriteValue(Uri);
            }
            if (!string.IsNullOrEmpty(Name))
            {
                writer.WritePropertyName("name");
                writer.WriteValue(Name);
            }
            writer.WriteEnd();
        }

        /// <summary>
        /// Deserialize buffer.
        /// </summary>
        /// <param name="jsonReader"></param>
        public void Deserialize(JsonTextReader jsonReader)
        {
            // The loop stops at the EndObject whose depth matches this starting depth. EndObject
            // tokens of nested objects sit deeper and do not end it.
            int depth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == "uri")
                    {
                        Uri = jsonReader.ReadAsString();
                    }
                    else if (jsonReader.Value?.ToString() == "byteLength")
                    {
                        // A null byteLength becomes 0.
                        Length = jsonReader.ReadAsInt32().GetValueOrDefault();
                    }
                    else if (jsonReader.Value?.ToString() == "name")
                    {
                        Name = jsonReader.ReadAsString();
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndObject)
                {
                    if (depth == jsonReader.Depth)
                        break;
                }
            }
        }

        /// <summary>
        /// The bytes come from a file under loadDirectory or, failing that, from a data uri. Uri is
        /// cleared once the bytes are in memory, so Serialize omits it until SaveAsExternal or
        /// SaveAsEmbedded sets it again.
        /// </summary>
        internal void ResolveUri(string loadDirectory)
        {
            if (!string.IsNullOrWhiteSpace(Uri))
            {
                // The file route is tried first. A null loadDirectory skips it and goes straight
                // to data-uri decoding.
                if (loadDirectory != null && Extension.PathExtension.TryGetFullPath(Path.Combine(loadDirectory, Uri), out string path))
                {
                    BufferContent = File.ReadAllBytes(path);
                }
                else
                {
                    // A uri that is neither a resolvable file nor a recognised data uri throws
                    // InvalidDataException.
                    BufferContent = LoadByteContentFromUri() ?? throw new InvalidDataException("The buffer's uri is neither a data uri nor a file: " + Uri);
                }
                Uri = null;
            }
            else if (BufferContent == null || BufferContent.Length < 2)
            {
                // With no uri the content must already be loaded. Null content or content under 2
                // bytes throws.
                throw new ArgumentException("The buffer must contain data", nameof(BufferContent));
            }
        }

        /// <summary>
        /// Writes the bytes to satelliteUri but keeps only the file name as the uri, so loading
        /// resolves it against the directory passed to ResolveUri. BufferContent is kept.
        /// </summary>
        internal void SaveAsExternal(string satelliteUri)
        {
            this.Uri = Path.GetFileName(satelliteUri);
            this.Length = this.BufferContent.Length;
            File.WriteAllBytes(satelliteUri, this.BufferContent);
        }

        /// <summary>
        /// Length is the raw byte count, not the base64 length; for example, 3 bytes become 4
        /// base64 characters with Length 3. BufferContent is dropped, so the data now lives only in
        /// Uri.
        /// </summary>
        internal void SaveAsEmbedded()
        {
            this.Uri = embeddedOCTETBuffer + Convert.ToBase64String(this.BufferContent);
            this.Length = this.BufferContent.Length;
            this.BufferContent = null;
        }

        private byte[] LoadByteContentFromUri()
        {
            if (string.IsNullOrWhiteSpace(Uri))
                return null;
            // The prefix match ignores case, and only the text after the prefix is decoded.
            // Malformed base64 throws FormatException.
            if (Uri.StartsWith(embeddedGLTFBuffer, StringComparison.InvariantCultureIgnoreCase))
                return Convert.FromBase64String(Uri.Substring(embeddedGLTFBuffer.Length));
            if (Uri.StartsWith(embeddedOCTETBuffer, StringComparison.InvariantCultureIgnoreCase))
                return Convert.FromBase64String(Uri.Substring(embeddedOCTETBuffer.Length));

            return null;
        }
    }
}
