using System;
using System.IO;
using SWDC;
using SWDC.Geometry;
using SWDC.LandXml;

namespace Formats.Tests
{
    /// <summary>
    /// Alignments built in code for the tests, and a temporary folder to export them into.
    /// </summary>
    public static class Alignments
    {
        /// <summary>
        /// A straight of 100 m due north from (1000, 2000), a clothoid in (60 m, to R 300), a
        /// right-hand curve of 300 m over 120 m, a clothoid out (60 m) and a straight of 100 m; a
        /// profile from 100 m at 0 by +2 % to a parabola of 100 m at 200 (104 m), then -1.25 % to
        /// 101 m at 440; cross sections at 50 and 200 with a "Surface" and a "Formation" layer.
        /// Stations are left to the running station unless <paramref name="withStations" />.
        /// </summary>
        public static XmlAlignment Road(string name, bool withStations = true)
        {
            Line straightIn = new Line(new Point3D(1000, 2000, 0), new Point3D(1000, 2100, 0));
            Clothoid spiralIn = new Clothoid(straightIn.PointEnd, 0, 60, double.PositiveInfinity, 300, true);
            CircularArc curve = new CircularArc(spiralIn.PointEnd, spiralIn.CalcDirectionAtDist(60), 300, 120, true);
            Clothoid spiralOut = new Clothoid(curve.PointEnd, curve.CalcDirectionAtDist(120), 60, 300, double.PositiveInfinity, true);
            double azimuth = spiralOut.CalcDirectionAtDist(60);
            Point3D start = spiralOut.PointEnd;
            Line straightOut = new Line(start, new Point3D(start.X + 100 * Math.Sin(azimuth), start.Y + 100 * Math.Cos(azimuth), 0));

            XmlSegment[] segments =
            {
                new XmlLine(straightIn), new XmlSpiral(spiralIn, XmlSpiral.SpiralType.Clothoid), new XmlCurve(curve),
                new XmlSpiral(spiralOut, XmlSpiral.SpiralType.Clothoid), new XmlLine(straightOut),
            };
            double[] stations = { 0, 100, 160, 280, 340 };
            for (int i = 0; withStations && i < segments.Length; i++)
                segments[i].StaStart = stations[i];

            XmlAlignment alignment = new XmlAlignment(name, 0);
            alignment.CoordGeomCollection.Add(new XmlCoordGeom(segments));
            alignment.ProfileCollection.Add(new XmlProfile(new XmlProfAlign(
                new XmlPVI(0, 100), new XmlParaCurve(200, 104, 100), new XmlPVI(440, 101))));
            alignment.CrossSects = new XmlCrossSects(
                new CrChainage(50,
                    new CrLayer("Surface", new CrVertex(-3.5, 100.93), new CrVertex(0, 101), new CrVertex(3.5, 100.93)),
                    new CrLayer("Formation", new CrVertex(-4, 100.5), new CrVertex(0, 100.55), new CrVertex(4, 100.5))),
                new CrChainage(200,
                    new CrLayer("Surface", new CrVertex(-3.5, 103.524), new CrVertex(0, 103.594), new CrVertex(3.5, 103.524)),
                    new CrLayer("Formation", new CrVertex(-4, 103.094), new CrVertex(0, 103.144), new CrVertex(4, 103.094))));
            return alignment;
        }

        /// <summary>
        /// An alignment with the given plan elements only, stationed from 0.
        /// </summary>
        public static XmlAlignment Plan(string name, params XmlGeometry[] segments)
        {
            XmlAlignment alignment = new XmlAlignment(name, 0);
            alignment.CoordGeomCollection.Add(new XmlCoordGeom(segments));
            return alignment;
        }

        /// <summary>
        /// Exports the alignments into a new folder and returns that folder.
        /// </summary>
        public static string Export(LandXmlExporter exporter, Units.LinearUnit units, params XmlAlignment[] alignments)
        {
            exporter.Folder = NewFolder();
            XmlGeometryCollection geometries = new XmlGeometryCollection();
            geometries.AddRange(alignments);
            exporter.Export(geometries, units);
            return exporter.Folder;
        }

        /// <summary>
        /// A new empty folder under the system's temporary folder.
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "Formats.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
