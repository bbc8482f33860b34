/*
 * Writes vector lists into a BinaryWriter and returns an Accessor for each, reads an accessor's
 * byte layout back out of a GltfDocument, and finds per-component bounds in flat float lists.
 * WriteVector3 and WriteVector4 stream the vectors and track min and max in the same pass. The
 * caller picks the byte offset and bufferView id, which are only recorded in the Accessor and
 * never used to position the writer. No state is kept between calls.
 */
using GLTFEngine.Enums;
using GLTFEngine.Extension;
using GLTFEngine.Primitives.MeshPrimitives;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GLTFEngine.Primitives.MemoryManagment
{
    public static class BufferHelper
    {
        internal static Accessor WriteVector3(BinaryWriter writer, List<Vector3> vectors, long offset, int bufferViewId)
        {
            // Bounds start from the first vector, so an empty list throws on this index before
            // anything is written.
            float[] max = new float[] { vectors[0].X, vectors[0].Y, vectors[0].Z };
            float[] min = new float[] { vectors[0].X, vectors[0].Y, vectors[0].Z };

            foreach (Vector3 vector in vectors)
            {
                max[0] = Math.Max(max[0], vector.X);
                min[0] = Math.Min(min[0], vector.X);
                max[1] = Math.Max(max[1], vector.Y);
                min[1] = Math.Min(min[1], vector.Y);
                max[2] = Math.Max(max[2], vector.Z);
                min[2] = Math.Min(min[2], vector.Z);
                // Each vector is written after its bounds are updated, so the bytes keep the
                // list's order.
                vector.Serialize(writer);
            }

            return new Accessor(bufferViewId, offset, ComponentType.FLOAT, vectors.Count, min, max, ContainerType.VEC3);
        }

        internal static Accessor WriteVector4(BinaryWriter writer, List<Vector4> vectors, long offset, int bufferViewId, bool writeAsUShort = false)
        {
            float[] max = new float[] { vectors[0].X, vectors[0].Y, vectors[0].Z, vectors[0].W };
            float[] min = new float[] { vectors[0].X, vectors[0].Y, vectors[0].Z, vectors[0].W };

            foreach (Vector4 vector in vectors)
            {
                max[0] = Math.Max(max[0], vector.X);
                min[0] = Math.Min(min[0], vector.X);
                max[1] = Math.Max(max[1], vector.Y);
                min[1] = Math.Min(min[1], vector.Y);
                max[2] = Math.Max(max[2], vector.Z);
                min[2] = Math.Min(min[2], vector.Z);
                max[3] = Math.Max(max[3], vector.W);
                min[3] = Math.Min(min[3], vector.W);
                if (!writeAsUShort)
                {
                    vector.Serialize(writer);
                }
                else
                {
                    // Each cast drops the fraction, so 3.7 is written as 3, while min and max keep
                    // the float values from before the cast.
                    writer.Write((ushort)vector.X);
                    writer.Write((ushort)vector.Y);
                    writer.Write((ushort)vector.Z);
                    writer.Write((ushort)vector.W);
                }
            }

            // The component type follows the format that was actually written, so readers of the
            // accessor step through the bytes with the right size.
            ComponentType componentType = writeAsUShort ? ComponentType.UNSIGNED_SHORT : ComponentType.FLOAT;

            return new Accessor(bufferViewId, offset, componentType, vectors.Count, min, max, ContainerType.VEC4);
        }

        internal static (int accessorOffset, int componentSize, int endOffset, int bufferId, int stride) GetDataFromAccessor(GltfDocument doc, int accessorIndex)
        {
            Accessor accessor = doc.Accessors[accessorIndex];
            // Adds the bufferView's offset to the accessor's offset to give a position from the
            // start of the buffer: an accessor offset of 12 in a view at 100 gives 112.
            int accessorOffset = (int)(accessor.Offset + doc.BufferViews[accessor.BufferViewId].ByteOffset);
            int componentSize = ComponentTypeExtension.GetCountOfByte(accessor.ComponentType);
            // Uses the numeric value of ContainerType as the number of components per element:
            // with a componentSize of 4, a type value of 3 and a Count of 10, starting at 112, the
            // end is 112 + 120 = 232.
            int endOffset = accessorOffset + (accessor.Count * componentSize * (int)accessor.ContainerType);
            int bufferId = doc.BufferViews[accessor.BufferViewId].BufferId;
            // A stride of 0 means the data is tightly packed, so the stride falls back to the size
            // of one element.
            int stride = doc.BufferViews[accessor.BufferViewId].Stride == 0 ? componentSize * (int)accessor.ContainerType : doc.BufferViews[accessor.BufferViewId].Stride;

            return (accessorOffset, componentSize, endOffset, bufferId, stride);
        }

        internal static (float[] max, float[] min) GetMaxMinValue(List<float> values, ContainerType type)
        {
            // Values are read as flat, interleaved components. The count must be a multiple of the
            // vector width, or values[i + j] goes out of range.
            if (type == ContainerType.VEC4)
            {
                //values must be array of floats
                float[] max = new float[] { values[0], values[1], values[2], values[3] };
                float[] min = new float[] { values[0], values[1], values[2], values[3] };
                for(int i = 0; i < values.Count; i+=4)
                {
                    for(int j = 0; j < 4; j++)
                    {
                        max[j] = Math.Max(max[j], values[i + j]);
                        min[j] = Math.Min(min[j], values[i + j]);
                    }
                }

                return (max, min);
            }
            else if (type == ContainerType.VEC3)
            {
                float[] max = new float[] { values[0], values[1], values[2] };
                float[] min = new float[] { values[0], values[1], values[2] };
                for (int i = 0; i < values.Count; i += 3)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        max[j] = Math.Max(max[j], values[i + j]);
                        min[j] = Math.Min(min[j], values[i + j]);
                    }
                }

                return (max, min);
            }
            else if (type == ContainerType.VEC2)
            {
                float[] max = new float[] { values[0], values[1] };
                float[] min = new float[] { values[0], values[1] };
                // For example, VEC2 input [1, 5, 3, 2] gives max [3, 5] and min [1, 2].
                for (int i = 0; i < values.Count; i += 2)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        max[j] = Math.Max(max[j], values[i + j]);
                        min[j] = Math.Min(min[j], values[i + j]);
                    }
                }

                return (max, min);
            }
            else
            {
                //values must be array of floats
                return (new float[] { values.Max() }, new float[] { values.Min() });
            }
        }
    }
}
