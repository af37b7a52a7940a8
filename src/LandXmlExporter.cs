using System;
using System.Collections.ObjectModel;
using SWDC;
using SWDC.Geometry;
using SWDC.LandXml;

namespace Formats
{
   /// <summary>
   ///   A generic exporter for LandXml files.
   /// </summary>
   public abstract class LandXmlExporter
   {
      #region Private Fields

      /// <summary>
      ///   A <see cref="FileHelper" /> used to create files and folders.
      /// </summary>
      private FileHelper _Files = new FileHelper();

      /// <summary>
      ///   Tells if this exporter was canceled waiting of the current element to finish it's export.
      /// </summary>
      private bool _IsCanceled;

      /// <summary>
      ///   The count of geomtries to export.
      /// </summary>
      private int _GeometryCount;

      /// <summary>
      ///   The count of geometries already exported.
      /// </summary>
      private int _GeometriesRead;

      /// <summary>
      ///   The <see cref="XmlSegment" /> that is being processed.
      /// </summary>
      private XmlSegment _CurrentSegment;

      /// <summary>
      ///   The station for the beginning of the current geometry being processed.
      /// </summary>
      private double _StaStart;

      #endregion

      #region Public Properties

      /// <summary>
      ///   The folder for the exported files.
      /// </summary>
      /// <remarks>
      ///   This folder will be chosen instead of the one in LandXml file.
      ///   If left null, the exporter will use the folder defined in the LandXml file.
      /// </remarks>
      public string Folder { get { return _Files.Folder; } set { _Files.Folder = value; } }

      /// <summary>
      ///   The list of output files created during the last export.
      /// </summary>
      public ReadOnlyCollection<string> FileCollection { get { return _Files.FilesCreated; } }

      /// <summary>
      ///   Tells if the export was canceled.
      /// </summary>
      public bool IsCanceled { get { return _IsCanceled; } }

      /// <summary>
      ///   Represents the number of geometries to export.
      /// </summary>
      public int GeometryCount { get { return _GeometryCount; } }

      /// <summary>
      ///   Represents the number of geometries read during an export process.
      /// </summary>
      public int GeometriesRead { get { return _GeometriesRead; } }

      #endregion

      #region Protected Properties

      /// <summary>
      ///   Access the exporter's file helper.
      /// </summary>
      protected FileHelper Files { get { return _Files; } }

      /// <summary>
      ///   Access the <see cref="XmlSegment" /> that is being processed.
      /// </summary>
      protected XmlSegment CurrentSegment { get { return _CurrentSegment; } }

      /// <summary>
      ///   Access the station for the beginning of the current geometry being processed.
      /// </summary>
      protected double StaStart { get { return _StaStart; } }

      #endregion

      #region Public Methods

      /// <summary>
      ///   Exports the given geometry to the format supported by the specific exporter version.
      /// </summary>
      /// <param name="geometryCollection">
      ///   The geometry to be exported.
      /// </param>
      public virtual void Export(XmlGeometryCollection geometryCollection, Units.LinearUnit units)
      {
         // Sets the total before the loop so progress listeners can compare GeometriesRead against
         // it from the first GeometryProcessed event on.
         _GeometryCount = geometryCollection.Count;
         _GeometriesRead = 0;
         // A cancel stops only the export it was called in.
         _IsCanceled = false;

         // Visits each top-level geometry once, in collection order; an empty collection raises no
         // GeometryProcessed event.
         foreach (XmlGeometry geometry in geometryCollection)
         {
            // Cancel only takes effect between geometries, so the one being exported when Cancel
            // is called runs to the end first.
            if (_IsCanceled)
               break;

            // Only alignments that are both enabled and visible are exported; any other geometry
            // is skipped but still counted as processed below.
            XmlAlignment alignment = geometry as XmlAlignment;
            if (alignment != null && alignment.IsEnable && alignment.IsVisible)
               onAlignment(alignment);

            // Raised for every geometry, exported or not, so GeometriesRead reaches GeometryCount
            // when no cancel happens.
            OnGeometryProcessed();
         }
      }

