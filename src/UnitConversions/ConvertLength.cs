namespace Agilent.Cdf.Api.UnitConversions
{
    /// <summary>
    /// Length (distance) conversion service
    /// </summary>
    internal static class ConvertLength
    {
        /// <summary>
        /// Multiply by 0.3048 for feet to metres and divide for metres to feet: FootToMetre(10)
        /// gives 3.048, and MetreToFoot(0.3048) gives 1.
        /// </summary>
        private const double s_footPerMetre =  0.3048;
        /// <summary>
        /// About 39.37, so MetreToInch(1) is roughly 39.37 and InchToMetre(1) gives 0.0254.
        /// </summary>
        private const double s_inchPerMetre = 1 / 0.0254;

        /// <summary>
        /// Metre to Foot.
        /// </summary>
        public static double MetreToFoot(double metre)
        {
            return (metre / s_footPerMetre);
        }

        /// <summary>
        /// Foot to Metre.
        /// </summary>
        public static double FootToMetre(double foot)
        {
            return (foot * s_footPerMetre);
        }

        /// <summary>
        /// Metre to Inch.
        /// </summary>
        public static double MetreToInch(double metre)
        {
            return (metre * s_inchPerMetre);
        }

        /// <summary>
        /// Inch to Metre.
        /// </summary>
        public static double InchToMetre(double inch)
        {
            return (inch / s_inchPerMetre);
        }
    }
}
