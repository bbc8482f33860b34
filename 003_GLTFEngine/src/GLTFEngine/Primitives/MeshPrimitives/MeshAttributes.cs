/*
 * Holds a primitive's vertex attributes in two forms: decoded lists (positions, normals, tangents,
 * colors, joints, weights and two texture coordinate sets) and, for each list, an index into the
 * document's accessors, with -1 meaning absent. On the write path BuildAttributes appends every
 * non-empty list to a binary writer, adds an accessor describing it and stores that accessor's
 * index, after which Serialize emits the indices as the glTF attributes object. On the read path
 * Deserialize fills the indices and DisassembleAttributes decodes the referenced buffer bytes back
 * into the lists. Equality and hashing look only at the lists, never at the indices.
 */
using GLTFEngine.Primitives.MemoryManagment;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BufferHelper = GLTFEngine.Primitives.MemoryManagment.BufferHelper;

namespace GLTFEngine.Primitives.MeshPrimitives
{
    public class MeshAttributes : IGltfSerializable
    {
        /// <summary>
        /// Lists start empty and indices start at -1, so a fresh instance serializes as an empty
        /// attributes object and BuildAttributes writes nothing until lists are filled.
        /// </summary>
        public MeshAttributes()
        {
            Normals = new List<Vector3>();
            Positions = new List<Vector3>();
            Tangents = new List<Vector4>();

            Joints_0 = new List<Vector4>();
            Weights_0 = new List<Vector4>();
            Colors_0 = new List<Vector4>();
            TextureCoordinates_1 = new List<Vector2>();
            TextureCoordinates_0 = new List<Vector2>();

            Normal = -1;
            Position = -1;
            Tangent = -1;
            Joint_0 = -1;
            Weight_0 = -1;
            Color_0 = -1;
            TextureCoordinate_1 = -1;
            TextureCoordinate_0 = -1;
        }

        /// <summary>
        /// Accessor index for the attribute within document.Accessors; -1 means the attribute is
        /// absent, and every reader of these properties tests for a value greater than -1.
        /// </summary>
        public int Normal { get; internal set; }

        public int Position { get; internal set; }

        public int Tangent { get; internal set; }

        public int TextureCoordinate_0 { get; internal set; }

        public int TextureCoordinate_1 { get; internal set; }

        public int Weight_0 { get; internal set; }

        public int Joint_0 { get; internal set; }

        public int Color_0 { get; internal set; }

        /// <summary>
        /// Decoded data, filled by DisassembleAttributes or set by callers before BuildAttributes;
        /// the Write methods read Count, so these lists must be non-null when building.
        /// </summary>
        public List<Vector3> Normals { get; set; }

        public List<Vector3> Positions { get; set; }

        public List<Vector2> TextureCoordinates_0 { get; set; }

        public List<Vector2> TextureCoordinates_1 { get; set; }

        public List<Vector4> Weights_0 { get; set; }

        public List<Vector4> Joints_0 { get; set; }

        public List<Vector4> Colors_0 { get; set; }

        public List<Vector4> Tangents { get; set; }

        /// <summary>
        /// The call order fixes both the byte layout and the accessor order: normals, colors,
        /// weights, joints, the two texture coordinate sets, positions, then tangents. Each Write
        /// method derives its offset from the writer's current stream length, so the methods must
        /// share the same writer and run one after another; appending other data to the writer
        /// between calls shifts every later offset.
        /// </summary>
        public void BuildAttributes(GltfDocument document, BinaryWriter writer, long startOffset)
        {
            WriteNormalToBuffer(document, writer, startOffset);
            WriteColorToBuffer(document, writer, startOffset);
            WriteWeightToBuffer(document, writer, startOffset);
            WriteJointToBuffer(document, writer, startOffset);
            WriteTexture_0ToBuffer(document, writer, startOffset);
            WriteTexture_1ToBuffer(document, writer, startOffset);
            WritePositionToBuffer(document, writer, startOffset);
            WriteTangentToBuffer(document, writer, startOffset);
        }

