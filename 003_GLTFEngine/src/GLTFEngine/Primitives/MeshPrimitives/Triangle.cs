using System;
using System.IO;

namespace GLTFEngine.Primitives.MeshPrimitives
{
    /// <summary>
    /// The three vertex indices of one triangle of a <see cref="Primitive"/>.
    /// </summary>
    public struct Triangle : IEquatable<Triangle>
    {
        public Triangle(uint first, uint second, uint third)
        {
            First = first;
            Second = second;
            Third = third;
        }

        public uint First { get; }

        public uint Second { get; }

        public uint Third { get; }

        /// <summary>
        /// Gets the greatest of the three indices.
        /// </summary>
        /// <returns>The greatest index.</returns>
        public int GetMaxIndex()
        {
            // An index above int.MaxValue wraps to a negative number when cast to int.
            return (int)Math.Max(First, Math.Max(Second, Third));
        }

        public bool Equals(Triangle other)
        {
            return First == other.First && Second == other.Second && Third == other.Third;
        }

        public override bool Equals(object obj)
        {
            return obj is Triangle other && Equals(other);
        }

        public override int GetHashCode()
        {
            // The uint arithmetic wraps rather than throws in the default unchecked context. For
            // example, (1, 2, 3) hashes to (1*29+2)*29+3 = 902.
            return (int)((First * 29 + Second) * 29 + Third);
        }

        /// <summary>
        /// Writes the indices to the binary buffer as unsigned integers.
        /// </summary>
        /// <param name="writer">The writer of the buffer.</param>
        public void Serialize(BinaryWriter writer)
        {
            // BinaryWriter writes each uint as four little-endian bytes, so a triangle takes
            // twelve bytes, in the order First, Second, Third.
            writer.Write(First);
            writer.Write(Second);
            writer.Write(Third);
        }
    }
}
