using System;
using System.IO;

namespace GLTFEngine.Primitives.MeshPrimitives
{
    /// <summary>
    /// A two-component vector of floats, such as a texture coordinate.
    /// </summary>
    public struct Vector2 : IEquatable<Vector2>
    {
        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public bool Equals(Vector2 other)
        {
            // Components that differ by less than Constants.E count as equal, so this equality is
            // approximate, not exact.
            return Math.Abs(X - other.X) < Constants.E && Math.Abs(Y - other.Y) < Constants.E;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() * 29 + Y.GetHashCode();
        }

        /// <summary>
        /// Writes the components to the binary buffer.
        /// </summary>
        /// <param name="writer">The writer of the buffer.</param>
        public void Serialize(BinaryWriter writer)
        {
            // Each float is written as four little-endian bytes, X before Y, so a vector takes
            // eight bytes.
            writer.Write(X);
            writer.Write(Y);
        }
    }
}
