/*
 * Reports geometry that cannot be converted; Geometry starts empty and, since no constructor takes
 * it, is set after construction.
 */
using System;

namespace Formats
{
    /// <summary>
    /// Geometría desde el API no convertibles a Generate.
    /// </summary>
    public class NoConvertibleGeometryException : Exception
    {
        public enum DataKey : int
        {
            DesignElement = 1
        }

        /// <summary>
        /// Integer codes for the design element kind, starting at 1: CoordGeom, Profile and
        /// CrossSection.
        /// </summary>
        public enum ElementDataValue : int
        {
            CoordGeom = 1,
            Profile = 2,
            CrossSection = 3
        }

        /// <summary>
        /// Geometría que se pretendía exportar.
        /// </summary>
        public
        string Geometry
        {
            get { return _Geometry; }
            set { _Geometry = value; }
        }

        string _Geometry = string.Empty;

        /// <summary>
        /// These constructors only pass message and inner exception on to Exception.
        /// </summary>
        public NoConvertibleGeometryException()
            :base()
        {
        }

        public NoConvertibleGeometryException(string message)
            :base(message)
        {
        }

        public NoConvertibleGeometryException(
            string message, 
            System.Exception innerException)
            :base(message, innerException)
        {
        }
   }
}
