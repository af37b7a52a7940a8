/*
 * Writes LandXML alignments as Multipiste text files: for each alignment, a .PTC file of
 * horizontal elements when it has coordinate geometry, a .LON file of profile elements when it has
 * profiles, and one .PRO file per cross-section layer. The base exporter walks the geometry and
 * calls the overridden on* hooks, while onAlignment opens the files before that walk and closes
 * them after it. Horizontal records are held one step behind. Each element's record is built with
 * a length placeholder and is written only when the next element's start chainage, or the end of
 * the alignment, fixes its length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using SWDC;
using SWDC.Geometry;
using SWDC.LandXml;

namespace Formats.Multipiste
{
    public class Exporter : LandXmlExporter
    {
        #region Fields
        private TextWriter  _HzWriter;
        private TextWriter  _VtWriter;
        private TextWriter  _CrWriter;
        private XmlProfAlign    _ProfAlign;
        /// <summary>
        /// Multiplier applied by Convert. It stays 1 until Export sets it.
        /// </summary>
        private double      _ConversionFactor = 1;
        /// <summary>
        /// The horizontal record being held, still carrying LengthMark in place of its length.
        /// Empty means no record is held.
        /// </summary>
        private string      _Line = string.Empty;
        /// <summary>
        /// Start chainage of the held record. NaN means nothing has started yet, so
        /// WriteLastHzElement writes nothing.
        /// </summary>
        private double      _LastChainage = double.NaN;
        private string      _AlignmentName = string.Empty;

        /// <summary>
        /// Placeholder put in the L field of a held record and replaced by WriteLastHzElement once
        /// the length is known.
        /// </summary>
        private const string    LengthMark = "%L%";
        #endregion

        #region Overriden methods
        public override void Export(XmlGeometryCollection geometryCollection, Units.LinearUnit units)
        {
            // Factor from the chosen unit into metres. It must be set before base.Export walks the
            // geometry, because every length passes through Convert.
            _ConversionFactor = Units.GetFactor(units, Units.LinearUnit.Meter);

            base.Export(geometryCollection, units);
        }
        protected override void onAlignment(XmlAlignment alignment)
        {
            // Kept for the .PRO file names built in onCrossSects.
            _AlignmentName = alignment.Name;
            // Cleared so that cross sections are not measured against the previous alignment's
            // profile.
            _ProfAlign = null;

            // Writers that are still open are closed before new ones are assigned.
            if (_HzWriter != null)
                _HzWriter.Close();
            if (_VtWriter != null)
                _VtWriter.Close();

            if (alignment.CoordGeomCollection.Count > 0)
            {
                string  fileName = string.Format("{0}.PTC", alignment.Name);
                _HzWriter = Files.CreateText(fileName);
            }

            if (!IsCanceled && alignment.ProfileCollection.Count > 0)
            {
                string  fileName = string.Format("{0}.LON", alignment.Name);
                _VtWriter = Files.CreateText(fileName);
            }

            // The finally block closes the files and clears the held element even when an element
            // is refused.
            try
            {
                // The base walk calls the element hooks below, and each one flushes the previous
                // held record.
                base.onAlignment(alignment);

                // The last element has no successor to give its end chainage, so it is taken as
                // its start chainage plus the length of CurrentSegment's geometry. Nothing is
                // written if that geometry is not an ISegment.
                if (!string.IsNullOrEmpty(_Line))
                {
                    XmlSegment  current = CurrentSegment;
                    if (current != null)
                    {
                        ISegment  segment = current.GetGeometry() as ISegment;
                        if (segment != null)
                        {
                            double  chainage = _LastChainage + segment.Length;
                            WriteLastHzElement(chainage);
                        }
                    }
                }
            }
            finally
            {
                // State is reset so that a held record or chainage cannot leak into the next
                // alignment.
                _Line = string.Empty;
                _LastChainage = double.NaN;

                if (_HzWriter != null)
                {
                    _HzWriter.Close();
                    _HzWriter = null;
                }
                if (_VtWriter != null)
                {
                    _VtWriter.Close();
                    _VtWriter = null;
                }
                if (_CrWriter != null)
                {
                    _CrWriter.Close();
                    _CrWriter = null;
                }
            }
        }
        protected override void onLine(XmlLine xmlLine)
        {
            base.onLine(xmlLine);

            if (_HzWriter == null)
                return;

            Line    line = xmlLine.Geometry;

            Point3D start = line.PointStart;
            // Uses the element's own StaStart when it is set, otherwise the exporter's running
            // StaStart.
            double  chainage = double.IsNaN(xmlLine.StaStart) ? StaStart : xmlLine.StaStart;

            // This chainage ends the previous held record, so it must be flushed before _Line is
            // overwritten.
            WriteLastHzElement(chainage);

            // The direction is the azimuth from start to end point, converted with RadToGra and
            // not with Convert, since it is an angle.
            _Line = string.Format(NumberFormatInfo.InvariantInfo, HzLineFormat, Convert(chainage), LengthMark,
                                                Convert(start.X), Convert(start.Y), Units.RadToGra(line.PointStart.AzimutTo(line.PointEnd)));
        }
        protected override void onCurve(XmlCurve xmlCurve)
        {
            base.onCurve(xmlCurve);

            if (_HzWriter == null)
                return;

            CircularArc arc = xmlCurve.Geometry;

            Point3D start = arc.PointStart;
            double  chainage = double.IsNaN(xmlCurve.StaStart) ? StaStart : xmlCurve.StaStart;
            // Direction of the tangent at the start of the arc.
            double  direction = arc.CalcDirectionAtDist(0);

            WriteLastHzElement(chainage);

            // The radius is signed: a clockwise arc of radius 250 with factor 1 gives R=-250.0000,
            // and an anticlockwise one gives R=250.0000.
            _Line = string.Format(NumberFormatInfo.InvariantInfo, HzCurveFormat, Convert(chainage), LengthMark,
                                           Convert(start.X), Convert(start.Y), Units.RadToGra(direction),
                                           Convert((arc.IsClockwise ? -1.0 : 1.0) * arc.Radius));
        }
        protected override void onSpiral(XmlSpiral xmlSpiral)
        {
            base.onSpiral(xmlSpiral);

            if (_HzWriter == null)
                return;

            // Only clothoids have a Multipiste record. Other spiral types raise
            // NoConvertibleGeometryException, tagged as coming from the coordinate geometry.
            if (xmlSpiral.SpiType != XmlSpiral.SpiralType.Clothoid)
            {
                NoConvertibleGeometryException  e = new NoConvertibleGeometryException();
                e.Geometry = xmlSpiral.SpiType.ToString();
                e.Data.Add(NoConvertibleGeometryException.DataKey.DesignElement, NoConvertibleGeometryException.ElementDataValue.CoordGeom);
                throw e;
            }

            Clothoid clothoid = xmlSpiral.GetGeometry() as Clothoid;

            Point3D start = clothoid.PointStart;
            double  chainage = double.IsNaN(xmlSpiral.StaStart) ? StaStart : xmlSpiral.StaStart;
            double  direction = clothoid.CalcDirectionAtDist(0);
            // An infinite start radius, which is the straight end of the spiral, is written as 0.
            // The sign follows the same clockwise-negative rule as arcs.
            double  radius = (clothoid.IsClockwise ? -1.0 : 1.0) * Convert(double.IsPositiveInfinity(clothoid.RadiusStart) ? 0 : clothoid.RadiusStart);
            // A is negative when the radius decreases along the spiral, and the sign is flipped
            // again for an anticlockwise turn.
            double  parameter = (clothoid.RadiusEnd < clothoid.RadiusStart ? -1.0 : 1.0) * Convert(clothoid.Parameter)
                                * (clothoid.IsClockwise ? 1.0 : -1.0);

            WriteLastHzElement(chainage);

            _Line = string.Format(NumberFormatInfo.InvariantInfo, HzClothoidFormat, Convert(chainage), LengthMark,
                                           Convert(start.X), Convert(start.Y), Units.RadToGra(direction), radius, parameter);
        }
        protected override void onIrregularLine(XmlIrregularLine xmlIrrLine)
        {
            base.onIrregularLine(xmlIrrLine);

            if (_HzWriter == null)
                return;

            MultipointLine  line = xmlIrrLine.GetGeometry() as MultipointLine;
            // The start chainage of the first chord, which then advances by each chord's length.
            double  chainage = double.IsNaN(xmlIrrLine.StaStart) ? StaStart : xmlIrrLine.StaStart;

            // The held element ends where the irregular line starts, and nothing stays held after it.
            WriteLastHzElement(chainage);
            _Line = string.Empty;
            _LastChainage = double.NaN;

            // Writes one straight D record per pair of consecutive points, so n points give n−1
            // records. The lengths are known at once, so nothing is held.
            for (int i = 0; i < line.List.Count - 1; ++i)
            {
                // Each chord's length is the value returned by ClosestDistance between the two
                // points, and it also advances the chainage.
                double  length = line[i].ClosestDistance(line[i + 1], true);
                string  text = string.Format(NumberFormatInfo.InvariantInfo, HzLineFormat, Convert(chainage), Convert(length).ToString("F4", NumberFormatInfo.InvariantInfo),
                                                    Convert(line[i].X), Convert(line[i].Y), Units.RadToGra(line[i].AzimutTo(line[i + 1])));
                _HzWriter.WriteLine(text);

                chainage += length;
            }
        }

        protected override void onProfAlign(XmlProfAlign profAlign)
        {
            // Kept for WriteChainage, which needs profile heights when cross sections are
            // processed, even when no .LON file could be created.
            _ProfAlign = profAlign;

            if (_VtWriter == null)
                return;

            foreach (XmlProfAlign.Segment   segment in profAlign)
            {
                string  line = string.Empty;
                switch (segment.SegmentType)
                {
                    case XmlProfAlign.Segment.Kind.Line:
                        // Slopes are stored as ratios and written as percent, so 0.025 becomes
                        // P=2.5000. They are not passed through Convert.
                        line = string.Format(NumberFormatInfo.InvariantInfo, VtLineFormat, Convert(segment.Chainage), Convert(segment.Length), Convert(segment.Height), segment.Slope * 100);
                        break;

                    case XmlProfAlign.Segment.Kind.Parabola:
                        {
                            double  chainage = Convert(segment.Chainage);
                            double  height = Convert(segment.Height);
                            double  parameter = Convert(segment.Parameter);

                            // SJ and ZJ locate the parabola's vertex, the point where the slope is
                            // zero. For example, chainage 100, slope 0.02 and parameter 1000 give
                            // SJ = 80 and ZJ = height − 0.2.
                            line = string.Format(NumberFormatInfo.InvariantInfo, VtParabolaFormat, chainage, Convert(segment.Length),
                                        height, segment.Slope * 100, parameter, chainage - parameter * segment.Slope, height - parameter * 0.5 * segment.Slope * segment.Slope);
                        }
                        break;

                    // Circular vertical curves have no record in this format and stop the export
                    // with NoConvertibleGeometryException.
                    case XmlProfAlign.Segment.Kind.CircularArc:
                        {
                            NoConvertibleGeometryException  e = new NoConvertibleGeometryException();
                            e.Geometry = XmlProfAlign.Segment.Kind.CircularArc.ToString();
                            throw e;
                        }

                    // Unknown segments leave line empty and are skipped.
                    case XmlProfAlign.Segment.Kind.Unknown:
                        break;
                }

                if (!string.IsNullOrEmpty(line))
                    _VtWriter.WriteLine(line);
            }
        }
        protected override void onCrossSects(XmlCrossSects crossSections)
        {
            // Groups the cross sections by layer. Each layer gets its own .PRO file.
            CrossSectionLayers  layers = new CrossSectionLayers(crossSections);
            foreach (KeyValuePair<string, CrossSectionLayers.LayerInfo> kvp in layers.LayerCollection)
            {
                CrossSectionLayers.LayerInfo  crLayer = kvp.Value;

                // WriteChainage adds two lines per chainage, left then right.
                List<string>    lines = new List<string>(crossSections.ChainageCollection.Count * 2);

                // Largest point counts on each side across the layer. Every line is later padded
                // to this count.
                int leftCountMax = 0, rightCountMax = 0;
                foreach (CrossSectionLayers.ChainageInfo chainage in crLayer)
                {
                    int leftCount, rightCount;
                    WriteChainage(chainage, lines, out leftCount, out rightCount);

                    leftCountMax = Math.Max(leftCountMax, leftCount);
                    rightCountMax = Math.Max(rightCountMax, rightCount);
                }

                // The file name is the alignment name followed by the upper-cased layer key, so
                // alignment "AX1" and layer "top" give "AX1TOP.PRO".
                _CrWriter = Files.CreateText(_AlignmentName + kvp.Key.ToUpperInvariant() + ".PRO");
                // A null writer or a cancel returns from the whole method, so later layers are not
                // written.
                if (_CrWriter == null || IsCanceled)
                    return;

                for (int i = 0; i < lines.Count; ++i)
                {
                    double  lastPos = 0.0;
                    string  line = lines[i];

                    // Reads the point count from the trailing N= field, then removes that field so
                    // points can be appended.
                    int counter = int.Parse(line.Substring(line.LastIndexOf(";N=") + 3));
                    line = line.Remove(line.LastIndexOf(";N="));

                    // The header's own ";PMDEV" appears at index 10 for both side names, so an
                    // index above 17 can only be the last point's P field. Its slope is reused for
                    // the padding points.
                    int index = line.LastIndexOf(";P");
                    if (index > 17)
                    {
                        string[]    split = line.Substring(index + 1).Split('=');
                        lastPos = double.Parse(split[1], NumberFormatInfo.InvariantInfo);
                    }

                    // Even lines are left sides and odd lines are right sides, because of the
                    // order in which WriteChainage adds them.
                    int countMax = (i % 2 == 0) ? leftCountMax : rightCountMax;

                    StringBuilder   sb = new StringBuilder(line);
                    sb.Append(";");
                    ++counter;
                    // Pads the line with 0.001-long points that repeat the last slope. For
                    // example, with N=1, P1=2.5000 and a maximum of 3, it adds D2 and D3 with
                    // P=2.5000 and ends with N=3.
                    for (; counter <= countMax; ++counter)
                        sb.AppendFormat(NumberFormatInfo.InvariantInfo, CrPointFormat, counter, 0.001, lastPos);

                    sb.AppendFormat(CrCounterFormat, counter - 1);

                    _CrWriter.WriteLine(sb.ToString());
                }

                _CrWriter.Close();
            }
        }
        #endregion

        #region .hz file contents
        /// <summary>
        /// AO is the chainage, L the length, X and Y the start point, and G the direction. L has no
        /// numeric format because it first receives the LengthMark text, which is replaced later by
        /// a length already formatted as F4.
        /// </summary>
        private const string    HzBasicElmFormat = "AO={0:F4};L={1};X={2:F4};Y={3:F4};G={4:F4}";
        private const string    HzLineFormat = "D;" + HzBasicElmFormat;
        private const string    HzCurveFormat = "C;" + HzBasicElmFormat + ";R={5:F4}";
        private const string    HzClothoidFormat = "A;" + HzBasicElmFormat + ";R={5:F4};A={6:F4}";
        private const string    HzParabolaFormat = "B;" + HzBasicElmFormat + ";R={5:F4};A={6:F4};LR={7:F4}";

        /// <summary>
        /// Writes the held record with length = chainage − _LastChainage, then starts the next
        /// record at chainage. For example, a held record starting at 120 and flushed at 175.5 gets
        /// L=55.5000 with factor 1.
        /// </summary>
        private void WriteLastHzElement(double chainage)
        {
            if (_HzWriter == null)
                return;

            if (!double.IsNaN(_LastChainage))
            {
                double  length = chainage - _LastChainage;
                string  text = _Line.Replace(LengthMark, Convert(length).ToString("F4", NumberFormatInfo.InvariantInfo));
                _HzWriter.WriteLine(text);
            }

            _LastChainage = chainage;
        }
        #endregion

        #region .vt+.lon file contents
        /// <summary>
        /// S is the chainage, SL the length, Z the height, and P the slope in percent.
        /// </summary>
        private const string    VtBasicElmFormat = "S={0:F4};SL={1:F4};Z={2:F4};P={3:F4}";
        private const string    VtLineFormat = "D;" + VtBasicElmFormat;
        private const string    VtParabolaFormat = "P;" + VtBasicElmFormat + ";RP={4:F4};SJ={5:F4};ZJ={6:F4}";
        #endregion

        #region .pro file contents
        /// <summary>
        /// L is the side name and PMDEV the chainage. Point fields and the N= count follow.
        /// </summary>
        private const string    CrBasicElmFormat = "P;L={0};PMDEV={1:F4};TPC=non;";
        private const string    CrLeft = "GAUCHE";
        private const string    CrRight = "DROITE";
        /// <summary>
        /// D is the horizontal length from the previous point, and P is the slope in percent over
        /// that length.
        /// </summary>
        private const string    CrPointFormat = "D{0}={1:F4};P{0}={2:F4};";
        private const string    CrCounterFormat = "N={0}";

        /// <summary>
        /// Builds the left and right lines for one chainage. Each side starts at offset 0 and at
        /// the profile height, and every vertex becomes a length and slope relative to the previous
        /// one.
        /// </summary>
        private void WriteChainage(CrossSectionLayers.ChainageInfo chainage, IList<string> lines, out int countLeft, out int countRight)
        {
            double  layerHeight = LayerHeight(chainage);
            // Without a profile the slopes are measured from the layer's own height at the axis.
            double  profHeight = (_ProfAlign == null) ? layerHeight : _ProfAlign.GetHeightAtChainage(chainage.Chainage);

            bool    renewed = false;
            // The layer is treated as renewed when its height at the axis differs from the profile
            // by more than 0.002, or when it has at least two centre vertices. Each side then
            // starts with a 0.001-wide step to the layer height.
            if (Math.Abs(profHeight - layerHeight) > 0.002 || chainage.CenterCount >= 2)
                renewed = true;

            StringBuilder   sb = new StringBuilder();
            sb.AppendFormat(NumberFormatInfo.InvariantInfo, CrBasicElmFormat, CrLeft, Convert(chainage.Chainage));
            {
                countLeft = 0;
                double  lastOffset = 0.0;
                double  lastHeight = profHeight;

                if (chainage.LeftCount > 0)
                {
                    if (renewed)
                    {
                        // Without centre vertices the step goes to the layer height at the axis,
                        // otherwise to the first centre vertex.
                        double  height = (chainage.CenterCount == 0) ? layerHeight : chainage.CrVertexCollection[chainage.LeftCount].Height;
                        AddVertex(sb, -0.001, ref lastOffset, height, ref lastHeight, ref countLeft);
                    }

                    // Walks the left vertices from the highest index down to index 0.
                    for (int i = chainage.LeftCount - 1; i >= 0; --i)
                    {
                        CrossSectionLayers.CrVertex    crVertex = chainage.CrVertexCollection[i];
                        AddVertex(sb, crVertex.Offset, ref lastOffset, crVertex.Height, ref lastHeight, ref countLeft);
                    }
                }

                sb.AppendFormat(CrCounterFormat, countLeft);
                lines.Add(sb.ToString());
            }

            sb = new StringBuilder();
            sb.AppendFormat(NumberFormatInfo.InvariantInfo, CrBasicElmFormat, CrRight, Convert(chainage.Chainage));
            {
                countRight = 0;
                double  lastOffset = 0.0;
                double  lastHeight = profHeight;

                if (chainage.RightCount > 0)
                {
                    if (renewed)
                    {
                        // Index of the last centre vertex, clamped to 0 when the sum would be
                        // negative.
                        int     index = chainage.LeftCount + chainage.CenterCount - 1;
                        double  height = (chainage.CenterCount == 0) ? layerHeight : chainage.CrVertexCollection[(index >= 0) ? index : 0].Height;
                        AddVertex(sb, 0.001, ref lastOffset, height, ref lastHeight, ref countRight);
                    }

                    for (int i = chainage.LeftCount; i < chainage.CrVertexCollection.Count; ++i)
                    {
                        CrossSectionLayers.CrVertex    crVertex = chainage.CrVertexCollection[i];
                        // Vertices at offset 0.0001 or less, such as centre points, are skipped on
                        // the right side.
                        if (crVertex.Offset > 0.0001)
                            AddVertex(sb, crVertex.Offset, ref lastOffset, crVertex.Height, ref lastHeight, ref countRight);
                    }
                }

                sb.AppendFormat(CrCounterFormat, countRight);
                lines.Add(sb.ToString());
            }
        }
        /// <summary>
        /// Height of the layer at offset 0. With no vertices it is NaN. Otherwise it is taken from
        /// a vertex lying at zero offset, or from Interpolate at offset 0 between the vertices
        /// nearest the axis, or from the single vertex on a one-sided section. Any other
        /// combination leaves it NaN.
        /// </summary>
        private double LayerHeight(CrossSectionLayers.ChainageInfo chainage)
        {
            if (chainage.CrVertexCollection.Count == 0)
                return double.NaN;

            double  layerHeight = double.NaN;
            if (chainage.RightCount == 0 && chainage.CenterCount == 0)
            {
                // With left vertices only, the last two left vertices are passed to Interpolate,
                // and a single vertex gives its own height.
                if (chainage.LeftCount > 1)
                    layerHeight = Interpolate(0, chainage.CrVertexCollection[chainage.LeftCount - 2], chainage.CrVertexCollection[chainage.LeftCount - 1]);
                else
                    layerHeight = chainage.CrVertexCollection[0].Height;
            }
            else if (Math.Sign(chainage.CrVertexCollection[chainage.LeftCount].Offset) == 0)
                layerHeight = chainage.CrVertexCollection[chainage.LeftCount].Height;
            else if (chainage.LeftCount != 0 && chainage.RightCount != 0)
                layerHeight = Interpolate(0, chainage.CrVertexCollection[chainage.LeftCount - 1], chainage.CrVertexCollection[chainage.LeftCount]);
            else if (chainage.LeftCount == 0)
            {
                // With right vertices only, the first two vertices are used in the same way.
                if (chainage.RightCount > 1)
                    layerHeight = Interpolate(0, chainage.CrVertexCollection[0], chainage.CrVertexCollection[1]);
                else
                    layerHeight = chainage.CrVertexCollection[0].Height;
            }

            return layerHeight;
        }
        /// <summary>
        /// Appends one point and moves the running offset and height forward. Example: from offset
        /// 0 at height 100 to offset 3.5 at height 99.93, the length is 3.5 and the slope is 100 ×
        /// (−0.07) / 3.5 = −2.
        /// </summary>
        private void AddVertex(StringBuilder sb, double offset, ref double lastOffset, double height, ref double lastHeight, ref int counter)
        {
            double  length = Math.Abs(offset - lastOffset);
            // A gap under 0.001 is widened to 0.001 to avoid dividing by zero. A ±0.001 step
            // vertex that lands that close to the previous point is dropped instead.
            if (length < 0.001)
            {
                if (Math.Abs(offset) == 0.001)
                    return;
                length = 0.001;
            }

            // Height and offset share the input unit, so the slope needs no conversion. Only the
            // written length goes through Convert.
            double  slope = 100 * (height - lastHeight) / length;
            lastOffset = offset;
            lastHeight = height;

            ++counter;
            sb.AppendFormat(NumberFormatInfo.InvariantInfo, CrPointFormat, counter, Convert(length), slope);
        }
        #endregion

        /// <summary>
        /// Converts a length from the input's unit into metres. It is not applied to slopes or angles.
        /// </summary>
        private double  Convert(double value)
        {
            return value * _ConversionFactor;
        }
    }
}