      /// <summary>
      ///   Cancel this exporter, waiting for the current element to finish it's export.
      /// </summary>
      public void Cancel()
      {
         // Only sets a flag; the export loop and onAlignment read it at their next check, and
         // the next Export clears it.
         _IsCanceled = true;
      }

      #endregion

      #region Protected Methods

      /// <summary>
      ///   User defined procedure executed during the export procedure whenever an <see cref="XmlAlignment" /> is found.
      /// </summary>
      /// <param name="alignment">
      ///   The <see cref="XmlAlignment" /> found in the <see cref="XmlGeometryCollection" />.
      /// </param>
      protected virtual void onAlignment(XmlAlignment alignment)
      {
         // Checked again here because onAlignment can be reached outside the Export loop through
         // overrides calling base.
         if (_IsCanceled)
            return;

         // Seeds the running station that onCoordGeom advances by each segment length, so
         // horizontal elements with no station of their own still get one.
         _StaStart = alignment.StaStart;
         
         // Horizontal geometry runs before profiles and cross sections, so StaStart and
         // CurrentSegment hold their final values when onAlignmentEnd runs.
         foreach (XmlCoordGeom coordGeom in alignment.CoordGeomCollection)
            onCoordGeom(coordGeom);

         foreach (XmlProfile profile in alignment.ProfileCollection)
            onProfile(profile);

         if (alignment.CrossSects != null)
            onCrossSects(alignment.CrossSects);

         // onAlignmentEnd is skipped once cancelled, so a subclass never finalises an alignment
         // that stopped partway.
         if (!_IsCanceled)
            onAlignmentEnd(alignment);
      }

      /// <summary>
      /// User defined procedure whenever an alignment processing ended up.
      /// </summary>
      /// <param name="alignment">The alignment.</param>
      protected virtual void onAlignmentEnd(XmlAlignment alignment)
      {
       
      }

      /// <summary>
      ///   User defined procedure executed during the export procedure whenever an <see cref="XmlCoordGeom" /> is found.
      /// </summary>
      /// <param name="coordGeom">
      ///   The <see cref="XmlCoordGeom" /> found in the parent <see cref="XmlAlignment" />.
      /// </param>
      protected virtual void onCoordGeom(XmlCoordGeom coordGeom)
      {
         // CurrentSegment is updated for every child, even ones that match none of the cases
         // below, so after the loop it holds the last child of the last coord geom.
         foreach (XmlGeometry segment in coordGeom.GeometryCollection)
         {
            _CurrentSegment = segment as XmlSegment;

            XmlLine xmlLine = segment as XmlLine;
            if (xmlLine != null)
            {
               onLine(xmlLine);
               // The station only advances after the handler runs, so handlers see the station at
               // the start of the segment.
               _StaStart += xmlLine.Geometry.Length;
               continue;
            }

            XmlCurve xmlCurve = segment as XmlCurve;
            if (xmlCurve != null)
            {
               onCurve(xmlCurve);
               _StaStart += xmlCurve.Geometry.Length;
               continue;
            }

            XmlSpiral xmlSpiral = segment as XmlSpiral;
            if (xmlSpiral != null)
            {
               onSpiral(xmlSpiral);
               _StaStart += xmlSpiral.Geometry.Length;
               continue;
            }

            XmlIrregularLine xmlIrrLine = segment as XmlIrregularLine;
            if (xmlIrrLine != null)
            {
               onIrregularLine(xmlIrrLine);
               _StaStart += xmlIrrLine.Geometry.Length;
               continue; 
            }

         }
      }

      /// <summary>
      ///   User defined procedure executed when an <see cref="XmlLine" /> is found.
      /// </summary>
      /// <param name="line">
      ///   An <see cref="XmlLine" /> found in <see cref="XmlCoordGeom" />.
      /// </param>
      protected virtual void onLine(XmlLine line)
      {
      }

