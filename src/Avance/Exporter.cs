using System;
using System.Collections.Generic;
using System.IO;
using SWDC;
using SWDC.Geometry;
using SWDC.LandXml;

namespace Formats.Avance
{
   /// <summary>
   /// Writes each exported alignment to a .PLA horizontal file, a .ALZ profile file and, when
   /// layers are named, a .SCT and .STD cross-section pair, all named after the alignment.
   /// </summary>
   public class Exporter : LandXmlExporter
   {
      #region Private Fields

      /// <summary>
      ///   The <see cref="BinaryWriter" /> used to output the horizontal alignment.
      /// </summary>
      private BinaryWriter _HzWriter;

      /// <summary>
      ///   The <see cref="BinaryWriter" /> used to output the vertical alignment.
      /// </summary>
      private BinaryWriter _VtWriter;

      /// <summary>
      ///   The <see cref="BinaryWriter" /> used to output the cross sections.
      /// </summary>
      private BinaryWriter _CrWriter;

      /// <summary>
      ///    The <see cref="BinaryWriter" /> used to output the cross sections configuration.
      /// </summary>
      private BinaryWriter _CrSTDWriter;

      /// <summary>
      ///   The last <see cref="HzSegment" /> found in the geometry collection.
      /// </summary>
      private HzSegment _LastSegment;

      /// <summary>
      ///   Keeps track of how many horizontal alignment elements were exported.
      /// </summary>
      private int _HzElementCount;

      /// <summary>
      ///   Keeps track of the last chainage.
      /// </summary>
      private double _LastChainage = Double.NaN;

      /// <summary>
      ///   Defines the factor to be used in the conversion to metric system.
      /// </summary>
      private double _ConversionFactor = 1.0;

      /// <summary>
      ///   The name of the Slope Layer.
      /// </summary>
      private String _SlopeLayer;

      /// <summary>
      ///   The name of the Gutter Layer.
      /// </summary>
      private String _GutterLayer;

      /// <summary>
      ///   The name of the Sub-Grade Layer.
      /// </summary>
      private String _FormationLayer;

      /// <summary>
      ///   The name of the Project Profile (or Grade) Layer.
      /// </summary>
      private String _FRLLayer;

      #endregion

      #region Public Properties

      /// <summary>
      ///   Access the slope layer name.
      /// </summary>
      public String SlopeLayer
      {
         // Empty or null leaves the slope layer out of the cross sections.
         get { return _SlopeLayer; }
         set { _SlopeLayer = value; }
      }

      /// <summary>
      ///   Access the gutter layer name.
      /// </summary>
      public String GutterLayer
      {
         // Empty or null leaves the gutter layer out of the cross sections.
         get { return _GutterLayer; }
         set { _GutterLayer = value; }
      }

      /// <summary>
      ///   Access the formation layer name.
      /// </summary>
      public String FormationLayer
      {
         // Empty or null leaves the formation layer out of the cross sections.
         get { return _FormationLayer; }
         set { _FormationLayer = value; }
      }

      /// <summary>
      ///   Access the FRL layer name.
      /// </summary>
      public String FRLLayer
      {
         // Empty or null leaves the FRL layer out of the cross sections.
         get { return _FRLLayer; }
         set { _FRLLayer = value; }
      }

      #endregion

      #region Public Methods

      /// <summary>
      ///   Exports the given geometry to the format supported by the specific exporter version.
      /// </summary>
      /// <param name="geometryCollection">
      ///   The geometry to be exported.
      /// </param>
      public override void Export(XmlGeometryCollection geometryCollection, Units.LinearUnit units)
      {
         // The factor is taken once per export and used by every Convert call, so lengths and
         // coordinates all come out in metres.
         _ConversionFactor = Units.GetFactor(units, Units.LinearUnit.Meter);
         base.Export(geometryCollection, units);
      }

      #endregion

      #region Protected Methods

