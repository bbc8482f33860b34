/*
 * Builds 4x4 scale, translation and rotation matrices as flat double arrays in column-major
 * layout, with the translation in entries 12 to 14. It also normalizes 4-element vectors.
 */
using GLTFEngine.Primitives.MeshPrimitives;

namespace GLTFEngine.Extension
{
    public static class VectorExstension
    {
        public static double[] CreateScaleMatrix(this Vector3 scale)
        {
            return new double[]
            {
                scale.X, 0, 0, 0,
                0, scale.Y, 0, 0,
                0, 0, scale.Z, 0,
                0, 0, 0, 1
            };
        }

        public static double[] Vector4Normalize(this double[] vector)
        {
            // A zero vector makes norm infinite and every component NaN.
            var normSq = vector[0] * vector[0] + vector[1] * vector[1] + vector[2] * vector[2] + vector[3] * vector[3];
            var norm = 1d / System.Math.Sqrt(normSq);

            return new double[] {vector[0] * norm, vector[1] * norm, vector[2] * norm, vector[3] * norm};
        }

        /// <summary>
        /// The translation goes in the last row of the array, the fourth column in column-major
        /// order, to match the rotation layout.
        /// </summary>
        public static double[] CreateTranslationMatrix(this Vector3 translation)
        {
            return new double[]
            {
                1, 0, 0, 0,
                0, 1, 0, 0,
                0, 0, 1, 0,
                translation.X, translation.Y, translation.Z, 1
            };
        }

        /// <summary>
        /// The quaternion is normalized first, so (0, 0, 0, 2) still gives the identity. Entry 1
        /// holds 2xy + 2zw, the row 1, column 0 term, keeping column-major order. For a 90-degree
        /// turn about Z, (0, 0, 0.7071, 0.7071), entries 1 and 4 become 1 and -1, sending X onto Y.
        /// </summary>
        public static double[] CreateRotationMatrix(this Vector4 rotation)
        {
            double x = rotation.X;
            double y = rotation.Y;
            double z = rotation.Z;
            double w = rotation.W;
            var norm = 1d / System.Math.Sqrt(x * x + y * y + z * z + w * w);
            x *= norm;
            y *= norm;
            z *= norm;
            w *= norm;

            var xx = x * x;
            var yy = y * y;
            var zz = z * z;
            var xy = x * y;
            var zw = z * w;
            var xz = x * z;
            var yw = y * w;
            var yz = y * z;
            var xw = x * w;

            var m00 = 1d - 2 * yy - 2 * zz;
            var m01 = 2 * xy + 2 * zw;
            var m02 = 2 * xz - 2 * yw;

            var m10 = 2 * xy - 2 * zw;
            var m11 = 1d - 2 * xx - 2 * zz;
            var m12 = 2 * yz + 2 * xw;

            var m20 = 2 * xz + 2 * yw;
            var m21 = 2 * yz - 2 * xw;
            var m22 = 1d - 2 * xx - 2 * yy;

            return new double[]
            {
                m00, m01, m02, 0d,
                m10, m11, m12, 0d,
                m20, m21, m22, 0d,
                0d, 0d, 0d, 1d
            };
        }
    }
}
