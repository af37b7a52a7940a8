/*
 * Writes LandXml alignments out as GSI text: for each alignment, a horizontal file of element
 * start points and a vertical file of profile points. Export picks the unit and scale, and then
 * the base class drives the on* overrides. Those overrides turn each element into HzSegment or
 * VtSegment lines through shared writers, a running segment counter and the current alignment
 * name. A horizontal file takes at most 199 counted element lines. Reaching that count writes an
 * end-of-project line and continues in a numbered follow-on file, and the alignment's last file
 * gets one more end-of-project line.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SWDC;
using SWDC.LandXml;
using SWDC.Geometry;

namespace Formats.GSI
{
    public sealed class Exporter : LandXmlExporter
    {
        /// <summary>
        /// Every coordinate, station and radius is multiplied by this before writing; it stays 1
        /// until Export picks a unit.
        /// </summary>
        private double _ConversionFactor = 1;
        /// <summary>
        /// Word length for segment lines; headers always use GSI16.
        /// </summary>
        private BlockGSI.DataLeng _Format = BlockGSI.DataLeng.GSI16;       
        private const string HzFileType = "HZALIGNM", VtFileType = "0VALIGNM", PointFileType = "STACOORD",
                HzPrefixFile = "ALN", VtPrefixFile = "PRF";
        /// <summary>
        /// Number of counted element lines per horizontal file before a follow-on file is started.
        /// </summary>
        private const int HzSegmentPerFile = 199;
        private TextWriter _HzWriter, _VtWriter;
        private NumericGSI.Unit _Units;
        /// <summary>
        /// _SegmentCount counts lines in the current horizontal file; _HzFilesCount numbers the
        /// follow-on files of the current alignment.
        /// </summary>
        private int _SegmentCount, _HzFilesCount;
        private string _AlignmentName;


        public BlockGSI.DataLeng Format
        {
            get { return _Format; }
            set { _Format = value; }
        }
        
        /// <summary>
        /// Chooses the conversion factor and GSI unit before the base walk so every segment written
        /// afterwards uses them. Metric input is scaled to metres and imperial input to feet, which
        /// NumericGSI writes in millimetre and 1/1000 ft words; any other unit keeps the previous
        /// factor and unit.
        /// </summary>
        public override void Export(XmlGeometryCollection geometryCollection, Units.LinearUnit units)
        {
            switch (units)
            {
                case Units.LinearUnit.Meter: 
                case Units.LinearUnit.Centimeter: 
                case Units.LinearUnit.Millimeter: 
                case Units.LinearUnit.Data:
                    _ConversionFactor = Units.GetFactor(units, Units.LinearUnit.Meter);
                    _Units = NumericGSI.Unit.Meter_mm;
                    break;
                case Units.LinearUnit.Foot:
                case Units.LinearUnit.Inch:
                case Units.LinearUnit.Irish_Yard:
                case Units.LinearUnit.Clarkes_Link:
                    _ConversionFactor = Units.GetFactor(units, Units.LinearUnit.Foot);
                    _Units = NumericGSI.Unit.Foot;
                    break;
                default:
                    break;
            }
            base.Export(geometryCollection, units);
        }


        protected override void onAlignment(XmlAlignment alignment)
        {
            // Writers left from the previous alignment are closed before new ones are opened for
            // this one.
            if (_HzWriter != null)
                _HzWriter.Close();
            if (_VtWriter != null)
                _VtWriter.Close();
            _HzWriter = _VtWriter = null;
            _AlignmentName = alignment.Name;
            // Each alignment counts its own segment lines and numbers its own continuation files.
            _SegmentCount = _HzFilesCount = 0;
            // Files are named after the alignment, so an alignment called A1 yields ALNA1.gsi and
            // PRFA1.gsi. When there is no geometry or profile, or CreateText returns null, the
            // writer stays null and the handlers write nothing.
            if (alignment.CoordGeomCollection.Count > 0)
            {
                string path = string.Format("{0}{1}.gsi", HzPrefixFile, _AlignmentName);
                _HzWriter = Files.CreateText(path);
                WriteHzHeader(alignment.Name);
            }
            if (!IsCanceled && alignment.ProfileCollection.Count > 0)
            {
                string path = string.Format("{0}{1}.gsi", VtPrefixFile, _AlignmentName);
                _VtWriter = Files.CreateText(path);
                WriteVtHeader(alignment.Name);
            }
            try
            {
                // The finally closes both files even when a handler throws, as onSpiral does for
                // non-clothoid spirals.
                base.onAlignment(alignment);
            }
            finally
            {
                if (_HzWriter != null)
                    _HzWriter.Close();
                if (_VtWriter != null)
                    _VtWriter.Close();
            }
        }

        protected override void onAlignmentEnd(XmlAlignment alignment)
        {
            base.onAlignmentEnd(alignment);
            if (_HzWriter == null)
                return;
            // The running station has already moved past the last element here, hence walked is
            // true.
            WriteLastPoint(true);
        }

        protected override void onLine(XmlLine xmlLine)
        {
            base.onLine(xmlLine);
            if (_HzWriter == null)
                return;
            Point3D startPoint = xmlLine.Geometry.PointStart;
            // An element without its own start station takes the running station of the base walk.
            double station = double.IsNaN(xmlLine.StaStart) ? StaStart : xmlLine.StaStart;
            HzSegment segment = new HzSegment(_Units, Convert(station), Convert(startPoint.X), Convert(startPoint.Y));
            _HzWriter.WriteLine(segment.ToString(_Format));
            OnSegmentRead();
        }

        protected override void onCurve(XmlCurve xmlCurve)
        {
            base.onCurve(xmlCurve);
            if (_HzWriter == null)
                return;
            Point3D startPoint = xmlCurve.Geometry.PointStart;
            double station = double.IsNaN(xmlCurve.StaStart) ? StaStart : xmlCurve.StaStart;
            HzSegment segment = new HzSegment(_Units, Convert(station), Convert(startPoint.X), Convert(startPoint.Y), Convert(xmlCurve.Geometry.Radius));
            // Counterclockwise curves are written with a negative radius, so 250 becomes -250.
            if (!xmlCurve.Geometry.IsClockwise)
                segment.Radius1 *= -1;
            _HzWriter.WriteLine(segment.ToString(_Format));
            OnSegmentRead();
            // A curve turning through more than half a circle is split into two CURVE lines. For a
            // curve at station 100 with length 400, the second line starts at station 300 at the
            // arc's midpoint, and each line counts toward the file limit.
            if (xmlCurve.Geometry.AngleCentral > Math.PI)
            {
                double stepLen = xmlCurve.Geometry.Length / 2;
                station += stepLen;
                startPoint = xmlCurve.Geometry.ComputePointAlong(stepLen);
                segment = new HzSegment(_Units, Convert(station), Convert(startPoint.X), Convert(startPoint.Y), Convert(xmlCurve.Geometry.Radius));
                if (!xmlCurve.Geometry.IsClockwise)
                    segment.Radius1 *= -1;
                _HzWriter.WriteLine(segment.ToString(_Format));
                OnSegmentRead();
            }
        }
        
        protected override void onSpiral(XmlSpiral xmlSpiral)
        {
            base.onSpiral(xmlSpiral);
            if (_HzWriter == null)
                return;
            // Only clothoids can be written; any other spiral kind stops the export with an
            // exception naming the spiral type.
            if (xmlSpiral.SpiType != XmlSpiral.SpiralType.Clothoid)
            {
                NoConvertibleGeometryException exception = new NoConvertibleGeometryException();
                exception.Geometry = xmlSpiral.SpiType.ToString();
                exception.Data.Add(NoConvertibleGeometryException.DataKey.DesignElement, NoConvertibleGeometryException.ElementDataValue.CoordGeom);
                throw exception;
            }
            Point3D startPoint = xmlSpiral.Geometry.PointStart;
            Clothoid spiral = xmlSpiral.GetGeometry() as Clothoid;
            HzSegment segment;
            double station = double.IsNaN(xmlSpiral.StaStart) ? StaStart : xmlSpiral.StaStart;
            // Two finite radii mean a transition between curves. The two-radius constructor picks
            // CURVEIN when the start radius is larger and throws if both radii are equal.
            if (!double.IsPositiveInfinity(spiral.RadiusStart) && !double.IsPositiveInfinity(spiral.RadiusEnd))
            {
                segment = new HzSegment(_Units, Convert(station), 
                    Convert(startPoint.X), Convert(startPoint.Y), 
                    Convert(spiral.RadiusStart), Convert(spiral.RadiusEnd));
                if (!spiral.IsClockwise)
                {
                    segment.Radius1 *= -1;
                    segment.Radius2 *= -1;
                }
            }
            else
            {
                // One infinite radius means a spiral to or from a straight. An infinite start
                // radius gives SPIRIN and anything else gives SPIROUT, and the clothoid parameter
                // goes in Radius1 in place of a radius.
                segment = new HzSegment(_Units, Convert(station), Convert(startPoint.X), Convert(startPoint.Y));
                segment.Geometric = double.IsPositiveInfinity(spiral.RadiusStart) ? HzSegment.Element.SpiralIn : HzSegment.Element.SpiralOut;
                segment.Radius1 = Convert(spiral.Parameter);
                if (!spiral.IsClockwise)
                    segment.Radius1 *= -1;
            }
            _HzWriter.WriteLine(segment.ToString(_Format));
            OnSegmentRead();            
        }

        protected override void onIrregularLine(XmlIrregularLine xmlIrrLine)
        {
            base.onIrregularLine(xmlIrrLine);
            if (_HzWriter == null)
                return;
            MultipointLine geometry = xmlIrrLine.GetGeometry() as MultipointLine;
            double station = double.IsNaN(xmlIrrLine.StaStart) ? StaStart : xmlIrrLine.StaStart;
            // The first vertex line is not counted toward the file limit.
            HzSegment segment = new HzSegment(_Units, Convert(station), Convert(geometry[0].X), Convert(geometry[0].Y));
            _HzWriter.WriteLine(segment.ToString(_Format));
            // Only the vertices before the last one are written here, and each station adds the
            // distance from the previous vertex.
            for (int i = 1; i < geometry.List.Count - 1; i++)
            {
                station += geometry[i - 1].ClosestDistance(geometry[i], true);
                segment = new HzSegment(_Units, Convert(station), Convert(geometry[i].X), Convert(geometry[i].Y));
                _HzWriter.WriteLine(segment.ToString(_Format));
                _SegmentCount++;
                if (_SegmentCount >= HzSegmentPerFile)
                {
                    // At the limit the next vertex becomes the end-of-project point, so the
                    // follow-on file continues from there.
                    segment = new HzSegment(_Units, Convert(station + geometry[i].ClosestDistance(geometry[i + 1], true)), 
                        Convert(geometry[i + 1].X), Convert(geometry[i + 1].Y));
                    segment.Geometric = HzSegment.Element.EndOfProject;
                    _HzWriter.WriteLine(segment.ToString(_Format));
                    StartNewHzFile();
                }
            }
        }

        private void OnSegmentRead()
        {
            // At the limit, the file is ended with a point at the current element's end. It passes
            // false because the running station has not yet moved past this element.
            _SegmentCount++;
            if (_SegmentCount >= HzSegmentPerFile)
            {
                WriteLastPoint(false);
                StartNewHzFile();
            }
        }

        private void StartNewHzFile()
        {
            _HzWriter.Close();
            _HzFilesCount++;
            // The first follow-on file for alignment A1 is ALNA1_01.gsi.
            string path = string.Format("{0}{1}_{2:00}.gsi", HzPrefixFile, _AlignmentName, _HzFilesCount);
            _HzWriter = Files.CreateText(path);
            WriteHzHeader(_AlignmentName);
            // The counter is reset after the header, so header lines never count.
            _SegmentCount = 0;
        }

        /// <summary>
        /// Writes the end-of-project line at the end of the current element. walked tells if the
        /// base walk has already moved the running station past that element.
        /// </summary>
        private void WriteLastPoint(bool walked)
        {
            // Only a geometry exposing ISegment with an end point gets an end line; otherwise
            // nothing is written.
            ISegment segment = CurrentSegment.GetGeometry() as ISegment;
            if (segment != null)
            {
                Point3D endPoint = segment.PointEnd;
                if (endPoint != null)
                {
                    // The end station is the start station of the current element plus its length;
                    // without a station of its own, the running station at the element's end.
                    double station = !double.IsNaN(CurrentSegment.StaStart) ? CurrentSegment.StaStart + segment.Length
                        : walked ? StaStart : StaStart + segment.Length;
                    HzSegment hzSeg = new HzSegment(_Units, Convert(station), Convert(endPoint.X), Convert(endPoint.Y));
                    hzSeg.Geometric = HzSegment.Element.EndOfProject;
                    _HzWriter.WriteLine(hzSeg.ToString(_Format));
                }
            }
        }

        protected override void onProfAlign(XmlProfAlign profAlign)
        {
            // Profiles are never split across files; each profile segment becomes one line.
            if (_VtWriter == null)
                return;
            foreach (XmlProfAlign.Segment segment in profAlign)
            {
                // Kinds not matched below keep the Straight element set by this constructor.
                VtSegment vtSeg = new VtSegment(_Units, Convert(segment.Chainage), Convert(segment.Height));
                switch (segment.SegmentType)
                {
                    case XmlProfAlign.Segment.Kind.Line:
                        vtSeg.Geometric = VtSegment.Element.Straight;
                        break;
                    case XmlProfAlign.Segment.Kind.Parabola:
                        vtSeg.Geometric = VtSegment.Element.Parabola;
                        // Parabolas write their parameter in the radius word, while arcs write
                        // their radius.
                        vtSeg.Radius = Convert(segment.Parameter);
                        break;
                    case XmlProfAlign.Segment.Kind.CircularArc:
                        vtSeg.Geometric = VtSegment.Element.CircularCurve;
                        vtSeg.Radius = Convert(segment.Radius);
                        break;
                    case XmlProfAlign.Segment.Kind.EndOfProfile:
                        vtSeg.Geometric = VtSegment.Element.EndOfProject;
                        break;
                    default:
                        break;
                }
                _VtWriter.WriteLine(vtSeg.ToString(_Format));
            }
        }

        private double Convert(double value)
        {
            // With a factor of 0.5, for example, a station of 120 is written as 60.
            return value * _ConversionFactor;
        }

        /// <summary>
        /// In the header, WI 41 holds the alignment name, 42 the file type and 43 the point file
        /// type. The method returns false and writes nothing when the writer is null.
        /// </summary>
        private bool WriteHzHeader(string jobID)
        {
            if (_HzWriter != null)
            {
                LineGSI header = new LineGSI(BlockGSI.DataLeng.GSI16);
                header.Add(new TextGSI(41, jobID));
                header.Add(new TextGSI(42, HzFileType));
                header.Add(new TextGSI(43, PointFileType));
                _HzWriter.WriteLine(header.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the same header as WriteHzHeader, but with the vertical file type.
        /// </summary>
        private bool WriteVtHeader(string jobID)
        {
            if (_VtWriter != null)
            {
                LineGSI header = new LineGSI(BlockGSI.DataLeng.GSI16);
                header.Add(new TextGSI(41, jobID));
                header.Add(new TextGSI(42, VtFileType));
                header.Add(new TextGSI(43, PointFileType));
                _VtWriter.WriteLine(header.ToString());
                return true;
            }
            return false;
        }
    }
}
