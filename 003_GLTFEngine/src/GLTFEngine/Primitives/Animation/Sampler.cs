/*
 * Represents an animation sampler that refers to an input and an output accessor by index and can
 * carry their values as flat float lists. DisassembleSampler fills the lists from the document's
 * buffers. WriteSamplerToBuffer writes them back, adds two accessors and points Input and Output
 * at them, so it must run before Serialize for the indices to match the written data. Equality and
 * hashing use values, interpolation and output type, not indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GLTFEngine.Enums;
using GLTFEngine.Extension;
using GLTFEngine.Primitives.MemoryManagment;
using Newtonsoft.Json;

namespace GLTFEngine.Primitives.Animation
{
    public class Sampler : IGltfSerializable
    {
        /// <summary>
        /// Input is stored before Output is checked, but a bad output throws, so no half-built
        /// sampler is returned.
        /// </summary>
        public Sampler(int input, int output, Interpolation interpolation = Interpolation.LINEAR)
        {
            if (input < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(input), input,
                    "Expected value to be greater than or equal to 0");
            }

            Input = input;

            if (output < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(output), output,
                    "Expected value to be greater than or equal to 0");
            }

            Output = output;
            Interpolation = interpolation;
        }

        public Sampler()
        {
        }

        public int Input { get; private set; }

        public List<float> InputValues { get; set; }

        public Interpolation Interpolation { get; set; }

        public int Output { get; private set; }

        public ContainerType OutputType { get; set; }

        public List<float> OutputValues { get; set; }

        /// <summary>
        /// Samplers with different accessor indices but equal values, interpolation and output type
        /// are equal.
        /// </summary>
        public bool Equals(Sampler other)
        {
            return other != null && other.Interpolation == Interpolation
                   && InputValues.CompareLists(other.InputValues)
                   && OutputValues.CompareLists(other.OutputValues) && other.OutputType == OutputType;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Sampler sampler))
            {
                return false;
            }

            return Equals(sampler);
        }

        public override int GetHashCode()
        {
            // With no values, LINEAR and SCALAR, this gives 149 * 23 = 3427, then 3427 * 23 + 1 =
            // 78822.
            var hashCode = 149;

            if (InputValues != null && InputValues.Count > 0)
            {
                foreach (var input in InputValues)
                {
                    hashCode = hashCode * 29 + input.GetHashCode();
                }
            }

            if (OutputValues != null && OutputValues.Count > 0)
            {
                foreach (var output in OutputValues)
                {
                    hashCode = hashCode * 29 + output.GetHashCode();
                }
            }

            hashCode = hashCode * 23 + Interpolation.GetHashCode();

            return hashCode * 23 + OutputType.GetHashCode();
        }

        public void DisassembleSampler(GltfDocument document)
        {
            // The helper supplies the start offset, step, end and buffer index. Each step reads a
            // 4-byte float, whatever the accessor's component type.
            var (offset, byteStride, end, bufferId, _) = BufferHelper.GetDataFromAccessor(document, Input);

            InputValues = new List<float>();

            while (offset < end)
            {
                InputValues.Add(BitConverter.ToSingle(document.Buffers[bufferId].BufferContent, offset));

                offset += byteStride;
            }

            (offset, byteStride, end, bufferId, _) = BufferHelper.GetDataFromAccessor(document, Output);

            // OutputType is taken from the output accessor so WriteSamplerToBuffer can later
            // regroup the flat values into elements.
            OutputType = document.Accessors[Output].ContainerType;

            OutputValues = new List<float>();

            while (offset < end)
            {
                OutputValues.Add(BitConverter.ToSingle(document.Buffers[bufferId].BufferContent, offset));

                offset += byteStride;
            }
        }

        public void WriteSamplerToBuffer(GltfDocument document, System.IO.BinaryWriter writer, long startOffset)
        {
            // byteStride here holds the offset of the new values from startOffset. With
            // startOffset 100 and a stream length of 100, inputs start at 0, and three 4-byte
            // inputs put the outputs at 12.
            var byteStride = writer.BaseStream.Length - startOffset;

            foreach (var value in InputValues)
            {
                writer.Write(value);
            }

            // Both accessors get BufferViews.Count, the index the next added buffer view will
            // receive. Min and Max throw on an empty input list.
            document.Accessors.Add(new Accessor(document.BufferViews.Count, byteStride, ComponentType.FLOAT,
                InputValues.Count, InputValues.Min(), InputValues.Max(), ContainerType.SCALAR, false));

            // Input now points at the accessor just added, replacing the index it was read with.
            Input = document.Accessors.Count - 1;

            byteStride = writer.BaseStream.Length - startOffset;
            
            foreach (var value in OutputValues)
            {
                writer.Write(value);
            }

            var (maxValue, minValue) = BufferHelper.GetMaxMinValue(OutputValues, OutputType);

            // The count is in elements: 8 floats as VEC4 give 8 / 4 = 2, and integer division
            // drops any remainder.
            document.Accessors.Add(new Accessor(document.BufferViews.Count, byteStride, ComponentType.FLOAT,
                OutputValues.Count / (int) OutputType, minValue, maxValue, OutputType, false));

            Output = document.Accessors.Count - 1;
        }

        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartObject();

            // Indices are written only when they are 0 or more; interpolation is always written,
            // as its upper-case name.
            if (Input > -1)
            {
                writer.WritePropertyName("input");
                writer.WriteValue(Input);
            }

            writer.WritePropertyName("interpolation");
            writer.WriteValue(Interpolation.ToString());

            if (Output > -1)
            {
                writer.WritePropertyName("output");
                writer.WriteValue(Output);
            }
            
            writer.WriteEndObject();
        }

        public void Deserialize(JsonTextReader jsonReader)
        {
            var rootDepth = jsonReader.Depth;
            
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    var valueStr = jsonReader.Value?.ToString();

                    // A missing or null index is stored as -1. An absent interpolation keeps its
                    // current value, LINEAR by default, and an unknown one makes Enum.Parse throw.
                    if (valueStr == "input")
                    {
                        Input = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (valueStr == "interpolation")
                    {
                        Interpolation = (Interpolation) Enum.Parse(typeof(Interpolation), jsonReader.ReadAsString(),
                            true);
                    }
                    else if (valueStr == "output")
                    {
                        Output = jsonReader.ReadAsInt32() ?? -1;
                    }
                }

                else if (jsonReader.TokenType == JsonToken.EndObject && rootDepth == jsonReader.Depth)
                {
                    break;
                }
            }
        }

        public Sampler Clone()
        {
            // This goes through the validating constructor, so a sampler holding -1 for either
            // index throws here. Empty value lists are not copied and stay null in the clone.
            var newSampler = new Sampler(Input, Output, Interpolation) {OutputType = OutputType};
            
            if (OutputValues != null && OutputValues.Count != 0)
            {
                newSampler.OutputValues = new List<float>(OutputValues);
            }

            if (InputValues != null && InputValues.Count != 0)
            {
                newSampler.InputValues = new List<float>(InputValues);
            }

            return newSampler;
        }
    }
}
