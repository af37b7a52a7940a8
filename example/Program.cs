/*
 * Builds one road alignment in memory and exports it with three exporters. Each plan element
 * starts at the previous element's end point and tangent azimuth. Heights taken from the profile
 * set the cross-section vertices.
 */
using System;
using System.IO;
using SWDC;
using SWDC.Geometry;
using SWDC.LandXml;

namespace Example
{
    /// <summary>
    /// Builds one alignment in code and exports it with the three exporters into the folder named
    /// on the command line.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : "out";
            Directory.CreateDirectory(folder);

            // Plan: a straight, a clothoid in, a right-hand curve of 300 m, a clothoid out, a straight.
            Line straightIn = new Line(new Point3D(1000, 2000, 0), new Point3D(1000 + 100 * Math.Sin(0.5), 2000 + 100 * Math.Cos(0.5), 0));
            Clothoid spiralIn = new Clothoid(straightIn.PointEnd, 0.5, 60, double.PositiveInfinity, 300, true);
            // The entry clothoid's curvature rises from 0 to 1/300 over 60 m, so it turns 0.1 rad
            // and the arc starts on azimuth 0.6.
            CircularArc curve = new CircularArc(spiralIn.PointEnd, spiralIn.CalcDirectionAtDist(60), 300, 120, true);
            Clothoid spiralOut = new Clothoid(curve.PointEnd, curve.CalcDirectionAtDist(120), 60, 300, double.PositiveInfinity, true);
            // The bearing is 0.5 + 0.1 + 0.4 (arc, 120/300) + 0.1 = 1.1 rad, which is the
            // direction of the final straight.
            double azimuthOut = spiralOut.CalcDirectionAtDist(60);
            Point3D start = spiralOut.PointEnd;
            Line straightOut = new Line(start, new Point3D(start.X + 100 * Math.Sin(azimuthOut), start.Y + 100 * Math.Cos(azimuthOut), 0));

            XmlAlignment alignment = new XmlAlignment("Road1", 0);
            // Stations add up the lengths 100, 60, 120 and 60, so the final straight runs from 340
            // to 440, where the last PVI lies.
            alignment.CoordGeomCollection.Add(new XmlCoordGeom(
                new XmlLine(straightIn) { StaStart = 0 },
                new XmlSpiral(spiralIn, XmlSpiral.SpiralType.Clothoid) { StaStart = 100 },
                new XmlCurve(curve) { StaStart = 160 },
                new XmlSpiral(spiralOut, XmlSpiral.SpiralType.Clothoid) { StaStart = 280 },
                new XmlLine(straightOut) { StaStart = 340 }));

            // Profile: a crest parabola of 100 m at chainage 200.
            XmlProfAlign profAlign = new XmlProfAlign(new XmlPVI(0, 100), new XmlParaCurve(200, 104, 100), new XmlPVI(440, 101));
            alignment.ProfileCollection.Add(new XmlProfile(profAlign));

            // Cross sections: a cambered surface and the formation below it.
            XmlCrossSects crossSects = new XmlCrossSects();
            foreach (double chainage in new double[] { 50, 200, 350 })
            {
                // Grades are +2 % in and −1.25 % out, giving 101 at 50, 104 − 0.40625 = 103.594 at
                // 200 and 102.125 at 350.
                double h = profAlign.GetHeightAtChainage(chainage);
                // The surface falls 2 % for 3.5 m each side of the crown, then another 0.05 m to
                // its edges; the formation crown is 0.45 m below.
                crossSects.ChainageCollection.Add(new CrChainage(chainage,
                    new CrLayer("Surface", new CrVertex(-6, h - 0.12), new CrVertex(-3.5, h - 0.07), new CrVertex(0, h),
                        new CrVertex(3.5, h - 0.07), new CrVertex(6, h - 0.12)),
                    new CrLayer("Formation", new CrVertex(-4, h - 0.5), new CrVertex(0, h - 0.45), new CrVertex(4, h - 0.5))));
            }
            alignment.CrossSects = crossSects;

            XmlGeometryCollection geometries = new XmlGeometryCollection { alignment };

            // The Avance layer names match the two layers built above.
            Formats.LandXmlExporter[] exporters =
            {
                new Formats.GSI.Exporter(),
                new Formats.Avance.Exporter { FRLLayer = "Surface", FormationLayer = "Formation" },
                new Formats.Multipiste.Exporter(),
            };
            // Every exporter gets the same folder, geometries and metre unit.
            foreach (Formats.LandXmlExporter exporter in exporters)
            {
                exporter.Folder = folder;
                exporter.Export(geometries, Units.LinearUnit.Meter);
                Console.WriteLine("{0}: {1}", exporter.GetType().FullName, string.Join(", ", exporter.FileCollection));
            }
        }
    }
}
