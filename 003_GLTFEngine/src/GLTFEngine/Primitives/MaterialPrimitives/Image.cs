/*
 * Represents a glTF image whose bytes can come from a file path in Uri, a base64 data URI in Uri,
 * ImageContent, or a slice of the document's first buffer, and converts between those forms for
 * output. WriteToBuffer appends the bytes to a binary stream and turns the image into a bufferView
 * reference; SaveAsEmbedded turns it into a data URI; SaveAsExternal writes or copies a file next
 * to a given path and points Uri at a Textures/ relative path. Format is found from the leading
 * bytes by IsPng and IsJpeg, and other content raises NotSupportedException. Serialize and
 * Deserialize map Uri, bufferView, mimeType and name to a JSON object, with BufferView -1 meaning
 * no buffer view.
 */
using GLTFEngine.Enums;
using GLTFEngine.Extension;
using GLTFEngine.Primitives.MemoryManagment;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GLTFEngine.Primitives.MaterialPrimitives
{
    /// <summary>
    /// Image data used to create a texture. Image can be referenced by URI (or IRI) or via a bufferView index
    /// alongside with its mimeType.
    /// Image URIS which are not embedded will be copied automatically. (No copy process required for the user).
    /// </summary>
    public sealed class Image : IGltfSerializable
    {
        /// <summary>
        /// Prefixes of data URIs treated as embedded images, matched ignoring case; the jpg form is
        /// recognised on input, but SaveAsEmbedded writes the jpeg form.
        /// </summary>
        private const string embeddedJPEGBuffer = "data:image/jpeg;base64,";
        private const string embeddedJPGBuffer = "data:image/jpg;base64,";
        private const string embeddedPNGBuffer = "data:image/png;base64,";

        public Image()
        {
            // -1 marks an image not stored in a buffer view, and Serialize omits bufferView for
            // it.
            BufferView = -1;
        }

        public Image(string content) : this()
        {
            this.Uri = content;
        }

        /// <summary>
        ///  The uri of the image.  Relative paths are relative to the .gltf file.  Instead of referencing an external
        ///  file, the uri can also be a data - uri. The image format must be jpg or png.
        /// </summary>
        public string Uri { get; internal set; }

        /// <summary>
        /// Image content as byte array. If this property is not initialized, the content is loaded from the uri.
        /// </summary>
        public byte[] ImageContent { get; internal set; }

        public string Name { get; set; }

        public MimeTypes? MimeType { get; set; }

        public int BufferView { get; set; }

        /// <summary>
        /// Copies the referenced view's bytes out of the document's first buffer into ImageContent,
        /// e.g. offset 100 and length 50 take bytes 100..149, then clears BufferView and MimeType
        /// so the image no longer points into the buffer.
        /// </summary>
        public void DisassembleImage(GltfDocument document)
        {
            int start = (int)document.BufferViews[BufferView].ByteOffset;
            int length = (int)document.BufferViews[BufferView].Length;
            ImageContent = document.Buffers[0].BufferContent
                                          .Skip(start)
                                          .Take(length).ToArray();
            BufferView = -1;
            MimeType = null;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Image);
        }

        public bool Equals(Image other)
        {
            if (other != null)
            {

                // Uri values must be equal or both null before contents are compared.
                if (Uri?.Equals(other.Uri) ?? other.Uri == null)
                {

                    return ImageContent.CompareLists(other.ImageContent);
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            int hash = 19;
            unchecked
            {
                // If Uri is null the whole sum is null and the seed becomes 17, dropping the 19;
                // otherwise it is the Uri hash plus 19 * 29.
                hash = (Uri?.GetHashCode() + hash * 29 ?? 17);
                if (ImageContent != null)
                {
                    foreach (var content in ImageContent)
                    {
                        // Every byte is folded in, so hashing takes time proportional to the image
                        // size.
                        hash = hash * 29 + content.GetHashCode();
                    }
                }
            }
            return hash;
        }

        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }
            writer.WriteStartObject();
            if (!string.IsNullOrWhiteSpace(this.Uri))
            {
                writer.WritePropertyName("uri");
                writer.WriteValue(this.Uri);
            }

            if (this.BufferView != -1)
            {
                writer.WritePropertyName("bufferView");
                writer.WriteValue(this.BufferView);
            }

            if (this.MimeType != null)
            {
                writer.WritePropertyName("mimeType");
                // Any MIME value other than PNG is written as image/jpeg.
                writer.WriteValue(this.MimeType == MimeTypes.image_png
                                     ? "image/png"
                                     : "image/jpeg");
            }

            if (!string.IsNullOrEmpty(this.Name))
            {
                writer.WritePropertyName("name");
                writer.WriteValue(this.Name);
            }
            writer.WriteEndObject();
        }

        public void Deserialize(JsonTextReader jsonReader)
        {
            var depth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                // Each matched name is followed by a ReadAs call that consumes its value token.
                if (jsonReader.Value?.ToString() == "uri")
                {
                    this.Uri = jsonReader.ReadAsString();
                }
                else if (jsonReader.Value?.ToString() == "name")
                {
                    this.Name = jsonReader.ReadAsString();
                }
                else if (jsonReader.Value?.ToString() == "mimeType")
                {
                    // Any mimeType other than image/png, compared ignoring case, is taken as JPEG.
                    this.MimeType = string.Equals(jsonReader.ReadAsString(), "image/png", StringComparison.InvariantCultureIgnoreCase) ?
                                                               MimeTypes.image_png :
                                                               MimeTypes.image_jpeg;
                }
                else if (jsonReader.Value?.ToString() == "bufferView")
                {
                    // A null bufferView keeps -1, meaning none.
                    this.BufferView = jsonReader.ReadAsInt32() ?? -1;
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && depth == jsonReader.Depth)
                {
                    // Only the EndObject at the depth captured on entry ends the loop, so ends of
                    // nested objects are passed over.
                    break;
                }
            }
        }

        public Image Clone()
        {
            var clone = new Image(this.Uri);
            // Cloning a byte array gives a separate copy of the bytes, so the two images do not
            // share content.
            clone.ImageContent = ImageContent?.Clone() as byte[];
            clone.BufferView = BufferView;
            clone.MimeType = MimeType;
            if (!string.IsNullOrEmpty(Name))
                clone.Name = string.Copy(Name);
            return clone;
        }

        public bool IsPng()
        {
            // Compares the first four bytes with a fixed PNG prefix; content shorter than four
            // bytes gives false, and callers check ImageContent has bytes first.
            var png = Array.AsReadOnly(new byte[] { 137, 80, 78, 71 });
            return ImageContent.Take(4).SequenceEqual(png);
        }

        public bool IsJpeg()
        {
            var jpeg = Array.AsReadOnly(new byte[] { 255, 216 });
            return ImageContent.Take(2).SequenceEqual(jpeg);
        }

        /// <summary>
        /// Loads bytes from a resolvable file path or a data URI (otherwise keeps the existing
        /// ImageContent), sets MimeType from the leading bytes, appends the bytes to the writer and
        /// turns the image into a reference to view number countOfBufferViews. The returned view
        /// starts at the caller's startOffset and its length is the stream's growth, e.g. a
        /// 2048-byte image gives length 2048.
        /// </summary>
        internal BufferView WriteToBuffer(BinaryWriter binaryWriter, int countOfBufferViews, long startOffset)
        {
            // A file path takes priority over a data URI and over existing ImageContent.
            if(PathExtension.TryGetFullPath(this.Uri, out string imageUri))
            {
                ImageContent = File.ReadAllBytes(imageUri);
            }
            else if(!string.IsNullOrWhiteSpace(this.Uri))
            {
                if (this.Uri.StartsWith(embeddedJPEGBuffer, StringComparison.InvariantCultureIgnoreCase) ||
                    this.Uri.StartsWith(embeddedJPGBuffer, StringComparison.InvariantCultureIgnoreCase) ||
                    this.Uri.StartsWith(embeddedPNGBuffer, StringComparison.InvariantCultureIgnoreCase))
                {
                    ImageContent = LoadByteContentFromUri();
                }
            }
            if (ImageContent?.Length > 0)
            {
                if (IsJpeg())
                {
                    this.MimeType = MimeTypes.image_jpeg;
                }
                else if (IsPng())
                {
                    this.MimeType = MimeTypes.image_png;
                }
                else
                {
                    throw new NotSupportedException("Engine not support this image format");
                }

                // The length is measured from the stream itself rather than from
                // ImageContent.Length.
                var start = binaryWriter.BaseStream.Length;
                binaryWriter.Write(ImageContent);
                // Name and Uri are emptied so Serialize then writes only bufferView and mimeType.
                Name = string.Empty;
                Uri = string.Empty;
                ImageContent = null;
                BufferView = countOfBufferViews;
                return new BufferView(startOffset, binaryWriter.BaseStream.Length - start);
            }

            // Reached when no bytes were obtained, e.g. a Uri that is neither a resolvable path
            // nor a data URI and no preset content.
            throw new NotSupportedException("Engine not support this image format");
        }

        /// <summary>
        /// Leaves a Uri that is already a data URI unchanged. Otherwise ImageContent is preferred
        /// and typed by its leading bytes; failing that, a resolvable file is typed by extension
        /// only, where .png gives a PNG data URI and every other extension is labelled JPEG.
        /// </summary>
        internal void SaveAsEmbedded()
        {
            if (!string.IsNullOrWhiteSpace(Uri))
            {
                if (Uri.StartsWith(embeddedJPEGBuffer, StringComparison.InvariantCultureIgnoreCase) ||
                    Uri.StartsWith(embeddedJPGBuffer, StringComparison.InvariantCultureIgnoreCase) ||
                    Uri.StartsWith(embeddedPNGBuffer, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }
            }

            if (ImageContent?.Length > 0)
            {
                if (IsPng())
                {
                    this.Uri = embeddedPNGBuffer + Convert.ToBase64String(ImageContent);
                }
                else if (IsJpeg())
                {
                    this.Uri = embeddedJPEGBuffer + Convert.ToBase64String(ImageContent);
                }
                else
                {
                    throw new NotSupportedException("Engine not support this image format");
                }
            }
            else if (PathExtension.TryGetFullPath(this.Uri, out string fullPath))
            {
                if (string.Equals(Path.GetExtension(fullPath), ".png", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Uri = embeddedPNGBuffer + Convert.ToBase64String(File.ReadAllBytes(fullPath));
                }
                else
                {
                    this.Uri = embeddedJPEGBuffer + Convert.ToBase64String(File.ReadAllBytes(fullPath));
                }
            }
            else
            {
                throw new NotSupportedException("Engine not support this image format");
            }
        }

        /// <summary>
        /// Makes a relative Uri absolute against loadDirectory when the combined path resolves and
        /// names the image after the file; an absolute Uri survives Path.Combine unchanged, and an
        /// unresolved one is left as is.
        /// </summary>
        internal void ResolveImageUri(string loadDirectory)
        {
            if (!string.IsNullOrWhiteSpace(Uri))
            {
                if (loadDirectory != null && PathExtension.TryGetFullPath(Path.Combine(loadDirectory, Uri), out string imagePath))
                {
                    Uri = imagePath;
                    Name = Path.GetFileNameWithoutExtension(imagePath);
                }
            }
        }

        /// <summary>
        /// Writes the image beside satelliteUri, appending an extension to it, returns the written
        /// path and sets Uri to a Textures/ relative path named after satelliteUri's file name.
        /// Sources are tried in order: a resolvable file is copied, a data URI is decoded when
        /// ImageContent is empty, then ImageContent is typed by its leading bytes.
        /// </summary>
        internal string SaveAsExternal(string satelliteUri)
        {

            string imageName = Path.GetFileNameWithoutExtension(satelliteUri);
            if (PathExtension.TryGetFullPath(this.Uri, out string sourcePath))
            {
                // The extension comes from the source Uri, e.g. satelliteUri out/img0 and Uri
                // tex/b.png give out/img0.png and Uri Textures/img0.png; an existing target is
                // overwritten.
                string pathToCopy = satelliteUri + Path.GetExtension(Uri);
                File.Copy(Uri, pathToCopy, true);
                this.Uri = "Textures/" + Path.GetFileName(pathToCopy);
                return pathToCopy;
            }

            if (ImageContent == null || ImageContent.Length < 1)
            {
                if (!string.IsNullOrWhiteSpace(this.Uri))
                {
                    string extensionFile;
                    if (this.Uri.StartsWith(embeddedPNGBuffer, StringComparison.InvariantCultureIgnoreCase))
                    {
                        extensionFile = ".png";
                    }
                    else if (this.Uri.StartsWith(embeddedJPGBuffer, StringComparison.InvariantCultureIgnoreCase) ||
                        this.Uri.StartsWith(embeddedJPEGBuffer, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Both JPEG prefixes are saved with a .jpeg extension.
                        extensionFile = ".jpeg";
                    }
                    else
                    {
                        throw new NotSupportedException("Engine not support this image format");
                    }

                    var imageBytes = LoadByteContentFromUri();
                    string path = satelliteUri + extensionFile;
                    File.WriteAllBytes(path, imageBytes);
                    Uri = "Textures/" + imageName + extensionFile;
                    return path;
                }
            }

            // Content that is neither PNG nor JPEG falls through to the exception.
            if (ImageContent?.Length > 0)
            {
                if (IsPng())
                {
                    string path = satelliteUri + ".png";
                    Uri = "Textures/" + imageName + ".png";
                    File.WriteAllBytes(path, ImageContent);
                    return path;
                }
                else if (IsJpeg())
                {
                    string path = satelliteUri + ".jpeg";
                    Uri = "Textures/" + imageName + ".jpeg";
                    File.WriteAllBytes(path, ImageContent);
                    return path;
                }
            }

            throw new NotSupportedException("Engine not support this image format");
        }

        /// <summary>
        /// Decodes the base64 text after a recognised prefix and returns null for an empty or
        /// non-data Uri; malformed base64 makes Convert.FromBase64String throw FormatException.
        /// </summary>
        private byte[] LoadByteContentFromUri()
        {
            if (string.IsNullOrWhiteSpace(this.Uri))
            {
                return null;
            }
            
            if (this.Uri.StartsWith(embeddedJPEGBuffer, StringComparison.InvariantCultureIgnoreCase))
            {
                return Convert.FromBase64String(this.Uri.Substring(embeddedJPEGBuffer.Length));
            }

            if (this.Uri.StartsWith(embeddedJPGBuffer, StringComparison.InvariantCultureIgnoreCase))
            {
                return Convert.FromBase64String(this.Uri.Substring(embeddedJPGBuffer.Length));
            }

            if (this.Uri.StartsWith(embeddedPNGBuffer, StringComparison.InvariantCultureIgnoreCase))
            {
                return Convert.FromBase64String(this.Uri.Substring(embeddedPNGBuffer.Length));
            }

            return null;
        }
    }
}