      /// <summary>
      ///   User defined procedure executed when an <see cref="XmlCurve" /> is found.
      /// </summary>
      /// <param name="curve">
      ///   An <see cref="XmlCurve" /> found in <see cref="XmlCoordGeom" />.
      /// </param>
      protected virtual void onCurve(XmlCurve curve)
      {
      }

      /// <summary>
      ///   User defined procedure executed when an <see cref="XmlSpiral" /> is found.
      /// </summary>
      /// <param name="spiral">
      ///   An <see cref="XmlSpiral" /> found in <see cref="XmlCoordGeom" />.
      /// </param>
      protected virtual void onSpiral(XmlSpiral spiral)
      {
      }

      /// <summary>
      ///   User defined procedure executed when an XmlIrregular Line is found.
      /// </summary>
      /// <param name="irrLine">
      ///   An <see cref="T:XmlIrregularLine" /> found in <see cref="T:XmlCoordGeom" />.
      /// </param>
      protected virtual void onIrregularLine(XmlIrregularLine irrLine)
      {
         
      }

      /// <summary>
      ///   User defined procedure executed during the export procedure whenever an <see cref = "XmlProfile" /> is found.
      /// </summary>
      /// <param name="profile">
      ///   The <see cref="XmlProfile" /> found in the parent <see cref="XmlAlignment" />.
      /// </param>
      protected virtual void onProfile(XmlProfile profile)
      {
         // Each profile may hold several profile alignments; they are handled in document order.
         foreach(XmlProfAlign profalign in profile.ProfAlignCollection)
            onProfAlign(profalign);
      }

      /// <summary>
      ///   User defined procedure executed during the export procedure whenever an <see cref = "XmlProfAlign" /> is found.
      /// </summary>
      /// <param name="profAlign">
      ///   The <see cref="XmlProfAlign" /> found in the parent <see cref="XmlProfile" />.
      /// </param>
      protected virtual void onProfAlign(XmlProfAlign profAlign)
      {
         foreach (XmlPVI pvi in profAlign.PviCollection)
         {
            // Parabolic and circular curves are tested before the plain PVI case, so a curve type
            // that derives from XmlPVI is not sent to onPVI.
            if (pvi is XmlParaCurve)
               onParaCurve((XmlParaCurve)pvi);
            else if (pvi is XmlCircCurve)
               onCircCurve((XmlCircCurve)pvi);
            else onPVI(pvi);
         }
      }

      /// <summary>
      ///   User defined procedure executed during the export procedure whenever an <see cref = "XmlParaCurve" /> is found.
      /// </summary>
      /// <param name="pvi">
      ///   An <see cref = "XmlPVI" /> found in the <see cref = "XmlParaCurve" />.
      /// </param>
      protected virtual void onPVI(XmlPVI pvi)
      {
      }

      /// <summary>
      ///   User defined procedure executed during the export procedure whenever an <see cref = "XmlParaCurve" /> is found.
      /// </summary>
      /// <param name="paraCurve">
      ///   The <see cref = "XmlParaCurve" />.
      /// </param>
      protected virtual void onParaCurve(XmlParaCurve paraCurve)
      {
      }

      /// <summary>
      ///   User defined procedure executed during the export procedure whenever an <see cref = "XmlCircCurve" /> is found.
      /// </summary>
      /// <param name="circCurve">
      ///   The <see cref = "XmlCircCurve" />.
      /// </param>
      protected virtual void onCircCurve(XmlCircCurve circCurve)
      {
      }

      /// <summary>
      ///   User defined procedure executed during the export procedure whenever a <see cref = "XmlCrossSects" /> is found.
      /// </summary>
      /// <param name="crossSections">
      ///   The <see cref = "XmlCrossSects" /> found in the parent <see cref = "XmlAlignment" />.
      /// </param>
      protected virtual void onCrossSects(XmlCrossSects crossSections)
      {
         // One call per chainage, in collection order; a section with no chainages produces no
         // calls.
         foreach (CrChainage chainage in crossSections.ChainageCollection)
            onCrossSect(chainage);
      }


