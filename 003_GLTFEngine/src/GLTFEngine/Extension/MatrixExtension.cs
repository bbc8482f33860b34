/*
 * Works on 4x4 matrices stored as flat 16-element arrays. It compares lists of float matrices
 * entry by entry, multiplies two double matrices and transposes one. If both inputs are read as
 * column-major, MultiplyMatrices returns their product in row-major order, and ChangeMatrixOrder
 * transposes it back.
 */
using System.Collections.Generic;
using System.Linq;

namespace GLTFEngine.Extension
{
    public static class MatrixExtension
    {
        /// <summary>
        /// Both lists must match in count and, position by position, in every float by exact
        /// equality. Order matters, and a null other list gives false.
        /// </summary>
        public static bool CompareMatrices(this List<float[]> matrices, List<float[]> otherMatrices)
        {
            if (otherMatrices == null)
            {
                return false;
            }

            if (matrices.Count != otherMatrices.Count)
            {
                return false;
            }

            for (var i = 0; i < matrices.Count; i++)
            {
                if (!matrices[i].SequenceEqual(otherMatrices[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each input is read as column-major, with the entry at column * 4 + row. Result entry row
        /// * 4 + col is that row of the first matrix times that column of the second, so the
        /// product comes back row-major. With the identity first and a translation array holding tx
        /// at index 12 second, tx lands at index 3.
        /// </summary>
        public static double[] MultiplyMatrices(this double[] firstMatrix, double[] secondMatrix)
        {
            // A null or wrong-length input yields null rather than an exception, so callers must
            // check the result.
            if ((firstMatrix == null || firstMatrix.Length != 16) || (secondMatrix == null || secondMatrix.Length != 16))
            {
                return null;
            }

            return new[]
            {
                firstMatrix[0] * secondMatrix[0] + firstMatrix[4] * secondMatrix[1] + firstMatrix[8] * secondMatrix[2] +
                firstMatrix[12] * secondMatrix[3],
                firstMatrix[0] * secondMatrix[4] + firstMatrix[4] * secondMatrix[5] + firstMatrix[8] * secondMatrix[6] +
                firstMatrix[12] * secondMatrix[7],
                firstMatrix[0] * secondMatrix[8] + firstMatrix[4] * secondMatrix[9] + firstMatrix[8] * secondMatrix[10] +
                firstMatrix[12] * secondMatrix[11],
                firstMatrix[0] * secondMatrix[12] + firstMatrix[4] * secondMatrix[13] +
                firstMatrix[8] * secondMatrix[14] + firstMatrix[12] * secondMatrix[15],
                firstMatrix[1] * secondMatrix[0] + firstMatrix[5] * secondMatrix[1] + firstMatrix[9] * secondMatrix[2] +
                firstMatrix[13] * secondMatrix[3],
                firstMatrix[1] * secondMatrix[4] + firstMatrix[5] * secondMatrix[5] + firstMatrix[9] * secondMatrix[6] +
                firstMatrix[13] * secondMatrix[7],
                firstMatrix[1] * secondMatrix[8] + firstMatrix[5] * secondMatrix[9] + firstMatrix[9] * secondMatrix[10] +
                firstMatrix[13] * secondMatrix[11],
                firstMatrix[1] * secondMatrix[12] + firstMatrix[5] * secondMatrix[13] +
                firstMatrix[9] * secondMatrix[14] + firstMatrix[13] * secondMatrix[15],
                firstMatrix[2] * secondMatrix[0] + firstMatrix[6] * secondMatrix[1] +
                firstMatrix[10] * secondMatrix[2] + firstMatrix[14] * secondMatrix[3],
                firstMatrix[2] * secondMatrix[4] + firstMatrix[6] * secondMatrix[5] +
                firstMatrix[10] * secondMatrix[6] + firstMatrix[14] * secondMatrix[7],
                firstMatrix[2] * secondMatrix[8] + firstMatrix[6] * secondMatrix[9] +
                firstMatrix[10] * secondMatrix[10] + firstMatrix[14] * secondMatrix[11],
                firstMatrix[2] * secondMatrix[12] + firstMatrix[6] * secondMatrix[13] +
                firstMatrix[10] * secondMatrix[14] + firstMatrix[14] * secondMatrix[15],
                firstMatrix[3] * secondMatrix[0] + firstMatrix[7] * secondMatrix[1] +
                firstMatrix[11] * secondMatrix[2] + firstMatrix[15] * secondMatrix[3],
                firstMatrix[3] * secondMatrix[4] + firstMatrix[7] * secondMatrix[5] +
                firstMatrix[11] * secondMatrix[6] + firstMatrix[15] * secondMatrix[7],
                firstMatrix[3] * secondMatrix[8] + firstMatrix[7] * secondMatrix[9] +
                firstMatrix[11] * secondMatrix[10] + firstMatrix[15] * secondMatrix[11],
                firstMatrix[3] * secondMatrix[12] + firstMatrix[7] * secondMatrix[13] +
                firstMatrix[11] * secondMatrix[14] + firstMatrix[15] * secondMatrix[15]
            };
        }

        /// <summary>
        /// Transposes the 16 entries, swapping row-major and column-major order, so applying it
        /// twice restores the input. It reads only indices 0 to 15: a shorter array throws, and
        /// extra entries are dropped.
        /// </summary>
        public static double[] ChangeMatrixOrder(this double[] matrix)
        {
            return new[]
            {
                matrix[0], matrix[4], matrix[8], matrix[12],
                matrix[1], matrix[5], matrix[9], matrix[13],
                matrix[2], matrix[6], matrix[10], matrix[14],
                matrix[3], matrix[7], matrix[11], matrix[15]
            };
        }
    }
}