        public bool Equals(MeshAttributes other)
        {
            // A null list is equal only to a null list; accessor indices are not compared, so
            // attributes decoded from different accessors that hold the same data are equal.
            return other != null &&
                   (Positions?.SequenceEqual(other.Positions) ?? other.Positions == null) &&
                   (Normals?.SequenceEqual(other.Normals) ?? other.Normals == null) &&
                   (Tangents?.SequenceEqual(other.Tangents) ?? other.Tangents == null) &&
                   (Colors_0?.SequenceEqual(other.Colors_0) ?? other.Colors_0 == null) &&
                   (Joints_0?.SequenceEqual(other.Joints_0) ?? other.Joints_0 == null) &&
                   (Weights_0?.SequenceEqual(other.Weights_0) ?? other.Weights_0 == null) &&
                   (TextureCoordinates_1?.SequenceEqual(other.TextureCoordinates_1) ?? other.TextureCoordinates_1 == null) &&
                   (TextureCoordinates_0?.SequenceEqual(other.TextureCoordinates_0) ?? other.TextureCoordinates_0 == null);
        }

        public override bool Equals(object obj)
        {
            return obj is MeshAttributes attributes && Equals(attributes);
        }

        public override int GetHashCode()
        {
            // Every list is folded in a fixed order with seed 17 and factor 29, mirroring Equals
            // by using data only and ignoring the indices.
            int hash = 17;

            foreach (Vector3 item in Normals)
            {
                hash = hash * 29 + item.GetHashCode();
            }

            foreach (Vector3 item in Positions)
            {
                hash = hash * 29 + item.GetHashCode();
            }

            foreach (Vector4 item in Tangents)
            {
                hash = hash * 29 + item.GetHashCode();
            }

            foreach (Vector4 item in Colors_0)
            {
                hash = hash * 29 + item.GetHashCode();
            }

            foreach (Vector4 item in Weights_0)
            {
                hash = hash * 29 + item.GetHashCode();
            }

            foreach (Vector4 item in Joints_0)
            {
                hash = hash * 29 + item.GetHashCode();
            }

            foreach (Vector2 item in TextureCoordinates_0)
            {
                hash = hash * 29 + item.GetHashCode();
            }

            foreach (Vector2 item in TextureCoordinates_1)
            {
                hash = hash * 29 + item.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Decodes only attributes whose index is set; the others keep whatever lists they already
        /// had. The document's accessors and buffer contents must already be loaded, because each
        /// index is resolved through BufferHelper.GetDataFromAccessor and then read from the raw
        /// buffer bytes.
        /// </summary>
        public void DisassembleAttributes(GltfDocument document)
        {
            if (Normal > -1)
            {
                Normals = DisassembleVector3(document, Normal);
            }

            if (Position > -1)
            {
                Positions = DisassembleVector3(document, Position);
            }

            if (Tangent > -1)
            {
                Tangents = DisassembleVector4(document, Tangent);
            }

            if (Color_0 > -1)
            {
                Colors_0 = DisassembleVector4(document, Color_0);
            }

            if (Weight_0 > -1)
            {
                Weights_0 = DisassembleVector4(document, Weight_0);
            }

            if (Joint_0 > -1)
            {
                Joints_0 = DisassembleVector4(document, Joint_0);
            }

            if (TextureCoordinate_0 > -1)
            {
                TextureCoordinates_0 = DisassembleVector2(document, TextureCoordinate_0);
            }

            if (TextureCoordinate_1 > -1)
            {
                TextureCoordinates_1 = DisassembleVector2(document, TextureCoordinate_1);
            }
        }

        /// <summary>
        /// Indices are copied as values and each list is rebuilt as a new List with the same
        /// elements, so adding to or removing from the clone's lists leaves the original's lists
        /// untouched.
        /// </summary>
        public MeshAttributes Clone()
        {
            return new MeshAttributes
            {
                Normal = Normal,
                Position = Position,
                Tangent = Tangent,
                Color_0 = Color_0,
                Weight_0 = Weight_0,
                TextureCoordinate_1 = TextureCoordinate_1,
                Joint_0 = Joint_0,
                TextureCoordinate_0 = TextureCoordinate_0,
                Normals = new List<Vector3>(Normals),
                Positions = new List<Vector3>(Positions),
                Colors_0 = new List<Vector4>(Colors_0),
                Weights_0 = new List<Vector4>(Weights_0),
                TextureCoordinates_1 = new List<Vector2>(TextureCoordinates_1),
                TextureCoordinates_0 = new List<Vector2>(TextureCoordinates_0),
                Joints_0 = new List<Vector4>(Joints_0),
                Tangents = new List<Vector4>(Tangents),
            };
        }

        /// <summary>
        /// Writes accessor indices, not vertex data, under the glTF attribute names and skips any
        /// attribute still at -1; for newly built data BuildAttributes must run first, or those
        /// attributes are left out.
        /// </summary>
        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartObject();

            if (Normal > -1)
            {
                writer.WritePropertyName("NORMAL");
                writer.WriteValue(Normal);
            }

            if (Position > -1)
            {
                writer.WritePropertyName("POSITION");
                writer.WriteValue(Position);
            }

            if (Tangent > -1)
            {
                writer.WritePropertyName("TANGENT");
                writer.WriteValue(Tangent);
            }

            if (Color_0 > -1)
            {
                writer.WritePropertyName("COLOR_0");
                writer.WriteValue(Color_0);
            }

            if (Weight_0 > -1)
            {
                writer.WritePropertyName("WEIGHTS_0");
                writer.WriteValue(Weight_0);
            }

            if (Joint_0 > -1)
            {
                writer.WritePropertyName("JOINTS_0");
                writer.WriteValue(Joint_0);
            }

            if (TextureCoordinate_0 > -1)
            {
                writer.WritePropertyName("TEXCOORD_0");
                writer.WriteValue(TextureCoordinate_0);
            }

            if (TextureCoordinate_1 > -1)
            {
                writer.WritePropertyName("TEXCOORD_1");
                writer.WriteValue(TextureCoordinate_1);
            }

            writer.WriteEndObject();
        }

        public void Deserialize(JsonTextReader jsonReader)
        {
            // Ends at the EndObject found at the entry depth. A JSON null value leaves the index
            // at -1 through the ?? fallback, and names outside the eight handled here, such as
            // TEXCOORD_2, are ignored.
            int depth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == "NORMAL")
                    {
                        Normal = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (jsonReader.Value?.ToString() == "POSITION")
                    {
                        Position = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (jsonReader.Value?.ToString() == "TANGENT")
                    {
                        Tangent = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (jsonReader.Value?.ToString() == "COLOR_0")
                    {
                        Color_0 = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (jsonReader.Value?.ToString() == "JOINTS_0")
                    {
                        Joint_0 = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (jsonReader.Value?.ToString() == "WEIGHTS_0")
                    {
                        Weight_0 = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (jsonReader.Value?.ToString() == "TEXCOORD_0")
                    {
                        TextureCoordinate_0 = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (jsonReader.Value?.ToString() == "TEXCOORD_1")
                    {
                        TextureCoordinate_1 = jsonReader.ReadAsInt32() ?? -1;
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && depth == jsonReader.Depth)
                {
                    break;
                }
            }
        }

        public void WriteNormalToBuffer(GltfDocument document, BinaryWriter writer, long startOffset)
        {
            // startOffset marks where this buffer's data begins in the stream, so subtracting it
            // from the current length gives the byte offset within the buffer at which the new
            // data starts; for example, a stream length of 140 with startOffset 100 gives 40. The
            // offset is taken before the write, and an empty list writes nothing and leaves Normal
            // unchanged.
            long offset = writer.BaseStream.Length - startOffset;
            if (Normals.Count > 0)
            {
                // document.BufferViews.Count is passed as the index the next buffer view appended
                // to document.BufferViews will take. Normal then becomes Accessors.Count - 1, the
                // index of the accessor just added, replacing any value read by Deserialize.
                document.Accessors.Add(BufferHelper.WriteVector3(writer, Normals, offset, document.BufferViews.Count));
                Normal = document.Accessors.Count - 1;
            }
        }

        public void WritePositionToBuffer(GltfDocument document, BinaryWriter writer, long startOffset)
        {
            long offset = writer.BaseStream.Length - startOffset;
            if (Positions.Count > 0)
            {
                document.Accessors.Add(BufferHelper.WriteVector3(writer, Positions, offset, document.BufferViews.Count));
                Position = document.Accessors.Count - 1;
            }
        }

        public void WriteTexture_0ToBuffer(GltfDocument document, BinaryWriter writer, long startOffset)
        {
            long offset = writer.BaseStream.Length - startOffset;
            // Texture coordinates go through WriteTextureCoordinates, which writes the data itself
            // and computes min and max, instead of through a BufferHelper call.
            if (TextureCoordinates_0.Count > 0)
            {
                document.Accessors.Add(WriteTextureCoordinates(document, TextureCoordinates_0, writer, offset));
                TextureCoordinate_0 = document.Accessors.Count - 1;
            }
        }

        public void WriteTexture_1ToBuffer(GltfDocument document, BinaryWriter writer, long startOffset)
        {
            long offset = writer.BaseStream.Length - startOffset;
            if (TextureCoordinates_1.Count > 0)
            {
                document.Accessors.Add(WriteTextureCoordinates(
                    document, TextureCoordinates_1, writer, offset));
                TextureCoordinate_1 = document.Accessors.Count - 1;
            }
        }

        public void WriteJointToBuffer(GltfDocument document, BinaryWriter writer, long startOffset)
        {
            long offset = writer.BaseStream.Length - startOffset;
            if (Joints_0.Count > 0)
            {
                const bool castToInt2Bytes = true; // ushort for Joints_0
                // Joints are the only attribute written with the 2-byte flag set; colors, weights
                // and tangents below pass false.
                document.Accessors.Add(BufferHelper.WriteVector4(
                    writer, Joints_0, offset, document.BufferViews.Count, castToInt2Bytes));
                Joint_0 = document.Accessors.Count - 1;
            }
        }

        public void WriteWeightToBuffer(GltfDocument document, BinaryWriter writer, long startOffset)
        {
            long offset = writer.BaseStream.Length - startOffset;
            if (Weights_0.Count > 0)
            {
                const bool castToInt2Bytes = false;
                document.Accessors.Add(BufferHelper.WriteVector4(
                    writer, Weights_0, offset, document.BufferViews.Count, castToInt2Bytes));
                Weight_0 = document.Accessors.Count - 1;
            }
        }

        public void WriteColorToBuffer(GltfDocument document, BinaryWriter writer, long startOffset)
        {
            long offset = writer.BaseStream.Length - startOffset;
            if (Colors_0.Count > 0)
            {
                const bool castToInt2Bytes = false;
                document.Accessors.Add(BufferHelper.WriteVector4(
                    writer, Colors_0, offset, document.BufferViews.Count, castToInt2Bytes));
                Color_0 = document.Accessors.Count - 1;
            }
        }

        public void WriteTangentToBuffer(GltfDocument document, BinaryWriter writer, long startOffset)
        {
            long offset = writer.BaseStream.Length - startOffset;
            if (Tangents.Count > 0)
            {
                const bool castToInt2Bytes = false;
                document.Accessors.Add(BufferHelper.WriteVector4(
                    writer, Tangents, offset, document.BufferViews.Count, castToInt2Bytes));
                Tangent = document.Accessors.Count - 1;
            }
        }

        internal List<Vector4> DisassembleVector4(GltfDocument document, int index)
        {
            var vectors = new List<Vector4>();
            (int offset, int componentSize, int end, int bufferIndex, int stride) =
                BufferHelper.GetDataFromAccessor(document, index);
            EnsurePositiveStride(stride);
            // Normalized integers are read as fractions of their largest value (255 for a byte, 65535 for a ushort).
            float scale = document.Accessors[index].Normalized ? (1 << (8 * componentSize)) - 1 : 1;

            // componentSize picks the decoding: 4 reads floats unscaled, while 2 reads ushorts and
            // 1 reads bytes, both divided by scale; any other size returns an empty list. For
            // example, a normalized byte of 128 becomes 128 / 255 ≈ 0.502, while a non-normalized
            // ushort joint of 7 stays 7.
            if (componentSize == 4) // Float
            {
                for (int bufferStart = offset; bufferStart < end; bufferStart += stride)
                {
                    vectors.Add(new Vector4(
                        BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, bufferStart),
                        BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, bufferStart + componentSize),
                        BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, bufferStart + componentSize * 2),
                        BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, bufferStart + componentSize * 3)));
                }
            }
            else if (componentSize == 2) // UShort
            {
                for (int bufferStart = offset; bufferStart < end; bufferStart += stride)
                {
                    vectors.Add(new Vector4(
                        BitConverter.ToUInt16(document.Buffers[bufferIndex].BufferContent, bufferStart) / scale,
                        BitConverter.ToUInt16(document.Buffers[bufferIndex].BufferContent, bufferStart + componentSize) / scale,
                        BitConverter.ToUInt16(document.Buffers[bufferIndex].BufferContent, bufferStart + componentSize * 2) / scale,
                        BitConverter.ToUInt16(document.Buffers[bufferIndex].BufferContent, bufferStart + componentSize * 3) / scale));
                }
            }
            else if (componentSize == 1) // UByte
            {
                // With one-byte components, the second to fourth values sit at +1, +2 and +3 from
                // the element start.
                for (int bufferStart = offset; bufferStart < end; bufferStart += stride)
                {
                    vectors.Add(new Vector4(
                        document.Buffers[bufferIndex].BufferContent[bufferStart] / scale,
                        document.Buffers[bufferIndex].BufferContent[bufferStart + 1] / scale,
                        document.Buffers[bufferIndex].BufferContent[bufferStart + 2] / scale,
                        document.Buffers[bufferIndex].BufferContent[bufferStart + 3] / scale));
                }
            }

            return vectors;
        }


        /// <summary>
        /// Always decodes 32-bit floats whatever the accessor's component type, using componentSize
        /// as the step between components; with offset 0, stride 12 and end 36 it reads three
        /// vectors at bytes 0, 12 and 24.
        /// </summary>
        internal List<Vector3> DisassembleVector3(GltfDocument document, int index)
        {
            var vectors = new List<Vector3>();
            (int offset, int componentSize, int end, int bufferIndex, int stride) =
                BufferHelper.GetDataFromAccessor(document, index);
            EnsurePositiveStride(stride);

            for (int bufferStart = offset; bufferStart < end; bufferStart += stride)
            {
                vectors.Add(new Vector3(
                    BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, bufferStart),
                    BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, bufferStart + componentSize),
                    BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, bufferStart + componentSize * 2)));
            }

