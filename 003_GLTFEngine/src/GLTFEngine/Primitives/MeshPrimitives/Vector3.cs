using System;
using System.IO;

namespace GLTFEngine.Primitives.MeshPrimitives
{
    /// <summary>
    /// A three-component vector of floats, such as a position or a normal.
    /// </summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }

        public bool Equals(Vector3 other)
        {
            // Components that differ by less than Constants.E count as equal, so this equality is
            // approximate, not exact.
            return Math.Abs(X - other.X) < Constants.E && Math.Abs(Y - other.Y) < Constants.E &&
                   Math.Abs(Z - other.Z) < Constants.E;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (X.GetHashCode() * 29 + Y.GetHashCode()) * 29 + Z.GetHashCode();
        }

        /// <summary>
        /// Writes the components to the binary buffer.
        /// </summary>
        /// <param name="writer">The writer of the buffer.</param>
        public void Serialize(BinaryWriter writer)
        {
            // Each float is written as four little-endian bytes in the order X, Y, Z, so a vector
            // takes twelve bytes.
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Z);
        }
    }
}