      /// <summary>
      ///   User defined procedure executed during the export procedure whenever an <see cref="XmlAlignment" /> is found.
      /// </summary>
      /// <param name="alignment">
      ///   The <see cref="XmlAlignment" /> found in the <see cref="XmlGeometryCollection" />.
      /// </param>
      protected override void onAlignment(XmlAlignment alignment)
      {
         // Closes any writers still open from a prior alignment before new files are made for this
         // one.
         if (_HzWriter != null)
            _HzWriter.Close();
         if (_VtWriter != null)
            _VtWriter.Close();
         if (_CrWriter != null)
            _CrWriter.Close();
         // Each .PLA file numbers its elements from one.
         _HzElementCount = 0;

         // A .PLA file is only made when the alignment has horizontal geometry; otherwise
         // _HzWriter stays null and every horizontal handler returns early.
         if (alignment.CoordGeomCollection.Count > 0)
         {
            String filename = String.Format("{0}.PLA", alignment.Name);
            _HzWriter = Files.CreateBinary(filename);
         }

         // After cancel no new files are created, so no empty outputs are left behind.
         if (!IsCanceled && alignment.ProfileCollection.Count > 0)
         {
            String filename = String.Format("{0}.ALZ", alignment.Name);
            _VtWriter = Files.CreateBinary(filename);
         }
         // Cross-section files need at least one named layer and at least one chainage; the .SCT
         // and .STD files are always created together.
         if (!IsCanceled && ThereAreLayersToExport() && alignment.CrossSects != null && alignment.CrossSects.ChainageCollection.Count > 0)
         {
            String filename = String.Format("{0}.SCT", alignment.Name);
            _CrWriter = Files.CreateBinary(filename);
            filename = String.Format("{0}.STD", alignment.Name);
            _CrSTDWriter = Files.CreateBinary(filename);
         }
         // The finally block closes and clears the writers, and drops any held element, even when a
         // handler throws, such as for an unsupported spiral or profile arc.
         try
         {
            base.onAlignment(alignment);
         }
         finally
         {
            _LastChainage = Double.NaN;
            _LastSegment = null;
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
            // The .STD writer is closed under the .SCT check because both are always created
            // together.
            if (_CrWriter != null)
            {
               _CrWriter.Close();
               _CrWriter = null;
               _CrSTDWriter.Close();
               _CrSTDWriter = null;
            }
         }

      }

      /// <summary>
      /// Writes the element still held in _LastSegment, whose length is only known now. The finally
      /// block in onAlignment then resets the per-alignment state.
      /// </summary>
      protected override void onAlignmentEnd(XmlAlignment alignment)
      {
         base.onAlignmentEnd(alignment);
         // No horizontal file means nothing was buffered to write.
         if (_HzWriter == null)
            return;

         if (_LastSegment != null)
         {
            // The last segment's own length sets the end chainage, since no later element supplies
            // it.
            ISegment segment = CurrentSegment != null ? CurrentSegment.GetGeometry() as ISegment : null;
            if (segment != null)
            {
               // For example a last element starting at chainage 120 with a length of 30 ends at
               // 150.
               double chainageEnd = _LastChainage + segment.Length;
               WriteLastHzElement(chainageEnd);
               // A clothoid ending the alignment needs an extra closing element at its end point
               // so its end radius is recorded.
               Clothoid clothoid = segment as Clothoid;
               if (clothoid != null)
               {
                  // An infinite end radius is written without a radius argument, as for a
                  // straight; a finite one carries the converted radius.
                  if(Double.IsInfinity(clothoid.RadiusEnd))
                  _LastSegment = new HzSegment(
                     Convert(_LastChainage),
                     Convert(clothoid.PointEnd.X),
                     Convert(clothoid.PointEnd.Y),
                     clothoid.CalcDirectionAtDist(clothoid.Length), 0.01);
                  else
                  _LastSegment = new HzSegment(
                     Convert(_LastChainage),
                     Convert(clothoid.PointEnd.X),
                     Convert(clothoid.PointEnd.Y),
                     clothoid.CalcDirectionAtDist(clothoid.Length),
                     0.01,
                  Convert(clothoid.RadiusEnd));
                  // The closing element is written at once with a fixed small length, as nothing
                  // follows it.
                  _LastSegment.ToStream(_HzWriter, ++_HzElementCount);
               }
            }
         }
      }

