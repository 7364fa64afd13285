/*
 * Converts angles between degrees and radians, in both directions through the ratio of pi to 180.
 */
using System;

namespace Agilent.Cdf.Api.UnitConversions
{
    public static class ConvertAngle
    {
        public static double DegreeToRadian(double degree)
        {
            // 180 degrees is pi radians.
            return degree * Math.PI / 180;
        }

        /// <summary>
        /// The inverse of DegreeToRadian: for example, pi/2 gives 90.
        /// </summary>
        public static double RadianToDegree(double radian)
        {
            return radian * 180 / Math.PI;
        }
    }
}