            return vectors;
        }

        /// <summary>
        /// Uses the same stepping as DisassembleVector3, with two float components per element.
        /// </summary>
        internal List<Vector2> DisassembleVector2(GltfDocument document, int index)
        {
            var vectors = new List<Vector2>();
            (int offset, int componentSize, int end, int bufferIndex, int stride) =
                BufferHelper.GetDataFromAccessor(document, index);
            EnsurePositiveStride(stride);

            for (int bufferStart = offset; bufferStart < end; bufferStart += stride)
            {
                vectors.Add(new Vector2(
                    BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, bufferStart),
                    BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, bufferStart + componentSize)));
            }

            return vectors;
        }

        /// <summary>
        /// A zero stride would leave the read loops stuck on the same element forever and a
        /// negative one would walk backwards, so both are rejected with InvalidDataException before
        /// any reading starts.
        /// </summary>
        private static void EnsurePositiveStride(int stride)
        {
            if (stride <= 0)
            {
                throw new InvalidDataException("Accessor byte stride must be positive.");
            }
        }

        /// <summary>
        /// Min and max are seeded from the first coordinate, so the list must be non-empty; the
        /// Write callers ensure this by checking Count first. For (0.2, 0.9) and (0.7, 0.1) the
        /// result is min [0.2, 0.1] and max [0.7, 0.9].
        /// </summary>
        internal Accessor WriteTextureCoordinates(GltfDocument document, List<Vector2> textureCoordinates,
            BinaryWriter writer, long startOffset)
        {
            var max = new[] { textureCoordinates[0].X, textureCoordinates[0].Y };
            var min = new[] { textureCoordinates[0].X, textureCoordinates[0].Y };

            foreach (var texcoord in textureCoordinates)
            {
                max[0] = Math.Max(max[0], texcoord.X);
                min[0] = Math.Min(min[0], texcoord.X);

                max[1] = Math.Max(max[1], texcoord.Y);
                min[1] = Math.Min(min[1], texcoord.Y);
                // Each coordinate is written to the stream in the same pass, so the data appears
                // in list order starting at the offset the caller computed.
                texcoord.Serialize(writer);
            }

            // startOffset here is the buffer-relative offset computed by the caller. It is passed
            // to the Accessor together with the next buffer view index, FLOAT components, the
            // count and the bounds, as in the other Write methods.
            return new Accessor(document.BufferViews.Count, startOffset,
                Enums.ComponentType.FLOAT, textureCoordinates.Count,
                min, max, Enums.ContainerType.VEC2, false);
        }
    }
}
