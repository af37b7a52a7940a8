using System;
using System.Collections.Generic;
using SWDC.LandXml;

namespace Formats.Multipiste
{
    /// <summary>
    /// Regroups cross sections by layer: for each layer name, the chainages that have that layer,
    /// in chainage order, each with its vertices sorted from the left to the right.
    /// </summary>
    public class CrossSectionLayers
    {
        #region Fields
        /// <summary>
        /// Vertices closer to the axis than this are centre vertices.
        /// </summary>
        private const double    CenterTolerance = 0.0001;

        private Dictionary<string, LayerInfo>   _LayerCollection = new Dictionary<string, LayerInfo>();
        #endregion

        #region Properties
        /// <summary>
        /// One <see cref="LayerInfo" /> per layer name, keyed by that name.
        /// </summary>
        public Dictionary<string, LayerInfo> LayerCollection
        {
            get { return _LayerCollection; }
        }
        #endregion

        #region Constructors
        public CrossSectionLayers(XmlCrossSects crossSections)
        {
            foreach (CrChainage crChainage in crossSections.ChainageCollection)
            {
                foreach (CrLayer crLayer in crChainage.CrLayerCollection)
                {
                    LayerInfo   layer;
                    if (!_LayerCollection.TryGetValue(crLayer.Name, out layer))
                    {
                        layer = new LayerInfo();
                        _LayerCollection.Add(crLayer.Name, layer);
                    }
                    layer.Add(new ChainageInfo(crChainage.Chainage, crLayer));
                }
            }

            foreach (LayerInfo layer in _LayerCollection.Values)
                layer.Sort((a, b) => a.Chainage.CompareTo(b.Chainage));
        }
        #endregion

        #region Nested types
        /// <summary>
        /// The chainages of one layer, in chainage order.
        /// </summary>
        public class LayerInfo : List<ChainageInfo>
        {
        }

        /// <summary>
        /// One layer at one chainage: its vertices by offset, the left ones (outermost first), then
        /// the centre ones, then the right ones.
        /// </summary>
        public class ChainageInfo
        {
            private double          _Chainage;
            private List<CrVertex>  _CrVertexCollection = new List<CrVertex>();
            private int             _LeftCount, _CenterCount, _RightCount;

            public double Chainage { get { return _Chainage; } }
            public List<CrVertex> CrVertexCollection { get { return _CrVertexCollection; } }
            public int LeftCount { get { return _LeftCount; } }
            public int CenterCount { get { return _CenterCount; } }
            public int RightCount { get { return _RightCount; } }

            public ChainageInfo(double chainage, CrLayer crLayer)
            {
                _Chainage = chainage;
                foreach (SWDC.LandXml.CrVertex vertex in crLayer.CrVertexCollection)
                {
                    _CrVertexCollection.Add(new CrVertex(vertex.Offset, vertex.Height));
                    if (vertex.Offset < -CenterTolerance)
                        ++_LeftCount;
                    else if (vertex.Offset > CenterTolerance)
                        ++_RightCount;
                    else
                        ++_CenterCount;
                }
                _CrVertexCollection.Sort((a, b) => a.Offset.CompareTo(b.Offset));
            }
        }

        /// <summary>
        /// A vertex of a layer at one chainage.
        /// </summary>
        public class CrVertex : SWDC.LandXml.CrVertex
        {
            public CrVertex(double offset, double height)
                : base(offset, height)
            {
            }
        }
        #endregion
    }
}
