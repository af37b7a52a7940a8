// Stand-in for the SWDC library: only the members that Formats uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SWDC.LandXml
{
    /// <summary>
    /// The profiles of an alignment.
    /// </summary>
    public class XmlProfile
    {
        private List<XmlProfAlign> _ProfAlignCollection;

        public List<XmlProfAlign> ProfAlignCollection { get { return _ProfAlignCollection; } }

        public XmlProfile(params XmlProfAlign[] profAligns)
        {
            _ProfAlignCollection = new List<XmlProfAlign>(profAligns);
        }
    }

    /// <summary>
    /// A vertical intersection point with no curve.
    /// </summary>
    public class XmlPVI
    {
        private double _Station, _Elevation;

        public double Station { get { return _Station; } }
        public double Elevation { get { return _Elevation; } }

        public XmlPVI(double station, double elevation)
        {
            _Station = station;
            _Elevation = elevation;
        }

        /// <summary>
        /// The length of the curve centred on this point between the two grades.
        /// </summary>
        internal virtual double CurveLength(double gradeIn, double gradeOut)
        {
            return 0;
        }

        internal virtual XmlProfAlign.Segment.Kind CurveKind { get { return XmlProfAlign.Segment.Kind.Unknown; } }
    }

    /// <summary>
    /// A symmetric parabolic vertical curve of the given length.
    /// </summary>
    public class XmlParaCurve : XmlPVI
    {
        private double _Length;

        public XmlParaCurve(double station, double elevation, double length) : base(station, elevation)
        {
            _Length = length;
        }

        internal override double CurveLength(double gradeIn, double gradeOut)
        {
            return _Length;
        }

        internal override XmlProfAlign.Segment.Kind CurveKind { get { return XmlProfAlign.Segment.Kind.Parabola; } }
    }

    /// <summary>
    /// A circular vertical curve of the given radius.
    /// </summary>
    public class XmlCircCurve : XmlPVI
    {
        private double _Radius;

        public double Radius { get { return _Radius; } }

        public XmlCircCurve(double station, double elevation, double radius) : base(station, elevation)
        {
            _Radius = radius;
        }

        internal override double CurveLength(double gradeIn, double gradeOut)
        {
            return _Radius * Math.Abs(gradeOut - gradeIn);
        }

        internal override XmlProfAlign.Segment.Kind CurveKind { get { return XmlProfAlign.Segment.Kind.CircularArc; } }
    }

    /// <summary>
    /// A profile given by its PVIs; it enumerates its segments in chainage order.
    /// </summary>
    public class XmlProfAlign : IEnumerable<XmlProfAlign.Segment>
    {
        private List<XmlPVI> _PviCollection;

        public List<XmlPVI> PviCollection { get { return _PviCollection; } }

        public XmlProfAlign(params XmlPVI[] pvis)
        {
            _PviCollection = new List<XmlPVI>(pvis);
        }

        /// <summary>
        /// The height on the profile at <paramref name="chainage" />; before the first PVI or after
        /// the last one the end grades go on.
        /// </summary>
        public double GetHeightAtChainage(double chainage)
        {
            List<Segment> segments = GetSegments();
            if (segments.Count == 0)
                return double.NaN;
            Segment segment = segments[0];
            foreach (Segment s in segments)
                if (s.Chainage <= chainage)
                    segment = s;
            double d = chainage - segment.Chainage;
            double height = segment.Height + segment.Slope * d;
            // A circular curve is taken as the parabola of the same length, as vertical curves are
            // flat enough for the two to agree.
            if (segment.SegmentType == Segment.Kind.Parabola || segment.SegmentType == Segment.Kind.CircularArc)
                height += d * d / (2 * segment.Parameter);
            return height;
        }

        public IEnumerator<Segment> GetEnumerator()
        {
            return GetSegments().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A line for each tangent piece, a curve centred on each inner PVI that has one, and an
        /// end of profile at the last PVI.
        /// </summary>
        private List<Segment> GetSegments()
        {
            List<Segment> segments = new List<Segment>();
            if (_PviCollection.Count == 0)
                return segments;
            double chainage = _PviCollection[0].Station, height = _PviCollection[0].Elevation, grade = 0;
            for (int i = 1; i < _PviCollection.Count; i++)
            {
                XmlPVI pvi = _PviCollection[i];
                grade = (pvi.Elevation - _PviCollection[i - 1].Elevation) / (pvi.Station - _PviCollection[i - 1].Station);
                bool inner = i < _PviCollection.Count - 1;
                double gradeOut = inner ? (_PviCollection[i + 1].Elevation - pvi.Elevation) / (_PviCollection[i + 1].Station - pvi.Station) : grade;
                double length = inner ? pvi.CurveLength(grade, gradeOut) : 0;
                double curveStart = pvi.Station - length / 2;
                if (curveStart > chainage)
                    segments.Add(new Segment(Segment.Kind.Line, chainage, height, grade, curveStart - chainage));
                if (length > 0)
                {
                    Segment curve = new Segment(pvi.CurveKind, curveStart, pvi.Elevation - grade * length / 2, grade, length);
                    curve._Parameter = length / (gradeOut - grade);
                    if (pvi is XmlCircCurve)
                        curve._Radius = ((XmlCircCurve)pvi).Radius;
                    segments.Add(curve);
                }
                chainage = pvi.Station + length / 2;
                height = pvi.Elevation + gradeOut * length / 2;
            }
            segments.Add(new Segment(Segment.Kind.EndOfProfile, chainage, height, grade, 0));
            return segments;
        }

        /// <summary>
        /// A piece of the profile, described at its start.
        /// </summary>
        public class Segment
        {
            public enum Kind { Unknown, Line, Parabola, CircularArc, EndOfProfile }

            private Kind _SegmentType;
            private double _Chainage, _Height, _Slope, _Length;
            internal double _Parameter, _Radius;

            public Kind SegmentType { get { return _SegmentType; } }
            public double Chainage { get { return _Chainage; } }
            public double Height { get { return _Height; } }

            /// <summary>
            /// The grade at the start, as a fraction.
            /// </summary>
            public double Slope { get { return _Slope; } }
            public double Length { get { return _Length; } }

            /// <summary>
            /// Length / (grade out − grade in) of a curve: its vertex lies at Chainage − Parameter · Slope.
            /// </summary>
            public double Parameter { get { return _Parameter; } }

            /// <summary>
            /// The radius of a circular curve.
            /// </summary>
            public double Radius { get { return _Radius; } }

            internal Segment(Kind segmentType, double chainage, double height, double slope, double length)
            {
                _SegmentType = segmentType;
                _Chainage = chainage;
                _Height = height;
                _Slope = slope;
                _Length = length;
            }
        }
    }
}
