using System;

namespace Formats.GSI
{
    /// <summary>
    /// A class to content Profile data that can be exported to GSI format file
    /// </summary>
    public class VtSegment
    {
        #region Private Members
        /// <summary>
        /// Values are written as they are; the unit chosen in Units only tags the numeric blocks.
        /// </summary>
        double _Station, _Height, _Radius;
        Element _Geometric;
        NumericGSI.Unit _Units;
        #endregion

        #region Geometric elements name strings
        private const string Straight = "STRAIGHT";
        private const string CircularCurve = "CURVE";
        private const string Parabola = "PARABOLA";
        private const string EndOfProject = "EOP";
        #endregion

        #region Public Properties
        /// <summary>
        /// Get or set the offset measured along the axis or baseline of the project
        /// </summary>
        public double Station
        {
            get { return _Station; }
            set { _Station = value; }
        }
        /// <summary>
        /// Get or set the elevation or height of all project design components above the survey datum
        /// </summary>
        public double Height
        {
            get { return _Height; }
            set { _Height = value; }
        }
        /// <summary>
        /// Get or set the element describing the alignment
        /// </summary>
        public Element Geometric
        {
            get { return _Geometric; }
            set { _Geometric = value; }
        }
        /// <summary>
        /// Get or set the second radius required to compete the horizontal element
        /// </summary>
        public double Radius
        {
            get { return _Radius; }
            set { _Radius = value; }
        }
        /// <summary>
        /// Get or set the unit of measurement for all numeric fields on this profile segment
        /// </summary>
        public NumericGSI.Unit Units
        {
            get { return _Units; }
            set { _Units = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a linear segment with all required data 
        /// </summary>
        /// <param name="units">The meassurement unit</param>
        /// <param name="station">The station value</param>
        /// <param name="height">The elevation</param>
        public VtSegment(NumericGSI.Unit units, double station, double height)
        {
            _Units = units;
            _Station = station;
            _Height = height;
            _Geometric = Element.Straight;
        }

        /// <summary>
        /// Create a curved segment with all required data 
        /// </summary>
        /// <param name="units">The meassurement unit</param>
        /// <param name="station">The station value</param>
        /// <param name="height">The elevation</param>
        /// <param name="radius">The first radius</param>
        public VtSegment(NumericGSI.Unit units, double station,
          double height, double radius, Element type)
        {
            if (type == Element.CircularCurve || type == Element.Parabola)
            {
                _Units = units;
                _Station = station;
                _Height = height;
                _Radius = radius;
                _Geometric = type;
            }
            else
                throw new ArgumentException("Wrong element type", "type");
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Return GSI information string of the current Profile 
        /// </summary>
        /// <returns>A string with the current pofile in .gsi format.</returns>
        public override string ToString()
        {
            return ToString(BlockGSI.DataLeng.GSI16);
        }

        /// <summary>
        /// Return GSI information string of the current Profile in the given word length
        /// </summary>
        /// <param name="format">GSI8 or GSI16 words</param>
        /// <returns>A string with the current pofile in .gsi format.</returns>
        public string ToString(BlockGSI.DataLeng format)
        {
            // Blocks with WI 11 for station, 71 for element name, 72 for radius or parameter and
            // 83 for height; the radius block stays NaN unless the element is a curve or parabola.
            NumericGSI station = new NumericGSI(11, _Units, Station) { Information = BlockGSI.EmptyInformation };
            TextGSI geometric = new TextGSI(71, string.Empty);
            NumericGSI param = new NumericGSI(72, _Units, double.NaN) { Information = BlockGSI.EmptyInformation };
            NumericGSI intersectionHeight = new NumericGSI(83, _Units, Height) { InputMode = NumericGSI.ImputMode.Manual };
            switch (Geometric)
            {
                case Element.Straight:
                    geometric.Data = Straight;
                    break;
                case Element.EndOfProject:
                    geometric.Data = EndOfProject;
                    break;
                case Element.CircularCurve:
                    {
                        geometric.Data = CircularCurve;
                        param.Data = this.Radius;
                        break;
                    }
                case Element.Parabola:
                    {
                        geometric.Data = Parabola;
                        param.Data = this.Radius;
                        break;
                    }
            }
            LineGSI line = new LineGSI(station, geometric, param, intersectionHeight);
            line.Format = format;
            return line.ToString();
        }
        #endregion

        #region Geometric element type
        /// <summary>
        /// The order of these values is not written to any file; only the name strings are.
        /// </summary>
        public enum Element { Straight, CircularCurve, Parabola, EndOfProject };

        #endregion
    }
}