      /// <summary>
      ///   User defined procedure executed when an <see cref="XmlLine" /> is found.
      /// </summary>
      /// <param name="line">
      ///   An <see cref="XmlLine" /> found in <see cref="XmlCoordGeom" />.
      /// </param>
      protected override void onLine(XmlLine xmlLine)
      {
         // Each element is held until the next one starts, because its length is written as the
         // difference between the two chainages.
         base.onLine(xmlLine);
         if (_HzWriter == null)
            return;
         Line line = xmlLine.Geometry;
         Point3D staPoint = line.PointStart;
         // A station from the file wins; if it has none, the running station from the base class
         // is used.
         double chainage = Double.IsNaN(xmlLine.StaStart) ? StaStart : xmlLine.StaStart;

         // Writes the previous element first, now that its end chainage is known.
         WriteLastHzElement(chainage);
         _LastSegment = new HzSegment(
            Convert(chainage),
            Convert(staPoint.X),
            Convert(staPoint.Y),
            line.PointStart.AzimutTo(line.PointEnd),
            Double.NaN);
      }

      /// <summary>
      ///   User defined procedure executed when an <see cref="XmlCurve" /> is found.
      /// </summary>
      /// <param name="curve">
      ///   An <see cref="XmlCurve" /> found in <see cref="XmlCoordGeom" />.
      /// </param>
      protected override void onCurve(XmlCurve xmlCurve)
      {

         base.onCurve(xmlCurve);
         if (_HzWriter == null)
            return;

         CircularArc circularArc = xmlCurve.Geometry;
         Point3D staPoint = circularArc.PointStart;
         // The same rule as for lines: the element's own station, or the running one if missing.
         double chainage = Double.IsNaN(xmlCurve.StaStart) ? StaStart : xmlCurve.StaStart;
         // The direction at distance zero gives the tangent bearing at the start of the arc.
         double azimut = circularArc.CalcDirectionAtDist(0);

         WriteLastHzElement(chainage);
         _LastSegment = new HzSegment(
            Convert(chainage), // Chainage
            Convert(staPoint.X), // X
            Convert(staPoint.Y), // Y
            azimut, // Azimuth
            Double.NaN, // Will be Calculated
            Convert((circularArc.IsClockwise ? 1.0 : -1.0) * circularArc.Radius)); // Curvature 
      }

      /// <summary>
      ///   User defined procedure executed when an <see cref="XmlSpiral" /> is found.
      /// </summary>
      /// <param name="spiral">
      ///   An <see cref="XmlSpiral" /> found in <see cref="XmlCoordGeom" />.
      /// </param>
      protected override void onSpiral(XmlSpiral xmlSpiral)
      {
         base.onSpiral(xmlSpiral);
         if (_HzWriter == null)
            return;

         // Only clothoids can be written; any other spiral type stops the export with an exception
         // tagged as horizontal geometry.
         if (xmlSpiral.SpiType != XmlSpiral.SpiralType.Clothoid)
         {
            NoConvertibleGeometryException exception = new NoConvertibleGeometryException();
            exception.Geometry = xmlSpiral.SpiType.ToString();
            exception.Data.Add(NoConvertibleGeometryException.DataKey.DesignElement,
                               NoConvertibleGeometryException.ElementDataValue.CoordGeom);
            throw exception;
         }

         Clothoid spiral = xmlSpiral.GetGeometry() as Clothoid;
         Point3D staPoint = spiral.PointStart;
         double chainage = Double.IsNaN(xmlSpiral.StaStart) ? StaStart : xmlSpiral.StaStart;
         double azimuth = spiral.CalcDirectionAtDist(0);
         // An infinite start radius, as where a spiral leaves a straight, is replaced by 0.001
         // before conversion and signed by turning side like an arc.
         double radius = (spiral.IsClockwise ? 1 : -1) *
                         Convert(Double.IsPositiveInfinity(spiral.RadiusStart) ? 0.001 : spiral.RadiusStart);

         WriteLastHzElement(chainage);
         _LastSegment = new HzSegment(Convert(chainage),
                                      Convert(staPoint.X),
                                      Convert(staPoint.Y),
                                      azimuth,
                                      Double.NaN,
                                      radius, // Curvature 
                                      Convert(Math.Abs(spiral.Parameter)));
      }

