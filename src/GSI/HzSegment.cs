using System;

namespace Formats.GSI
{
    /// <summary>
    /// Class to content Alignment data that can be exported to GSI format file
    /// </summary>
    public class HzSegment
    {
        #region Private Members
        double _Station, _Easting, _Northing, _Radius1, _Radius2;
        Element _Geometric;
        NumericGSI.Unit _Units;
        string _CrossSection = string.Empty;
        #endregion

        #region Geometric elements name strings
        private const string Straight = "STRAIGHT";
        private const string CircularCurve = "CURVE";
        private const string SpiralIn = "SPIRIN";
        private const string SpiralOut = "SPIROUT";
        private const string CurveIn = "CURVEIN";
        private const string CurveOut = "CURVEOUT";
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
        /// Get or set the element describing the alignment 
        /// </summary>
        public Element Geometric
        {
            get { return this._Geometric; }
            set { this._Geometric = value; }
        }
        /// <summary>
        /// Get or set the offset measured perpendicular to the baseline of projects in a plan view to a require accuracy
        /// </summary>
        public double Easting
        {
            get { return _Easting; }
            set { _Easting = value; }
        }
        /// <summary>
        /// Get or set the offset measured perpendicular to the Easting of projects in a plan view to a require accuracy
        /// </summary>
        public double Northing
        {
            get { return _Northing; }
            set { _Northing = value; }
        }
        /// <summary>
        /// Get or set the Cross- Section name
        /// </summary>
        public string CrossSection
        {
            get { return _CrossSection; }
            set { _CrossSection = value; }
        }
        /// <summary>
        /// Get or set the first radius required to compete the horizontal element.
        /// </summary>
        public double Radius1
        {
            get { return _Radius1; }
            set { _Radius1 = value; }
        }
        /// <summary>
        /// Get or set the second radius required to compete the horizontal element
        /// </summary>
        public double Radius2
        {
            get { return _Radius2; }
            set { _Radius2 = value; }
        }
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
        /// <param name="easting">The easting value</param>
        /// <param name="northing">The northing value</param>        
        public HzSegment(NumericGSI.Unit units, double station, double easting, double northing)
        {
            _Units = units;
            _Station = station;
            _Easting = easting;
            _Northing = northing;
            _Geometric = Element.Straight;
        }

        /// <summary>
        /// Create a curved segment with all required data 
        /// </summary>
        /// <param name="units">The meassurement unit</param>
        /// <param name="station">The station value</param>
        /// <param name="easting">The easting value</param>
        /// <param name="northing">The northing value</param>
        /// <param name="radius">The radius value</param>
        public HzSegment(NumericGSI.Unit units, double station, double easting, double northing,
            double radius)
        {
            _Units = units;
            _Station = station;
            _Easting = easting;
            _Northing = northing;
            _Radius1 = radius;
            _Geometric = Element.CircularCurve;
        }

        /// <summary>
        /// Create a spiral segment with all required data 
        /// </summary>
        /// <param name="units">The meassurement unit</param>
        /// <param name="station">The station value</param>
        /// <param name="easting">The easting value</param>
        /// <param name="northing">The northing value</param>
        public HzSegment(NumericGSI.Unit units, double station, double easting, double northing, 
            double param, Element type)
        {
            _Units = units;
            _Station = station;
            _Easting = easting;
            _Northing = northing;
            // Radius1 holds the spiral parameter for this constructor.
            _Radius1 = param;
            _Geometric = type;
        }

        /// <summary>
        /// Create a transition curve segment with all required data 
        /// </summary>
        /// <param name="units">The meassurement unit</param>
        /// <param name="station">The station value</param>
        /// <param name="easting">The easting value</param>
        /// <param name="northing">The northing value</param>                
        /// <param name="radius1">The radius1 value</param>
        /// <param name="radius2">The radius2 value</param>
        public HzSegment(NumericGSI.Unit units, double station, double easting, double northing,
            double radius1, double radius2)
        {
            // Equal radii would give no transition direction, so they are refused.
            if (radius1 == radius2)
                throw new ArgumentException("Radius In equal to Radius Out");
            _Units = units;
            _Station = station;
            _Easting = easting;
            _Northing = northing;
            _Radius1 = radius1;
            _Radius2 = radius2;
            // A falling radius gives CurveIn, otherwise CurveOut. For example, 500 to 300 is
            // CurveIn.
            _Geometric = (radius1 > radius2) ? Element.CurveIn: Element.CurveOut;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Return GSI information string of the current Segment data 
        /// </summary>
        /// <returns>A string with the current segment in .gsi format.</returns>
        public override string ToString()
        {
            return ToString(BlockGSI.DataLeng.GSI16);
        }

        /// <summary>
        /// Return GSI information string of the current Segment data in the given word length
        /// </summary>
        /// <param name="format">GSI8 or GSI16 words</param>
        /// <returns>A string with the current segment in .gsi format.</returns>
        public string ToString(BlockGSI.DataLeng format)
        {
            NumericGSI station = new NumericGSI(11, _Units, Station) { Information = BlockGSI.EmptyInformation };
            TextGSI geometric = new TextGSI(71, string.Empty);
            NumericGSI param = new NumericGSI(72, _Units, double.NaN) { Information = BlockGSI.EmptyInformation };
            // The WI 74 block is added only when Radius2 is set, which only CurveIn and CurveOut
            // do, so other lines keep the same block layout.
            NumericGSI param2 = new NumericGSI(74, _Units, double.NaN) { Information = BlockGSI.EmptyInformation };
            TextGSI crossSection = new TextGSI(73, CrossSection);
            NumericGSI offAxis = new NumericGSI(81, _Units, Easting) { InputMode = NumericGSI.ImputMode.Manual };
            NumericGSI offBase = new NumericGSI(82, _Units, Northing) { InputMode = NumericGSI.ImputMode.Manual };
            LineGSI line;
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
                        param.Data = this.Radius1;
                        break;
                    }
                case Element.SpiralIn:
                    {
                        geometric.Data = SpiralIn;
                        param.Data = this.Radius1;
                        break;
                    }
                case Element.SpiralOut:
                    {
                        geometric.Data = SpiralOut;
                        param.Data = this.Radius1;
                        break;
                    }
                case Element.CurveIn:
                    {
                        geometric.Data = CurveIn;
                        param.Data = this.Radius1;
                        param2.Data = this.Radius2;
                        break;
                    }
                case Element.CurveOut:
                    {
                        geometric.Data = CurveOut;
                        param.Data = this.Radius1;
                        param2.Data = this.Radius2;
                        break;
                    }
            }
            line = new LineGSI(station, geometric, param, crossSection);
            if (!double.IsNaN(param2.Data))
                line.Add(param2);
            // Easting and northing always come last, after the optional second radius.
            line.Add(offAxis, offBase);
            line.Format = format;
            return line.ToString();
        }
        #endregion

        #region Geometric element type
        public enum Element { Straight, CircularCurve, SpiralIn, SpiralOut, CurveIn, CurveOut, EndOfProject };

        #endregion
    }
}
