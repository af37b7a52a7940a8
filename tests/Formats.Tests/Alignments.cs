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
        /// Stations are left to the running station unless <paramref name="withStations" />; every
        /// length is multiplied by <paramref name="k" />.
        /// </summary>
        public static XmlAlignment Road(string name, bool withStations = true, double k = 1)
        {
            Line straightIn = new Line(new Point3D(1000 * k, 2000 * k, 0), new Point3D(1000 * k, 2100 * k, 0));
            Clothoid spiralIn = new Clothoid(straightIn.PointEnd, 0, 60 * k, double.PositiveInfinity, 300 * k, true);
            CircularArc curve = new CircularArc(spiralIn.PointEnd, spiralIn.CalcDirectionAtDist(60 * k), 300 * k, 120 * k, true);
            Clothoid spiralOut = new Clothoid(curve.PointEnd, curve.CalcDirectionAtDist(120 * k), 60 * k, 300 * k, double.PositiveInfinity, true);
            double azimuth = spiralOut.CalcDirectionAtDist(60 * k);
            Point3D start = spiralOut.PointEnd;
            Line straightOut = new Line(start, new Point3D(start.X + 100 * k * Math.Sin(azimuth), start.Y + 100 * k * Math.Cos(azimuth), 0));

            XmlSegment[] segments =
            {
                new XmlLine(straightIn), new XmlSpiral(spiralIn, XmlSpiral.SpiralType.Clothoid), new XmlCurve(curve),
                new XmlSpiral(spiralOut, XmlSpiral.SpiralType.Clothoid), new XmlLine(straightOut),
            };
            double[] stations = { 0, 100, 160, 280, 340 };
            for (int i = 0; withStations && i < segments.Length; i++)
                segments[i].StaStart = stations[i] * k;

            XmlAlignment alignment = new XmlAlignment(name, 0);
            alignment.CoordGeomCollection.Add(new XmlCoordGeom(segments));
            alignment.ProfileCollection.Add(new XmlProfile(new XmlProfAlign(
                new XmlPVI(0, 100 * k), new XmlParaCurve(200 * k, 104 * k, 100 * k), new XmlPVI(440 * k, 101 * k))));
            alignment.CrossSects = new XmlCrossSects(
                new CrChainage(50 * k,
                    new CrLayer("Surface", new CrVertex(-3.5 * k, 100.93 * k), new CrVertex(0, 101 * k), new CrVertex(3.5 * k, 100.93 * k)),
                    new CrLayer("Formation", new CrVertex(-4 * k, 100.5 * k), new CrVertex(0, 100.55 * k), new CrVertex(4 * k, 100.5 * k))),
                new CrChainage(200 * k,
                    new CrLayer("Surface", new CrVertex(-3.5 * k, 103.524 * k), new CrVertex(0, 103.594 * k), new CrVertex(3.5 * k, 103.524 * k)),
                    new CrLayer("Formation", new CrVertex(-4 * k, 103.094 * k), new CrVertex(0, 103.144 * k), new CrVertex(4 * k, 103.094 * k))));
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
