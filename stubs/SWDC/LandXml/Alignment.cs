// Stand-in for the SWDC library: only the members that Formats uses. It holds a LandXML
// alignment built in code; it reads no LandXML file.
using System.Collections.Generic;
using SWDC.Geometry;

namespace SWDC.LandXml
{
    /// <summary>
    /// An element of a LandXML document.
    /// </summary>
    public class XmlGeometry
    {
        /// <summary>
        /// The geometry object behind this element, or null where there is none.
        /// </summary>
        public virtual object GetGeometry()
        {
            return null;
        }
    }

    /// <summary>
    /// The top-level elements of a LandXML document.
    /// </summary>
    public class XmlGeometryCollection : List<XmlGeometry>
    {
    }

    /// <summary>
    /// An alignment: its plan elements, profiles and cross sections.
    /// </summary>
    public class XmlAlignment : XmlGeometry
    {
        private string _Name;
        private bool _IsEnable = true, _IsVisible = true;
        private double _StaStart;
        private List<XmlCoordGeom> _CoordGeomCollection = new List<XmlCoordGeom>();
        private List<XmlProfile> _ProfileCollection = new List<XmlProfile>();
        private XmlCrossSects _CrossSects;

        public string Name { get { return _Name; } }
        public bool IsEnable { get { return _IsEnable; } set { _IsEnable = value; } }
        public bool IsVisible { get { return _IsVisible; } set { _IsVisible = value; } }
        public double StaStart { get { return _StaStart; } }
        public List<XmlCoordGeom> CoordGeomCollection { get { return _CoordGeomCollection; } }
        public List<XmlProfile> ProfileCollection { get { return _ProfileCollection; } }

        /// <summary>
        /// The cross sections, or null when the alignment has none.
        /// </summary>
        public XmlCrossSects CrossSects { get { return _CrossSects; } set { _CrossSects = value; } }

        public XmlAlignment(string name, double staStart)
        {
            _Name = name;
            _StaStart = staStart;
        }
    }

    /// <summary>
    /// The plan elements of an alignment, in order.
    /// </summary>
    public class XmlCoordGeom
    {
        private List<XmlGeometry> _GeometryCollection;

        public List<XmlGeometry> GeometryCollection { get { return _GeometryCollection; } }

        public XmlCoordGeom(params XmlGeometry[] geometries)
        {
            _GeometryCollection = new List<XmlGeometry>(geometries);
        }
    }

    /// <summary>
    /// A plan element.
    /// </summary>
    public abstract class XmlSegment : XmlGeometry
    {
        private double _StaStart = double.NaN;

        /// <summary>
        /// The station at the element's start, or double.NaN when it has none of its own.
        /// </summary>
        public double StaStart { get { return _StaStart; } set { _StaStart = value; } }
    }

    /// <summary>
    /// A plan element held as a geometry object.
    /// </summary>
    public abstract class XmlSegment<TGeometry> : XmlSegment where TGeometry : ISegment
    {
        private TGeometry _Geometry;

        public TGeometry Geometry { get { return _Geometry; } }

        protected XmlSegment(TGeometry geometry)
        {
            _Geometry = geometry;
        }

        public override object GetGeometry()
        {
            return _Geometry;
        }
    }

    public class XmlLine : XmlSegment<Line>
    {
        public XmlLine(Line geometry) : base(geometry) { }
    }

    public class XmlCurve : XmlSegment<CircularArc>
    {
        public XmlCurve(CircularArc geometry) : base(geometry) { }
    }

    /// <summary>
    /// A spiral, its geometry taken as a clothoid whatever its type.
    /// </summary>
    public class XmlSpiral : XmlSegment<Clothoid>
    {
        /// <summary>
        /// LandXML spiral types.
        /// </summary>
        public enum SpiralType { Clothoid, Biquadratic, Bloss, Cosine, Cubic, Sinusoid }

        private SpiralType _SpiType;

        public SpiralType SpiType { get { return _SpiType; } }

        public XmlSpiral(Clothoid geometry, SpiralType spiType) : base(geometry)
        {
            _SpiType = spiType;
        }
    }

    public class XmlIrregularLine : XmlSegment<MultipointLine>
    {
        public XmlIrregularLine(MultipointLine geometry) : base(geometry) { }
    }
}
