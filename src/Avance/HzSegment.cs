using System.IO;

namespace Formats.Avance
{
    /// <summary>
    /// Avance horizontal segment
    /// </summary>
    public class HzSegment
    {
        #region Private Members
        private double _Chainage, _X, _Y, _Azimuth, _Radius, _Parameter, _Length;
        #endregion

        #region Public Properties
        /// <summary>
        /// Distance along the horizontal
        /// </summary>
        public double Chainage
        {
            get { return _Chainage; }
        }
        /// <summary>
        /// Easting
        /// </summary>
        public double X
        {
            get { return _X; }
        }
        /// <summary>
        /// Northing
        /// </summary>
        public double Y
        {
            get { return _Y; }
        }
        /// <summary>
        /// Azimuth tangent of segment
        /// </summary>
        public double Azimuth
        {
            get { return _Azimuth; }
        }
        /// <summary>
        /// Radius for circular curve and spirals or start radius for transition curves
        /// </summary>
        public double Radius
        {
            get { return _Radius; }
        }

        /// <summary>
        /// End radius for transitions curves
        /// </summary>
        public double Parameter
        {
            get { return _Parameter; }
        }


        /// <summary>
        /// Length of this segment
        /// </summary>
        public double Length
        {
            get { return _Length; }
            set { _Length = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new HzSegment
        /// </summary>
        /// <param name="chainage">Distance along the horizontal</param>
        /// <param name="x">The Easting</param>
        /// <param name="y">The Northing</param>
        /// <param name="az">The Azimuth in Radians</param>
        /// <param name="length">The length of this segment</param>
        public HzSegment(double chainage, double x, double y, double az, double length)
        {
            _Chainage = chainage;
            _X = x;
            _Y = y;
            _Azimuth = az;
            _Radius = 0.0;
            _Parameter = 0.0;
            _Length = length;
        }

        /// <summary>
        /// Create a new HzSegment with Radius
        /// </summary>
        /// <param name="chainage">Distance along the horizontal</param>
        /// <param name="x">The Easting</param>
        /// <param name="y">The Northing</param>
        /// <param name="az">The Azimuth in Radians</param>
        /// <param name="length">The length of this segment</param>
        /// <param name="radius">Value for R</param>
        public HzSegment(double chainage, double x, double y, double az, double length, double radius)
            : this(chainage, x, y, az, length)
        {
            _Radius = radius;
        }

        /// <summary>
        /// Create a new HzSegment with Radius and an Aditional parameter
        /// </summary>
        /// <param name="chainage">Distance along the horizontal</param>
        /// <param name="x">The Easting</param>
        /// <param name="y">The Northing</param>
        /// <param name="az">The Azimuth in Radians</param>
        /// <param name="length">The length of this segment</param>
        /// <param name="radius">Value for R</param>
        /// <param name="parameter">Value for A</param>
        public HzSegment(double chainage, double x, double y, double az, double length, double radius, double parameter)
            : this(chainage, x, y, az, length, radius)
        {
            _Parameter = parameter;
        }

        /// <summary>
        /// Create a new HzSegment from a BinaryReader
        /// </summary>
        /// <param name="reader">The opened BinaryReader</param>
        public HzSegment(BinaryReader reader)
        {
            FromStream(reader);
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Feed this HzSegment from a BinaryReader
        /// </summary>
        /// <param name="reader">The opened binary reader</param>
        public void FromStream(BinaryReader reader)
        {
            // Skips the stored counter.
            reader.ReadInt32();
            _Chainage = reader.ReadDouble();
            _X = reader.ReadDouble();
            _Y = reader.ReadDouble();
            // The azimuth is stored in grads and held in radians in memory, so it is converted
            // both ways.
            _Azimuth = SWDC.Units.GraToRad(reader.ReadDouble());
            _Radius = reader.ReadDouble();
            _Parameter = reader.ReadDouble();
            _Length = reader.ReadDouble();
        }

        /// <summary>
        /// Write this HzSegment to a BinaryWriter
        /// </summary>
        /// <param name="writer">The opened binary writer</param>
        /// <param name="counter">The objects counter</param>
        public void ToStream(BinaryWriter writer, int counter)
        {
            writer.Write(counter);        
            writer.Write(_Chainage);
            writer.Write(_X);
            writer.Write(_Y);
            writer.Write(SWDC.Units.RadToGra(_Azimuth));
            writer.Write(_Radius);
            writer.Write(_Parameter);
            writer.Write(_Length);
        }

        /// <summary>
        /// Return a AVANCE information string
        /// </summary>
        /// <returns>A string with all members separated by spaces</returns>
        public override string ToString()
        {
            return string.Format("Ch:{0:F3} X:{1:F4} Y:{2:F4} Az:{3:F4} R:{4:F3} A:{5:F3} L:{6:F3}",
                _Chainage, _X, _Y, _Azimuth, _Radius, _Parameter, _Length);
        }
        #endregion
    }
}
