/*
 * Represents one drawable part of a mesh: vertex attributes, optional morph targets, a material
 * index, a draw mode and a list of index triangles. On load, Deserialize stores the indices
 * accessor number from JSON, and DisassembleIndices then decodes that accessor's bytes into
 * Triangles. On save, WriteIndices appends the triangles to the binary stream and records a new
 * accessor, and Serialize then emits that accessor's index. Material and the indices accessor use
 * -1 for none. Equality and hashing cover attributes, targets, material, mode and triangles, but
 * not the indices accessor.
 */
using GLTFEngine.Enums;
using GLTFEngine.Primitives.MemoryManagment;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace GLTFEngine.Primitives.MeshPrimitives
{
    public class Primitive : IGltfSerializable
    {
        /// <summary>
        /// Defaults are no material, no indices accessor, TRIANGLES mode and empty triangle, target
        /// and attribute containers.
        /// </summary>
        public Primitive()
        {
            Triangles = new List<Triangle>();
            MeshTargets = new GltfCollection<MeshTargets>();
            Material = -1;
            IndicesAccessorIndex = -1;
            MeshAttributes = new MeshAttributes();
            Mode = MeshTypes.TRIANGLES;
        }

        public Primitive(int materialIndex) : this()
        {
            Material = materialIndex;
        }

        public GltfCollection<MeshTargets> MeshTargets { get; internal set; }

        public MeshAttributes MeshAttributes { get; internal set; }
        public int Material { get; internal set; }
        public MeshTypes Mode { get; set; }
        public List<Triangle> Triangles { get; internal set; }
        /// <summary>
        /// Holds a position in document.Accessors. Deserialize sets it from JSON, WriteIndices sets
        /// it to the accessor it creates, and Serialize writes it only when it is non-negative.
        /// </summary>
        internal int IndicesAccessorIndex { get; set; }

        /// <summary>
        /// Compares attributes, targets in order through SequenceEqual, material, mode and then
        /// triangles. IndicesAccessorIndex is left out, so primitives that differ only in where
        /// their indices are stored are equal.
        /// </summary>
        public bool Equals(Primitive other)
        {
            if (other != null
                && MeshAttributes.Equals(other.MeshAttributes)
                && other.MeshTargets.SequenceEqual(MeshTargets))
            {
                if (Material.Equals(other.Material))
                {
                    if (Mode.Equals(other.Mode))
                    {
                        return Extension.ListExtension.CompareLists(Triangles, other.Triangles);
                    }
                }
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj is Primitive pr)
            {
                return Equals(pr);
            }

            return false;
        }

        /// <summary>
        /// Combines the fields that Equals checks, in a fixed order, using the same 17/29 scheme as
        /// MeshTargets. The unchecked block lets the arithmetic wrap on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;

                foreach (MeshTargets target in MeshTargets)
                {
                    hash = hash * 29 + target.GetHashCode();
                }
                hash = hash * 29 + MeshAttributes.GetHashCode();
                hash = hash * 29 + Material;                
                hash = hash * 29 + Mode.GetHashCode();

                foreach (Triangle tri in Triangles)
                {
                    hash = hash * 29 + tri.GetHashCode();
                }
                return hash;
            }
        }

        /// <summary>
        /// Sends each known property to its handler and stops at the EndObject that matches the
        /// entry depth, so the reader should be on the primitive's StartObject. Attributes and
        /// targets read their own nested values. A null mode falls back to TRIANGLES, and a null
        /// indices or material value falls back to -1.
        /// </summary>
        public void Deserialize(JsonTextReader jsonReader)
        {
            int currentDepth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == "attributes")
                    {
                        MeshAttributes.Deserialize(jsonReader);
                    }
                    else if (jsonReader.Value?.ToString() == "indices")
                    {
                        IndicesAccessorIndex = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (jsonReader.Value?.ToString() == "targets")
                    {
                        MeshTargets.Deserialize(jsonReader);
                    }
                    else if (jsonReader.Value?.ToString() == "material")
                    {
                        Material = jsonReader.ReadAsInt32() ?? -1;                        
                    }
                    else if (jsonReader.Value?.ToString() == "mode")
                    {
                        // The integer read is cast straight to MeshTypes, so any number becomes a
                        // MeshTypes value.
                        Mode = (MeshTypes)(jsonReader.ReadAsInt32() ?? (int)MeshTypes.TRIANGLES);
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
        /// Always writes attributes and mode. It writes targets only if any exist, and indices and
        /// material only when they are set. WriteEnd closes the object opened by WriteStartObject.
        /// A null writer is ignored.
        /// </summary>
        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }
            writer.WriteStartObject();
            writer.WritePropertyName("attributes");
            MeshAttributes.Serialize(writer);
            if (MeshTargets.Count > 0)
            {
                MeshTargets.Serialize(writer, "targets");
            }

            if (IndicesAccessorIndex >= 0)
            {
                writer.WritePropertyName("indices");
                writer.WriteValue(IndicesAccessorIndex);
            }
            writer.WritePropertyName("mode");
            writer.WriteValue(Mode);
            if (Material >= 0)
            {
                writer.WritePropertyName("material");
                writer.WriteValue(Material);
            }
            writer.WriteEnd();
        }

        /// <summary>
        /// Decodes the indices accessor into triangles and picks the integer width from
        /// componentSize: 4 reads UInt32, 2 reads UInt16, 1 reads single bytes, and any other size
        /// adds nothing. Each step consumes three indices by advancing stride * 3. For example,
        /// with componentSize 2 and stride 2 the first triangle reads bytes 0, 2 and 4, and the
        /// next one starts at 6. Triangles are appended to the list, not replaced.
        /// </summary>
        public void DisassembleIndices(GltfDocument document)
        {
            if (IndicesAccessorIndex > -1)
            {
                (int startOffset, int componentSize, int endOffset, int bufferIndex, int stride) = BufferHelper.GetDataFromAccessor(document, IndicesAccessorIndex);
                // Checked before the loops because they would never advance with a zero stride.
                if (stride <= 0)
                {
                    throw new InvalidDataException("Accessor byte stride must be positive.");
                }
                if (componentSize == 4)
                {
                    for (int i = startOffset; i < endOffset; i += (stride * 3))
                    {
                        Triangles.Add(new Triangle(BitConverter.ToUInt32(document.Buffers[bufferIndex].BufferContent, i),
                                                   BitConverter.ToUInt32(document.Buffers[bufferIndex].BufferContent, i + componentSize),
                                                   BitConverter.ToUInt32(document.Buffers[bufferIndex].BufferContent, i + (componentSize * 2))));
                    }
                }
                else if (componentSize == 2)
                {
                    for (int i = startOffset; i < endOffset; i += (stride * 3))
                    {
                        Triangles.Add(new Triangle(BitConverter.ToUInt16(document.Buffers[bufferIndex].BufferContent, i),
                                                   BitConverter.ToUInt16(document.Buffers[bufferIndex].BufferContent, i + componentSize),
                                                   BitConverter.ToUInt16(document.Buffers[bufferIndex].BufferContent, i + (componentSize * 2))));
                    }
                }
                else if (componentSize == 1)
                {
                    for (int i = startOffset; i < endOffset; i += (stride * 3))
                    {
                        Triangles.Add(new Triangle(document.Buffers[bufferIndex].BufferContent[i],
                                                   document.Buffers[bufferIndex].BufferContent[i + 1],
                                                   document.Buffers[bufferIndex].BufferContent[i + 2]));
                    }
                }
            }
        }

        /// <summary>
        /// Deep-copies targets and attributes and copies the triangle list into a new list.
        /// IndicesAccessorIndex is not copied and stays -1, so the clone emits indices only after
        /// WriteIndices runs on it.
        /// </summary>
        public Primitive Clone()
        {
            Primitive clone = new Primitive();
            clone.Material = Material;
            clone.Mode = Mode;

            if (MeshTargets.Count > 0)
            {
                clone.MeshTargets.AddRange(MeshTargets.Select(target => target.Clone()).ToList());
            }

            clone.MeshAttributes = MeshAttributes.Clone();

            clone.Triangles = new List<Triangle>(Triangles);

            return clone;
        }

        /// <summary>
        /// Serializes every triangle into writer and adds an UNSIGNED_INT SCALAR accessor whose
        /// count is three per triangle and whose max is the largest index reported by GetMaxIndex.
        /// For triangles (0,1,2) and (2,1,3), the count is 6 and maxIndexValue is 3. An empty list
        /// writes nothing and resets the index to -1, so Serialize omits indices.
        /// </summary>
        internal void WriteIndices(GltfDocument document, BinaryWriter writer)
        {
            if (Triangles.Count < 1)
            {
                IndicesAccessorIndex = -1;
                return;
            }
            // The absolute stream length before the triangles are written, passed to the Accessor
            // constructor. Unlike the offsets in MeshTargets, it is not measured from a base
            // offset.
            long startIndex = writer.BaseStream.Length;
            int maxIndexValue = 0;

            foreach (Triangle tri in Triangles)
            {
                tri.Serialize(writer);
                maxIndexValue = Math.Max(maxIndexValue, tri.GetMaxIndex());
            }
            var indexAccessor = new Accessor(document.BufferViews.Count,
                                                          startIndex,
                                                          ComponentType.UNSIGNED_INT,
                                                          Triangles.Count * 3,
                                                          0, maxIndexValue,
                                                          ContainerType.SCALAR,
                                                          false);

            document.Accessors.Add(indexAccessor);
            // The new accessor is last in the list, so its index is Count - 1.
            IndicesAccessorIndex = document.Accessors.Count - 1;
        }
    }
}
