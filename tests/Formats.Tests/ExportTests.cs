/*
 * Runs the same alignments through the GSI, Avance and Multipiste exporters and compares what each
 * one writes. It checks the names and order of the files and how an irregular line is broken into
 * straights with the station running over it. It also checks that centimetre input scaled by 100
 * writes the same values as the road given in metres.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SWDC;
using SWDC.Geometry;
using SWDC.LandXml;
using Xunit;

namespace Formats.Tests
{
    public class ExportTests
    {
        [Fact]
        public void EachExporterNamesTheFilesItWrote()
        {
            XmlGeometryCollection geometries = new XmlGeometryCollection { Alignments.Road("R1") };
            LandXmlExporter[] exporters =
            {
                new GSI.Exporter(),
                new Avance.Exporter { FRLLayer = "Surface", FormationLayer = "Formation" },
                new Multipiste.Exporter(),
            };
            // GSI prefixes ALN and PRF to the alignment name, Avance adds extensions to it, and
            // Multipiste adds the upper-cased layer name for each .PRO file.
            string[][] expected =
            {
                new[] { "ALNR1.gsi", "PRFR1.gsi" },
                new[] { "R1.PLA", "R1.ALZ", "R1.SCT", "R1.STD" },
                new[] { "R1.PTC", "R1.LON", "R1SURFACE.PRO", "R1FORMATION.PRO" },
            };
            for (int i = 0; i < exporters.Length; i++)
            {
                string folder = Alignments.NewFolder();
                exporters[i].Folder = folder;
                exporters[i].Export(geometries, Units.LinearUnit.Meter);

                Assert.Equal(expected[i], exporters[i].FileCollection);
                // FileCollection must list the files in the order they were written, and the
                // folder must hold those files and no others.
                Assert.Equal(expected[i].OrderBy(f => f), Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            }
        }

        [Fact]
        public void IrregularLineKeepsItsPlaceAndTheStationRunsOverIt()
        {
            // The irregular line runs from (0, 30) to (10, 40), √200 = 14.142 m, then to (10, 60),
            // 20 m. The last line has no station and takes 30 + 14.142 + 20 = 64.142.
            XmlAlignment alignment = Alignments.Plan("Irr",
                new XmlLine(new Line(new Point3D(0, 0, 0), new Point3D(0, 30, 0))) { StaStart = 0 },
                new XmlIrregularLine(new MultipointLine(new Point3D(0, 30, 0), new Point3D(10, 40, 0), new Point3D(10, 60, 0))) { StaStart = 30 },
                new XmlLine(new Line(new Point3D(10, 60, 0), new Point3D(10, 80, 0))));

            string folder = Alignments.Export(new GSI.Exporter(), Units.LinearUnit.Meter, alignment);
            // Substring(7) drops the word index, information and sign. The regex strips leading
            // zeros but keeps a last digit, so 0 stays 0, and values read in millimetres.
            Assert.Equal(new[] { "0 STRAIGHT 0 0", "30000 STRAIGHT 0 30000", "44142 STRAIGHT 10000 40000", "64142 STRAIGHT 10000 60000", "84142 EOP 10000 80000" },
                File.ReadAllLines(Path.Combine(folder, "ALNIrr.gsi")).Skip(1).Select(l => string.Join(" ",
                    new[] { "11", "71", "81", "82" }.Select(wi => Regex.Replace(GsiTests.Word(l, wi).Substring(7), "^0+(?=.)", "")))));

            folder = Alignments.Export(new Avance.Exporter(), Units.LinearUnit.Meter, alignment);
            // Avance writes four records here against the five GSI lines, which include the
            // closing EOP line.
            Assert.Equal(new[] { "0 30", "30 14.142", "44.142 20", "64.142 20" },
                AvanceTests.Read(folder, "Irr.PLA", r => new Avance.HzSegment(r)).Select(s => Math.Round(s.Chainage, 3) + " " + Math.Round(s.Length, 3)));

            folder = Alignments.Export(new Multipiste.Exporter(), Units.LinearUnit.Meter, alignment);
            Assert.Equal(new[] { "AO=0.0000;L=30.0000", "AO=30.0000;L=14.1421", "AO=44.1421;L=20.0000", "AO=64.1421;L=20.0000" },
                File.ReadAllLines(Path.Combine(folder, "Irr.PTC")).Select(l => string.Join(";", l.Split(';').Skip(1).Take(2))));
        }

        [Fact]
        public void CentimetresAreWrittenAsTheSameMetres()
        {
            // Road with k = 100 gives every length in centimetres, so once converted it must match
            // the road in metres.
            Func<LandXmlExporter, string>[] exports =
            {
                e => Alignments.Export(e, Units.LinearUnit.Meter, Alignments.Road("R")),
                e => Alignments.Export(e, Units.LinearUnit.Centimeter, Alignments.Road("R", k: 100)),
            };
            // Each call exports into a new folder, so index 0 holds the metre output and index 1
            // the centimetre output.
            string[] gsi = exports.Select(export => export(new GSI.Exporter())).ToArray();
            string[] multipiste = exports.Select(export => export(new Multipiste.Exporter())).ToArray();
            foreach (string file in new[] { "ALNR.gsi", "PRFR.gsi" })
                Assert.Equal(File.ReadAllLines(Path.Combine(gsi[0], file)), File.ReadAllLines(Path.Combine(gsi[1], file)));
            foreach (string file in new[] { "R.PTC", "R.LON" })
                Assert.Equal(File.ReadAllLines(Path.Combine(multipiste[0], file)), File.ReadAllLines(Path.Combine(multipiste[1], file)));

            // Every value of the Avance records; a spiral leaving a straight has the radius 0.001 in the input's unit.
            List<double>[] avance = exports.Select(export => export(new Avance.Exporter { FRLLayer = "Surface" })).Select(folder =>
                AvanceTests.Read(folder, "R.PLA", r => new Avance.HzSegment(r))
                    .SelectMany(s => new[] { s.Chainage, s.X, s.Y, s.Azimuth, s.Length, s.Parameter, Math.Abs(s.Radius) < 0.01 ? 0 : s.Radius })
                .Concat(AvanceTests.Read(folder, "R.ALZ", r => new Avance.VtSegment(r)).SelectMany(s => new[] { s.Chainage, s.Height, s.Slope, s.Parameter, s.Length }))
                .Concat(AvanceTests.Read(folder, "R.SCT", r => new Avance.CrSection(r))
                    .SelectMany(s => s.Rasante.SelectMany(p => new[] { p.Offset, p.Height, p.Slope }).Concat(new[] { s.Chainage })))
                .Concat(AvanceTests.Read(folder, "R.STD", r => new[] { r.ReadDouble(), r.ReadInt32() }).SelectMany(v => v)).ToList()).ToArray();
            // The values from the PLA, ALZ, SCT Rasante and STD files are flattened in one order
            // for both runs and compared to six decimals.
            Assert.Equal(avance[0].Count, avance[1].Count);
            for (int i = 0; i < avance[0].Count; i++)
                Assert.Equal(avance[0][i], avance[1][i], 6);
        }
    }
}
