using System;
using System.IO;

namespace GLTFEngine.Primitives.MeshPrimitives
{
    /// <summary>
    /// A four-component vector of floats, such as a color, a tangent, joints, weights or a rotation.
    /// </summary>
    public struct Vector4 : IEquatable<Vector4>
    {
        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }

        public float W { get; set; }

        public bool Equals(Vector4 other)
        {
            // Components that differ by less than Constants.E count as equal, so this equality is
            // approximate, not exact.
            return Math.Abs(X - other.X) < Constants.E && Math.Abs(Y - other.Y) < Constants.E &&
                   Math.Abs(Z - other.Z) < Constants.E && Math.Abs(W - other.W) < Constants.E;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector4 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ((X.GetHashCode() * 29 + Y.GetHashCode()) * 29 + Z.GetHashCode()) * 29 + W.GetHashCode();
        }

        /// <summary>
        /// Writes the components to the binary buffer.
        /// </summary>
        /// <param name="writer">The writer of the buffer.</param>
        public void Serialize(BinaryWriter writer)
        {
            // Each float is written as four little-endian bytes in the order X, Y, Z, W, so a
            // vector takes sixteen bytes.
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Z);
            writer.Write(W);
        }
    }
}
