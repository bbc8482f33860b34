/*
 * Holds one morph target of a mesh primitive: accessor indices for normals, positions and
 * tangents, plus the Vector3 lists decoded from or written to those accessors. On load,
 * Deserialize fills the indices from JSON, and DisassembleTargets then reads the referenced buffer
 * bytes into the lists. On save, WriteTargetToBuffer appends the lists to the binary writer and
 * records new accessor indices, which Serialize then emits. An index of -1 means the attribute is
 * absent, and every step skips it. Equality and hashing look only at the point lists, not at the
 * indices.
 */
using GLTFEngine.Primitives.MemoryManagment;
using GLTFEngine.Extension;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace GLTFEngine.Primitives.MeshPrimitives
{
    public class MeshTargets : IGltfSerializable
    {
        /// <summary>
        /// Starts with empty lists and every index at -1, so a fresh target serializes to an empty
        /// object until points are written or indices are read.
        /// </summary>
        public MeshTargets()
        {
            NormalPoints = new List<Vector3>();
            PositionPoints = new List<Vector3>();
            TangentPoints = new List<Vector3>();
            Normal = -1;
            Position = -1;
            Tangent = -1;
        }

        public int Normal { get; internal set; }
        public int Position { get; internal set; }
        public int Tangent { get; internal set; }

        public List<Vector3> TangentPoints { get; set; }
        public List<Vector3> PositionPoints { get; set; }
        public List<Vector3> NormalPoints { get; set; }

        /// <summary>
        /// Two targets are equal when all three point lists match through CompareLists. The Normal,
        /// Position and Tangent indices are not compared, so the same geometry stored under
        /// different accessors still counts as equal. A null argument returns false.
        /// </summary>
        public bool Equals(MeshTargets other)
        {
            if (other != null)
            {
                if (PositionPoints.CompareLists(other.PositionPoints))
                {
                    if (NormalPoints.CompareLists(other.NormalPoints))
                    {
                        return TangentPoints.CompareLists(other.TangentPoints);
                    }
                }
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj is MeshTargets targets)
            {
                return Equals(targets);
            }

            return false;
        }

        /// <summary>
        /// Folds every normal, position and tangent point, in that order, into a 17/29 rolling
        /// hash. The unchecked block lets the multiply wrap instead of throwing OverflowException.
        /// Like Equals, it leaves the indices out.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;

                foreach (Vector3 point in NormalPoints)
                {
                    hash = hash * 29 + point.GetHashCode();
                }                
                foreach (Vector3 point in PositionPoints)
                {
                    hash = hash * 29 + point.GetHashCode();
                }               
                foreach (Vector3 point in TangentPoints)
                {
                    hash = hash * 29 + point.GetHashCode();
                }
                return hash;
            }
        }

        /// <summary>
        /// Decodes each present attribute by walking its accessor's bytes from startOffset up to
        /// endOffset in steps of stride, reading three floats componentSize bytes apart per
        /// element. For example, with startOffset 0, componentSize 4, stride 12 and endOffset 36,
        /// elements start at bytes 0, 12 and 24, which gives three vectors. Points are appended to
        /// the existing lists, so a second call adds them again.
        /// </summary>
        public void DisassembleTargets(GltfDocument document)
        {
            if(Normal > -1)
            {
                var (startOffset, componentSize, endOffset, bufferIndex, stride) = BufferHelper.GetDataFromAccessor(document, Normal);
                // The check runs before the loop because a zero or negative stride would keep it
                // from advancing.
                EnsurePositiveStride(stride);
                for (int i = startOffset; i < endOffset; i += stride)
                {
                    NormalPoints.Add(new Vector3(BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, i),
                                               BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, i + componentSize),
                                               BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, i + (componentSize * 2))));
                }
            }

            if(Position > -1)
            {
                var (startOffset, componentSize, endOffset, bufferIndex, stride) = BufferHelper.GetDataFromAccessor(document, Position);
                EnsurePositiveStride(stride);
                for (int i = startOffset; i < endOffset; i += stride)
                {
                    PositionPoints.Add(new Vector3(BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, i),
                                               BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, i + componentSize),
                                               BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, i + (componentSize * 2))));
                }
            }

            if (Tangent > -1)
            {
                var (startOffset, componentSize, endOffset, bufferIndex, stride) = BufferHelper.GetDataFromAccessor(document, Tangent);
                EnsurePositiveStride(stride);
                for (int i = startOffset; i < endOffset; i += stride)
                {
                    TangentPoints.Add(new Vector3(BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, i),
                                               BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, i + componentSize),
                                               BitConverter.ToSingle(document.Buffers[bufferIndex].BufferContent, i + (componentSize * 2))));
                }
            }
        }

        /// <summary>
        /// Shared guard for the three decoding loops. It throws InvalidDataException instead of
        /// letting a non-positive stride stall or reverse the walk.
        /// </summary>
        private static void EnsurePositiveStride(int stride)
        {
            if (stride <= 0)
            {
                throw new InvalidDataException("Accessor byte stride must be positive.");
            }
        }

        /// <summary>
        /// Appends each non-empty point list to writer as a new accessor and stores that accessor's
        /// index in the matching property. An empty list leaves its index unchanged. The offsets
        /// handed to WriteVector3 are measured from startOffset, not from the start of the stream.
        /// </summary>
        public void WriteTargetToBuffer(GltfDocument document, BinaryWriter writer, long startOffset)
        {
            // The offset is taken again before each list because the previous write grew the
            // stream. For example, with startOffset 100 and a stream length of 160 the first
            // offset is 60; if the normals then add 24 bytes, the positions start at 84.
            long currentOffset = writer.BaseStream.Length - startOffset;
            if(NormalPoints.Count > 0)
            {
                document.Accessors.Add(BufferHelper.WriteVector3(writer, NormalPoints, currentOffset, document.BufferViews.Count));

                // The accessor just added is the last one in the list, so its index is Count - 1.
                Normal = document.Accessors.Count - 1;
            }

            currentOffset = writer.BaseStream.Length - startOffset;
            if(PositionPoints.Count > 0)
            {

                document.Accessors.Add(BufferHelper.WriteVector3(writer, PositionPoints, currentOffset, document.BufferViews.Count));

                Position = document.Accessors.Count - 1;
            }

            currentOffset = writer.BaseStream.Length - startOffset;

            if(TangentPoints.Count > 0)
            {

                document.Accessors.Add(BufferHelper.WriteVector3(writer, TangentPoints, currentOffset, document.BufferViews.Count));
                Tangent = document.Accessors.Count - 1;
            }
            
        }


        /// <summary>
        /// Writes a JSON object that maps NORMAL, POSITION and TANGENT to accessor indices and
        /// leaves out any that are -1. A null writer writes nothing. Deserialize or
        /// WriteTargetToBuffer must set the indices first, or the object comes out empty.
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

            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads properties until the EndObject at the depth recorded on entry, so the reader
        /// should sit on this object's StartObject when called. A null value maps to -1. Unknown
        /// properties are passed over token by token; objects nested inside them close at a deeper
        /// depth and do not stop the loop.
        /// </summary>
        public void Deserialize(JsonTextReader jsonReader)
        {
            int currentDepth = jsonReader.Depth;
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
                }
                else if (jsonReader.TokenType == JsonToken.EndObject
                    && currentDepth == jsonReader.Depth)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Copies the indices and puts the points into new lists, so adding or removing points on
        /// the clone leaves the original's lists as they were.
        /// </summary>
        public MeshTargets Clone()
        {
            return new MeshTargets()
            {
                Normal = Normal,
                Position = Position,
                Tangent = Tangent,
                NormalPoints = new List<Vector3>(NormalPoints),
                PositionPoints= new List<Vector3>(PositionPoints),
                TangentPoints = new List<Vector3>(TangentPoints),
            };
        }
    }
}
