/*
 * A point with three coordinates, equal to another when X, Y and Z each differ by less than 1e-11.
 */
using Newtonsoft.Json;
using System;

namespace LanreVex.CommonLibrary.WebAPI.Surface
{
    public struct SurfacePoint
    {
        public SurfacePoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        [JsonProperty("X")]
        public double X { get; set; }

        [JsonProperty("Y")]
        public double Y { get; set; }

        [JsonProperty("Z")]
        public double Z { get; set; }

        /// <summary>
        /// Any object that is not a SurfacePoint compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is SurfacePoint point)
            {
                return Equals(point);
            }

            return false;
        }

        public bool Equals(SurfacePoint point)
        {
            // Z is compared too, unlike Normalization.IsSamePoint, which checks X and Y only.
            return Math.Abs(X - point.X) < 1e-11 && Math.Abs(Y - point.Y) < 1e-11 &&
                   Math.Abs(Z - point.Z) < 1e-11;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() * Y.GetHashCode() * Z.GetHashCode();
        }
    }
}