      /// <summary>
      ///   User defined procedure executed when an XmlIrregularLine is found.
      /// </summary>
      /// <param name="irrLine">
      ///   An <see cref="T:XmlIrregularLine" /> found in <see cref="T:XmlCoordGeom" />.
      /// </param>
      protected override void onIrregularLine(XmlIrregularLine xmlIrrLine)
      {
         base.onIrregularLine(xmlIrrLine);
         if (_HzWriter == null)
            return;

         // Each pair of neighbouring points becomes its own straight element, written at once with
         // its measured length, after the held element, which ends where the irregular line starts.
         MultipointLine irrLine = xmlIrrLine.GetGeometry() as MultipointLine;
         double chainage = Double.IsNaN(xmlIrrLine.StaStart) ? StaStart : xmlIrrLine.StaStart;
         WriteLastHzElement(chainage);
         _LastSegment = null;

         // Stops one before the end because each step uses point i and i + 1; a line with fewer
         // than two points writes nothing.
         for (int i = 0; i < irrLine.List.Count - 1; i++)
         {
            double length = irrLine[i].ClosestDistance(irrLine[i + 1], true);
            HzSegment segment = new HzSegment(
               Convert(chainage),
               Convert(irrLine[i].X),
               Convert(irrLine[i].Y),
               irrLine[i].AzimutTo(irrLine[i + 1]),
               Convert(length));
            segment.ToStream(_HzWriter, ++_HzElementCount);
            // Chainage advances by the unconverted length, so it stays in the source units like
            // the other stations before Convert.
            chainage += length;
         }
      }

      /// <summary>
      ///   Concludes the last <see cref="HzSegment" />, setting the chainage of the end of the line and writing it.
      /// </summary>
      /// <param name="chainage">
      ///   The chainage of the new element.
      /// </param>
      private void WriteLastHzElement(double chainage)
      {
         // No horizontal file means no element is written and _LastChainage is left unchanged.
         if(_HzWriter == null)
            return;
         if (_LastSegment != null)
         {
            // The buffered element's length is the gap between its start chainage and the new one,
            // for example 250 minus 200 gives 50.
            double length = chainage - _LastChainage;
            _LastSegment.Length = Convert(length);
            _LastSegment.ToStream(_HzWriter, ++_HzElementCount);
         }
         // The new chainage becomes the start for the length of the next buffered element.
         _LastChainage = chainage;
      }

      /// <summary>
      ///   User defined procedure executed during the export procedure whenever an <see cref = "XmlProfAlign" /> is found.
      /// </summary>
      /// <param name="profAlign">
      ///   The <see cref = "XmlProfAlign" /> found in the parent <see cref = "XmlProfile" />.
      /// </param>
      protected override void onProfAlign(XmlProfAlign profAlign)
      {
         if (_VtWriter == null)
            return;
         // Numbering restarts at one for each profile alignment.
         int count = 0;

         foreach (XmlProfAlign.Segment profSegment in profAlign)
         {
            VtSegment vtSegment = null;
            switch (profSegment.SegmentType)
            {
               case XmlProfAlign.Segment.Kind.Line:
                  vtSegment = new VtSegment
                     (
                     chainage: Convert(profSegment.Chainage),
                     height: Convert(profSegment.Height),
                     slope: profSegment.Slope,
                     length: Convert(profSegment.Length)
                     );
                  break;
               case XmlProfAlign.Segment.Kind.Parabola:
                  vtSegment = new VtSegment(
                     Convert(profSegment.Chainage),
                     Convert(profSegment.Height),
                     profSegment.Slope,
                     Convert(profSegment.Parameter),
                     Convert(profSegment.Length));           
                  break;
               // Circular profile arcs cannot be written; export stops with an exception tagged as
               // a profile element.
               case XmlProfAlign.Segment.Kind.CircularArc:
                  NoConvertibleGeometryException exception = new NoConvertibleGeometryException();
                  exception.Data.Add(NoConvertibleGeometryException.DataKey.DesignElement,
                                     NoConvertibleGeometryException.ElementDataValue.Profile);
                  exception.Geometry = XmlProfAlign.Segment.Kind.CircularArc.ToString();
                  throw exception;
               default:
                  // Nothing to do
                  break;
            }
            // Segment kinds not handled above are skipped and take no number.
            if (vtSegment != null)
               vtSegment.ToStream(_VtWriter, ++count);
         }
      }

