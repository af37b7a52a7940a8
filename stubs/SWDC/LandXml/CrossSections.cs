// Stand-in for the SWDC library: only the members that Formats uses.
using System.Collections.Generic;

namespace SWDC.LandXml
{
    /// <summary>
    /// The cross sections of an alignment.
    /// </summary>
    public class XmlCrossSects
    {
        private List<CrChainage> _ChainageCollection;

        public List<CrChainage> ChainageCollection { get { return _ChainageCollection; } }

        public XmlCrossSects(params CrChainage[] chainages)
        {
            _ChainageCollection = new List<CrChainage>(chainages);
        }
    }

    /// <summary>
    /// The cross section at one chainage, one layer a surface.
    /// </summary>
    public class CrChainage
    {
        private double _Chainage;
        private List<CrLayer> _CrLayerCollection;

        public double Chainage { get { return _Chainage; } }
        public List<CrLayer> CrLayerCollection { get { return _CrLayerCollection; } }

        public CrChainage(double chainage, params CrLayer[] layers)
        {
            _Chainage = chainage;
            _CrLayerCollection = new List<CrLayer>(layers);
        }

        /// <summary>
        /// The layer of that name, or null when this chainage has none.
        /// </summary>
        public CrLayer GetLayer(string name)
        {
            return _CrLayerCollection.Find(layer => layer.Name == name);
        }
    }

    /// <summary>
    /// A surface of a cross section, its vertices in offset order.
    /// </summary>
    public class CrLayer
    {
        private string _Name;
        private List<CrVertex> _CrVertexCollection;

        public string Name { get { return _Name; } }
        public List<CrVertex> CrVertexCollection { get { return _CrVertexCollection; } }

        public CrLayer(string name, params CrVertex[] vertices)
        {
            _Name = name;
            _CrVertexCollection = new List<CrVertex>(vertices);
        }
    }

    /// <summary>
    /// A point of a cross section: its offset from the axis (negative to the left) and its height.
    /// </summary>
    public class CrVertex
    {
        private double _Offset, _Height;

        public double Offset { get { return _Offset; } }
        public double Height { get { return _Height; } }

        public CrVertex(double offset, double height)
        {
            _Offset = offset;
            _Height = height;
        }
    }
}