      /// <summary>
      ///   User defined procedure executed during the export procedure whenever a <see cref = "CrChainage" /> is found.
      /// </summary>
      /// <param name="crChainage">
      ///   The <see cref = "CrChainage" /> found in the parent <see cref = "XmlCrossSects" />.
      /// </param>
      protected virtual void onCrossSect(CrChainage crChainage)
      {
         // Each layer of a chainage is visited in collection order.
         foreach (CrLayer layer in crChainage.CrLayerCollection)
            onCrossSectSurf(layer);
      }


      /// <summary>
      ///   User defined procedure executed during the export procedure whenever a <see cref = "CrLayer" /> is
      ///   found.
      /// </summary>
      /// <param name="crLayer">
      ///   The <see cref = "CrLayer" /> found in the parent <see cref = "CrChainage" />.
      /// </param>
      protected virtual void onCrossSectSurf(CrLayer crLayer)
      {
         // Vertices are passed on in collection order, which is the order of their offsets as
         // read.
         foreach (CrVertex vertex in crLayer.CrVertexCollection)
            onCrVertex(vertex);
      }


      /// <summary>
      ///   User defined procedure executed during the export procedure whenever a <see cref = "CrVertex" /> is found.
      /// </summary>
      /// <param name="crVertex">
      ///   The <see cref = "CrVertex" /> found in the parent <see cref = "CrLayer" />.
      /// </param>
      protected virtual void onCrVertex(CrVertex crVertex)
      {
      }

      /// <summary>
      ///   Occours right before an existing file is overwritten.
      /// </summary>
      public event EventHandler<CancelEventArgs<string>> BeforeOverwrite { add { _Files.BeforeOverwrite += value; } remove { _Files.BeforeOverwrite -= value; } }

      /// <summary>
      ///   Occours when a geometry is processed.
      /// </summary>
      public event EventHandler<EventArgs> GeometryProcessed;

      /// <summary>
      ///   Fires GeometryProcessed event.
      /// </summary>
      protected virtual void OnGeometryProcessed()
      {
         // Counted before the event is raised so handlers read an up-to-date GeometriesRead.
         _GeometriesRead++;
         // A new EventArgs is built for each geometry; subscribers get no data but the sender.
         if (GeometryProcessed != null) GeometryProcessed(this, new EventArgs());
      }

      #endregion

      #region Public Static Methods

      /// <summary>
      ///   Interpolates a point between two <see cref = "CrVertex" />.
      /// </summary>
      /// <param name="atDistance">
      ///   The offset specifying the point where the interpolation should occour.
      /// </param>
      /// <param name="start">
      ///   The start <see ref="CrVertex" />.
      /// </param>
      /// <param name="end">
      ///   The end <see ref="CrVertex" />.
      ///   From the two <see cref = "CrVertex" /> be sure to use one which the <see cref = "CrVertex.Offset" /> is
      ///   smaller than atDistance,
      ///   and the other with the <see cref = "CrVertex.Offset" /> larger than atDistance.
      ///   If you miss the parameters, this function will return
      ///   <see cref = "CrVertex" /> start.Height value.
      /// </param>
      /// <returns> A double value representing the height at the given distance. </returns>
      public static double Interpolate(double atDistance, CrVertex start, CrVertex end)
      {
         // A linear height between two vertices, for example start at offset 2 height 10 and end
         // at offset 6 height 12 gives 11 at distance 4.
         double dOffset = end.Offset - start.Offset;
         // A negative height change gives a falling result in the same formula.
         double dHeight = end.Height - start.Height;

         // Offsets closer than 0.001, or an end before the start, return the start height rather
         // than dividing by a tiny or negative span.
         if (dOffset >= 0.001)
            return start.Height + ((atDistance - start.Offset) * dHeight) / dOffset;
         else
            return start.Height;
      }

      #endregion
   }
}