      /// <summary>
      ///   User defined procedure executed during the export procedure whenever a <see cref = "CrChainage" /> is found.
      /// </summary>
      /// <param name="crChainage">
      ///   The <see cref = "CrChainage" /> found in the parent <see cref = "XmlCrossSects" />.
      /// </param>
      protected override void onCrossSect(CrChainage crChainage)
      {
         // Both checks repeat the guard in onAlignment so a direct call writes nothing without
         // files or layers.
         if(!ThereAreLayersToExport())
            return;
         if (_CrWriter == null || _CrSTDWriter == null)
            return;

         CrSection section = new CrSection(Convert(crChainage.Chainage));
         CrLayer crLayer;

         // Each layer is only read when its name is set; a chainage missing that layer adds
         // nothing to that list.
         if (!String.IsNullOrEmpty(SlopeLayer))
         {
            crLayer = crChainage.GetLayer(SlopeLayer);
            AddLayer(section.Talud, crLayer);
         }

         if (!String.IsNullOrEmpty(GutterLayer))
         {
            crLayer = crChainage.GetLayer(GutterLayer);
            AddLayer(section.Cuneta, crLayer);
         }

         if (!String.IsNullOrEmpty(FormationLayer))
         {
            crLayer = crChainage.GetLayer(FormationLayer);
            AddLayer(section.Subrasante, crLayer);
         }

         if (!String.IsNullOrEmpty(FRLLayer))
         {
            crLayer = crChainage.GetLayer(FRLLayer);
            AddLayer(section.Rasante, crLayer);
         }
       

         // Colocar a seção preenchida na coleção.
         section.ToStream(_CrWriter, _CrSTDWriter);
      }

      /// <summary>
      ///   Add a layer from a <see cref = "CrLayer" /> to a list of <see cref = "CrSection.Point" />.
      /// </summary>
      /// <param name="layer">
      ///   The destination layer.
      /// </param>
      /// <param name = "crLayer">The source layer.</param>
      private void AddLayer(IList<CrSection.Point> layer, CrLayer crLayer)
      {
         // A null layer leaves the destination list unchanged.
         if (crLayer == null)
            return;
         // The first vertex only seeds the previous point; each later vertex writes the point
         // before it with the grade leading to it.
         CrVertex v = crLayer.CrVertexCollection[0];
         double lastOffset = v.Offset;
         double lastHeight = v.Height;
         
         // repassar pontos
         for (int i = 1; i < crLayer.CrVertexCollection.Count; i++)
            AddVertex(layer, crLayer.CrVertexCollection[i].Offset, ref lastOffset, crLayer.CrVertexCollection[i].Height, ref lastHeight);
         //Colocar na coleção o último ponto.
         layer.Add(new CrSection.Point(Convert(lastOffset), Convert(lastHeight), 0));
      }


      /// <summary>
      ///   Adiciona um vértice a camada de um perfil, calculando agora o grade.
      /// </summary>
      /// <param name="layer">
      ///   Camada do perfil.
      /// </param>
      /// <param name="offset">
      ///   Offset do novo vértice.
      /// </param>
      /// <param name = "lastOffset">Offset do último vértice.</param>
      /// <param name="height">
      ///   Elevação do novo vértice.
      /// </param>
      /// <param name = "lastHeight">Elevação do último vértice.</param>
      private void AddVertex(ICollection<CrSection.Point> layer,
                                    double offset, ref double lastOffset,
                                    double height, ref double lastHeight)
      {
         // The distance is taken as an absolute value so the grade does not flip sign when offsets
         // run right to left.
         double distance = Math.Abs(offset - lastOffset);
         double slope = 0;

         // For example a rise of 0.5 over 10 gives a grade of 5, in percent.
         if (distance > 0)                                   // Garantir que não vai tentar dividir por 0
            slope = 100 * (height - lastHeight) / distance;  // Calcular talude linear
         else
            slope = 10000;

         // The point stored is the previous vertex, with the grade from it to the new one.
         layer.Add(new CrSection.Point(Convert(lastOffset), Convert(lastHeight), slope));
         lastHeight = height;
         lastOffset = offset;
      }

      #endregion

      private double Convert(double value)
      {
         // For example a factor of 0.3048 turns 100 into 30.48.
         return value * _ConversionFactor;
      }

      private bool ThereAreLayersToExport()
      {
         // True when at least one of the four layer names is set.
         return !String.IsNullOrEmpty(_SlopeLayer) ||
                !String.IsNullOrEmpty(_GutterLayer) ||
                !String.IsNullOrEmpty(_FormationLayer) ||
                !String.IsNullOrEmpty(_FRLLayer);
      }
   }
}
