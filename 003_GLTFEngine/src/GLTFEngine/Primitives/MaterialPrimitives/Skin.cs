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
    /// References joint nodes and an inverse-bind-matrix accessor by index. Matrices holds decoded
    /// data only after DisassembleMatrices has run or after it is assigned directly.
    /// </summary>
    public class Skin : IGltfSerializable, IEquatable<Skin>
    {
        /// <summary>
        /// -1 means absent for skeleton and inverseBindMatrices.
        /// </summary>
        public Skin(int[] joints, int skeleton = -1, int inverseBindMatrices = -1)
        {
            Joints = joints;
            Skeleton = skeleton;
            InverseBindMatrices = inverseBindMatrices;
        }

        public Skin()
        {
            Skeleton = -1;
            InverseBindMatrices = -1;
        }

        /// <summary>
        /// Identifier of Accessor with inverseBindMatrices.
        /// </summary>
        public int InverseBindMatrices { get; private set; }

        /// <summary>
        /// Index of Node used as skeleton root.
        /// </summary>
        public int Skeleton { get; internal set; }

        /// <summary>
        /// Indices of skeleton nodes, used as joints in this skin. The array length MUST be the same as the count property of the inverseBindMatrices accessor (when defined).
        /// </summary>
        public int[] Joints { get; private set; }

        /// <summary>
        /// Name of Skin
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Array of inverseBindMatrices
        /// </summary>
        public List<float[]> Matrices { get; set; }

        /// <summary>
        /// Indicates whether the current instance is equal to the specified <see cref="Skin"/>.
        /// </summary>
        /// <param name="other">The <see cref="Skin"/> to compare with the current instance.</param>
        /// <returns><c>True</c> if <paramref name="other"/> has the same value as this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(Skin other)
        {
            // Name and the InverseBindMatrices index are not compared, so skins with matching data
            // but different accessor slots are equal.
            return other != null && Skeleton == other.Skeleton &&
                    Joints.CompareLists(other.Joints) &&
                    (Matrices?.CompareMatrices(other.Matrices) ?? other.Matrices == null);
        }

        /// <summary>
        /// Compares the current <see cref="Skin"/> to the specified <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with the current <see cref="Skin"/>.</param>
        /// <returns><c>True</c> if <paramref name="obj"/> has the same set of values as this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as Skin);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Skin"/>.</returns>
        public override int GetHashCode()
        {
            var hash = 17;

            hash = hash * 23 + Skeleton;
            // Null Joints adds nothing. The hash depends on the order of the joints and the matrix
            // values.
            foreach (var item in Joints ?? Enumerable.Empty<int>())
            {
                hash = hash * 29 + item;
            }
            if (Matrices != null && Matrices.Count >= 1)
                foreach (var array in Matrices)
                {
                    foreach (var value in array)
                    {
                        hash = hash * 29 + value.GetHashCode();
                    }
                }

            return hash;
        }

        /// <summary>
        /// Deserializes the object from the specified <see cref="JsonTextReader"/> 
        /// </summary>
        /// <param name="jsonReader">The <see cref="JsonTextReader"/> of the object to deserialize.</param>
        public void Deserialize(JsonTextReader jsonReader)
        {
            var depth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == GltfSchemaName.InverseBindMatrices)
                    {
                        // Null becomes -1, so the property is omitted on write.
                        InverseBindMatrices = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Skeleton)
                    {
                        Skeleton = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Joints)
                    {
                        Joints = GetJoints(jsonReader);
                    }
                    else if (jsonReader.Value?.ToString() == GltfSchemaName.Name)
                    {
                        Name = jsonReader.ReadAsString();
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && depth == jsonReader.Depth)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Serialize the current <see cref="Skin"/> into the specified <see cref="JsonTextWriter"/>. 
        /// </summary>
        /// <param name="writer">The <see cref="JsonTextWriter"/> to serialize into.</param>
        public void Serialize(JsonTextWriter writer)
        {
            if(writer == null)
            {
                return;
            }

            writer.WriteStartObject();

            // Indices of -1 are markers for absent properties and are not written.
            if(InverseBindMatrices > -1)
            {
                writer.WritePropertyName(GltfSchemaName.InverseBindMatrices);
                writer.WriteValue(InverseBindMatrices);
            }

            if(Skeleton > -1)
            {
                writer.WritePropertyName(GltfSchemaName.Skeleton);
                writer.WriteValue(Skeleton);
            }

            // Null Joints omits the property, while an empty array writes [].
            if (Joints != null)
            {
                writer.WritePropertyName(GltfSchemaName.Joints);
                writer.WriteStartArray();
                foreach(var joint in Joints)
                {
                    writer.WriteValue(joint);
                }
                writer.WriteEndArray();
            }

            if(!string.IsNullOrEmpty(Name))
            {
                writer.WritePropertyName(GltfSchemaName.Name);
                writer.WriteValue(Name);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Retrieve values from a binary buffer specified in the document and store them in the <see cref="Matrices"/>.
        /// </summary>
        /// <param name="document">The <see cref="GltfDocument"/> parent.</param>
        public void DisassembleMatrices(GltfDocument document)
        {
            // The chain accessor -> buffer view -> buffer is checked link by link before each
            // index is used.
            if (InverseBindMatrices < 0 || InverseBindMatrices >= document.Accessors.Count)
            {
                throw new InvalidDataException("The inverseBindMatrices accessor index is out of range.");
            }

            var accessor = document.Accessors[InverseBindMatrices];

            if (accessor.BufferViewId < 0 || accessor.BufferViewId >= document.BufferViews.Count)
            {
                throw new InvalidDataException("The buffer view index of the inverseBindMatrices accessor is out of range.");
            }

            var bufferView = document.BufferViews[accessor.BufferViewId];

            if (bufferView.BufferId < 0 || bufferView.BufferId >= document.Buffers.Count)
            {
                throw new InvalidDataException("The buffer index of the inverseBindMatrices buffer view is out of range.");
            }

            var content = document.Buffers[bufferView.BufferId].BufferContent;

            // The step between elements is the component byte size, with no separate stride. For
            // FLOAT this is 4 bytes, so each matrix spans 64 bytes.
            int readStride = accessor.ComponentType.GetCountOfByte();
            long start = accessor.Offset + bufferView.ByteOffset;
            long count = accessor.Count;

            // The last float begins at start + (count * 16 - 1) * stride and needs 4 bytes. For
            // example, start 0, count 2 and stride 4 put the last read at 124, so 128 bytes are
            // required. A count of 0 skips this check and yields an empty list.
            if (content == null || readStride <= 0 || start < 0 || count < 0 || start > content.Length || count > content.Length
                || (count > 0 && start + (count * 16 - 1) * readStride + sizeof(float) > content.Length))
            {
                throw new InvalidDataException("The inverseBindMatrices accessor exceeds the bounds of its buffer.");
            }

            Matrices = new List<float[]>(document.Accessors[InverseBindMatrices].Count);

            // BitConverter takes an int index. The bounds check above keeps every read inside the
            // array.
            var position = (int)start;

            for (int i = 0; i < document.Accessors[InverseBindMatrices].Count; i++)
            {
                float[] matrix = new float[16];

                for (int j = 0; j < 16; j++)
                {
                    // Always reads 4 bytes as a float in the platform's byte order.
                    matrix[j] = BitConverter.ToSingle(content, position);

                    position += readStride;

                }

                Matrices.Add(matrix);
            }
        }

        /// <summary>
        /// Write values from <see cref="Matrices"/> to a <see cref="BinaryWriter"/> and create a new <see cref="Accessor"/>.
        /// </summary>
        /// <param name="document">The <see cref="GltfDocument"/> parent.</param>
        /// <param name="writer">The <see cref="BinaryWriter"/> which writes to some underlying stream.</param>
        /// <param name="startOffset">Byte offset from begin of buffer into data for this skin.</param>
        public void WriteMatricesToBuffer(GltfDocument document, BinaryWriter writer, long startOffset)
        {
            // Measured before anything is written, this is the byte offset of this skin's data
            // relative to startOffset. It becomes the accessor's offset.
            var length = writer.BaseStream.Length - startOffset;

            // These are per-component bounds over all matrices, indexed 0..15. Max and Min throw
            // on an empty sequence, so Matrices must hold at least one matrix.
            float[] boundsMax = new float[16];
            float[] boundsMin = new float[16];

            for (int i = 0; i < 16; i++)
            {
                boundsMax[i] = Matrices.SelectMany(array => array.Where((_, index) => index == i)).Max();
                boundsMin[i] = Matrices.SelectMany(array => array.Where((_, index) => index == i)).Min();
            }

            foreach (float[] matrix in Matrices)
            {
                foreach (float value in matrix)
                {
                    writer.Write(value);
                }
            }

            // The buffer view index is BufferViews.Count, the slot the next appended view will
            // take. The matching view is expected to be added after this call.
            document.Accessors.Add(new Accessor(document.BufferViews.Count, length, ComponentType.FLOAT, Matrices.Count, boundsMin, boundsMax, ContainerType.MAT4, false));
            // Repoints the skin at the accessor just appended.
            InverseBindMatrices = document.Accessors.Count - 1;
        }

        /// <summary>
        /// Deep clone the current instance.
        /// </summary>
        /// <returns>The new clone.</returns>
        public Skin Clone()
        {
            var clone = new Skin();

            clone.InverseBindMatrices = InverseBindMatrices;
            clone.Skeleton = Skeleton;

            if (Joints != null)
            {
                // An int array clone gives an independent copy.
                clone.Joints = Joints.Clone() as int[];
            }

            if(!string.IsNullOrEmpty(Name))
            {
                clone.Name = string.Copy(Name);
            }

            if (Matrices != null && Matrices.Any())
            {
                // Each matrix array is copied. An empty list is not carried over, so the clone's
                // Matrices stays null.
                clone.Matrices = Matrices.Select(item => item.Clone() as float[]).ToList();
            }

            return clone;
        }

        /// <summary>
        /// Return the array of joints from the <see cref="JsonTextReader"/>
        /// </summary>
        /// <param name="jsonReader">The <see cref="JsonTextReader"/> of the object to deserialize.</param>
        /// <returns>The joints.</returns>
        private int[] GetJoints(JsonTextReader jsonReader)
        {
            var joints = new List<int>();

            // The EndArray token sits at the depth of the "joints" property name, so the loop ends
            // exactly at this array's close.
            var depth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                // Only Integer tokens are collected. Floats and other tokens are skipped.
                if (jsonReader.TokenType == JsonToken.Integer)
                {
                    if(!string.IsNullOrEmpty(jsonReader.Value?.ToString()))
                    {
                        // Values outside the int range throw OverflowException.
                        joints.Add(Convert.ToInt32(jsonReader.Value.ToString()));
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndArray && depth == jsonReader.Depth)
                {
                    break;
                }
            }

            return joints.ToArray();
        }
    }
}
