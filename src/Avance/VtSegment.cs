using System.IO;

namespace Formats.Avance
{
    /// <summary>
    /// Avance vertical segment
    /// </summary>
    public class VtSegment
    {
        #region Private Members
        private double _Chainage, _Height, _Slope, _Parameter, _Length;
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
        /// Vertical elevation
        /// </summary>
        public double Height
        {
            get { return _Height; }
        }

        /// <summary>
        /// Slope of this segment
        /// </summary>
        public double Slope
        {
            get { return _Slope; }
        }

        /// <summary>
        /// Parameter for vertical circular curve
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
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new VtSegment
        /// </summary>
        /// <param name="chainage">Distance along the horizontal</param>
        /// <param name="height">Elevation</param>
        /// <param name="slope">Slope of this segment</param>
        /// <param name="length">Length of this segment</param>
        public VtSegment(double chainage, double height, double slope, double length)
        {
            _Chainage = chainage;
            _Height = height;
            _Slope = slope;
            _Length = length;
            _Parameter = 0.0;
        }

        /// <summary>
        /// Create a new VtSegment with parameter
        /// </summary>
        /// <param name="chainage">Distance along the horizontal</param>
        /// <param name="height">Elevation</param>
        /// <param name="slope">Slope of this segment</param>
        /// <param name="parameter">Parameter for vertical circular curve</param>
        /// <param name="length">Length of this segment</param>
        public VtSegment(double chainage, double height, double slope, double parameter, double length)
            : this(chainage, height, slope, length)
        {
            _Parameter = parameter;
        }

        /// <summary>
        /// Reads a record in the layout written by ToStream.
        /// </summary>
        public VtSegment(BinaryReader reader)
        {
            FromStream(reader);
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Feed this VtSegment from a BinaryReader
        /// </summary>
        /// <param name="reader">The opened binary reader</param>
        public void FromStream(BinaryReader reader)
        {
            // Skips the counter that ToStream writes first; the stored value is not kept.
            reader.ReadInt32();
            _Chainage = reader.ReadDouble();
            _Height = reader.ReadDouble();
            _Slope = reader.ReadDouble();
            _Parameter = reader.ReadDouble();
            _Length = reader.ReadDouble();
        }

        /// <summary>
        /// Write this VtSegment to a BinaryWriter
        /// </summary>
        /// <param name="writer">The opened binary writer</param>
        /// <param name="counter">The objects counter</param>
        public void ToStream(BinaryWriter writer, int counter)
        {
            writer.Write(counter);
            writer.Write(_Chainage);
            writer.Write(_Height);
            writer.Write(_Slope);
            writer.Write(_Parameter);
            writer.Write(_Length);
        }

        /// <summary>
        /// Return a AVANCE information string
        /// </summary>
        /// <returns>A string with all members separated by spaces</returns>
        public override string ToString()
        {
            return string.Format("Ch:{0:F3} Z:{1:F4} SL:{2:F4} Param:{3:F4} L:{4:F3}",
                _Chainage, _Height, _Slope, _Parameter, _Length);
        }
        #endregion
    }
}
