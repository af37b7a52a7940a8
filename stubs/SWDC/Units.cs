// Stand-in for the SWDC library: only the members that Formats uses.
using System;

namespace SWDC
{
    /// <summary>
    /// Unit conversions for lengths and angles.
    /// </summary>
    public static class Units
    {
        #region Linear units
        public enum LinearUnit { Meter, Centimeter, Millimeter, Data, Foot, Inch, Irish_Yard, Clarkes_Link }

        /// <summary>
        /// The factor a length in <paramref name="from" /> is multiplied by to give it in
        /// <paramref name="to" />. Data lengths are taken as metres.
        /// </summary>
        public static double GetFactor(LinearUnit from, LinearUnit to)
        {
            return InMeters(from) / InMeters(to);
        }

        /// <summary>
        /// The length of one unit in metres.
        /// </summary>
        private static double InMeters(LinearUnit unit)
        {
            switch (unit)
            {
                case LinearUnit.Centimeter: return 0.01;
                case LinearUnit.Millimeter: return 0.001;
                case LinearUnit.Foot: return 0.3048;
                case LinearUnit.Inch: return 0.0254;
                case LinearUnit.Irish_Yard: return 0.9144;
                case LinearUnit.Clarkes_Link: return 0.201166195164;
                default: return 1.0;
            }
        }
        #endregion

        #region Angles
        /// <summary>
        /// Radians to gradians (400 gon to a turn).
        /// </summary>
        public static double RadToGra(double radians)
        {
            return radians * 200.0 / Math.PI;
        }

        /// <summary>
        /// Gradians to radians.
        /// </summary>
        public static double GraToRad(double gradians)
        {
            return gradians * Math.PI / 200.0;
        }
        #endregion
    }
}
