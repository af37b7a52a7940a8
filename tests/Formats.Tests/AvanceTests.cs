/*
 * Exports the test road through the Avance exporter and reads the binary PLA, ALZ, SCT and STD
 * files back record by record. It checks chainages, lengths, azimuths, radii, grades and section
 * slopes that can be worked out from the road's geometry. Further cases cover the closing record
 * after a final clothoid and the files left out when no layer is named. The last case covers the
 * refusal of geometry the format cannot hold, after which the same exporter still writes its next
 * alignment on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Formats.Avance;
using SWDC;
using SWDC.Geometry;
using SWDC.LandXml;
using Xunit;

namespace Formats.Tests
{
    public class AvanceTests
    {
        /// <summary>
        /// Reads every record of a file with the given reader.
        /// </summary>
        internal static List<T> Read<T>(string folder, string file, Func<BinaryReader, T> record)
        {
            // Each call of record must consume exactly one record. One that reads too few bytes
            // shifts every later record, and a file whose length is not a whole number of records
            // ends in an EndOfStreamException from BinaryReader.
            List<T> records = new List<T>();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(folder, file))))
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                    records.Add(record(reader));
            return records;
        }

        [Fact]
        public void RoadIsWrittenAndReadBack()
        {
            // Naming both layers makes the exporter write R1.SCT and R1.STD as well; with no layer
            // named only the PLA and ALZ files appear, as NoLayerNameWritesNoCrossSections shows.
            Exporter exporter = new Exporter { FRLLayer = "Surface", FormationLayer = "Formation" };
            string folder = Alignments.Export(exporter, Units.LinearUnit.Meter, Alignments.Road("R1"), Alignments.Road("R2"));

            List<HzSegment> pla = Read(folder, "R1.PLA", r => new HzSegment(r));
            Assert.Equal(new double[] { 0, 100, 160, 280, 340 }, pla.Select(s => s.Chainage));
            Assert.Equal(new double[] { 100, 60, 120, 60, 100 }, pla.Select(s => Math.Round(s.Length, 9)));
            // The curve turns 0.1 rad in the clothoid, 0.4 rad in itself and 0.1 rad in the clothoid out.
            Assert.Equal(new[] { 0, 0, 0.1, 0.5, 0.6 }, pla.Select(s => Math.Round(s.Azimuth, 9)));
            // The clothoid in starts from an infinite radius and is recorded with 0.001, the
            // clothoid out with the 300 it starts from, and both straights with 0.
            Assert.Equal(new[] { 0, 0.001, 300, 300, 0 }, pla.Select(s => s.Radius));
            // 134.164 = √(60 · 300) = √18000 for both clothoids; the other elements carry 0.
            Assert.Equal(new[] { 0, 134.164, 0, 134.164, 0 }, pla.Select(s => Math.Round(s.Parameter, 3)));
            Assert.Equal("Ch:0.000 X:1000.0000 Y:2000.0000 Az:0.0000 R:0.000 A:0.000 L:100.000", pla[0].ToString());
            // Each file numbers its records from one.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Read(folder, "R2.PLA", r => { int n = r.ReadInt32(); r.ReadBytes(56); return n; }));

            // Grades are (104 - 100) / 200 = 0.02 in and (101 - 104) / 240 = -0.0125 out. The 100
            // m parabola about 200 runs from 150, where 100 + 0.02 · 150 = 103, to 250, where 104
            // - 0.0125 · 50 = 103.375, leaving 190 m to 440.
            List<VtSegment> alz = Read(folder, "R1.ALZ", r => new VtSegment(r));
            Assert.Equal(new[] { "Ch:0.000 Z:100.0000 SL:0.0200 Param:0.0000 L:150.000",
                                 "Ch:150.000 Z:103.0000 SL:0.0200 Param:-3076.9231 L:100.000",
                                 "Ch:250.000 Z:103.3750 SL:-0.0125 Param:0.0000 L:190.000" }, alz.Select(s => s.ToString()));
            // Each record starts with its number, from one.
            Assert.Equal(new[] { 1, 2, 3 }, Read(folder, "R1.ALZ", r => { int n = r.ReadInt32(); r.ReadBytes(40); return n; }));

            // Only Surface and Formation are given, so the Talud and Cuneta lists stay empty;
            // Rasante takes the FRLLayer and Subrasante the FormationLayer.
            List<CrSection> sct = Read(folder, "R1.SCT", r => new CrSection(r));
            Assert.Equal(new double[] { 50, 200 }, sct.Select(s => s.Chainage));
            Assert.Empty(sct[0].Talud);
            Assert.Empty(sct[0].Cuneta);
            // Each point carries the grade in percent to the next one; the last one 0.
            Assert.Equal(new[] { "-3.5 100.93 2", "0 101 -2", "3.5 100.93 0" },
                sct[0].Rasante.Select(p => string.Format("{0} {1} {2}", p.Offset, p.Height, Math.Round(p.Slope, 6))));
            // (100.55 - 100.5) / 4 = 0.0125, so the grade is 1.25 % up to the centre and -1.25 %
            // away from it.
            Assert.Equal(new[] { "-4 100.5 1.25", "0 100.55 -1.25", "4 100.5 0" },
                sct[0].Subrasante.Select(p => string.Format("{0} {1} {2}", p.Offset, p.Height, Math.Round(p.Slope, 6))));
            // Six matches the three Surface and three Formation vertices given at chainage 200.
            Assert.Equal(6, sct[1].Count);

            // Chainage and the position one past the section's first layer mark.
            Assert.Equal(new[] { "50 13", "200 237" }, Read(folder, "R1.STD", r => r.ReadDouble() + " " + r.ReadInt32()));
        }

        [Fact]
        public void AlignmentEndingInAClothoidGetsAClosingRecord()
        {
            // With no stations given, the 100 m line and the 60 m clothoid put the clothoid's end
            // at 160.
            Line line = new Line(new Point3D(0, 0, 0), new Point3D(0, 100, 0));
            Clothoid clothoid = new Clothoid(line.PointEnd, 0, 60, double.PositiveInfinity, 300, true);
            XmlAlignment alignment = Alignments.Plan("E", new XmlLine(line), new XmlSpiral(clothoid, XmlSpiral.SpiralType.Clothoid));
            string folder = Alignments.Export(new Exporter(), Units.LinearUnit.Meter, alignment);

            List<HzSegment> pla = Read(folder, "E.PLA", r => new HzSegment(r));
            // Two elements give three records. The third closes the clothoid at its end point with
            // the azimuth 60 / (2 · 300) = 0.1, the radius 300 it reaches and a length of 0.010.
            Assert.Equal(3, pla.Count);
            Assert.Equal(60, pla[1].Length);
            Assert.Equal(string.Format("Ch:160.000 X:{0:F4} Y:{1:F4} Az:0.1000 R:300.000 A:0.000 L:0.010", clothoid.PointEnd.X, clothoid.PointEnd.Y),
                pla[2].ToString());
        }

        [Fact]
        public void NoLayerNameWritesNoCrossSections()
        {
            Exporter exporter = new Exporter();
            Alignments.Export(exporter, Units.LinearUnit.Meter, Alignments.Road("R1"));

            // With neither layer named, only the plan and profile files are written and listed.
            Assert.Equal(new[] { "R1.PLA", "R1.ALZ" }, exporter.FileCollection);
        }

        [Fact]
        public void UnsupportedGeometryIsRefused()
        {
            XmlAlignment arc = Alignments.Plan("V");
            arc.ProfileCollection.Add(new XmlProfile(new XmlProfAlign(new XmlPVI(0, 100), new XmlCircCurve(100, 102, 2000), new XmlPVI(200, 100))));
            // A circular vertical curve in the profile is refused; the exception names the
            // geometry and marks the design element as Profile.
            NoConvertibleGeometryException e = Assert.Throws<NoConvertibleGeometryException>(() => Alignments.Export(new Exporter(), Units.LinearUnit.Meter, arc));
            Assert.Equal("CircularArc", e.Geometry);
            Assert.Equal(NoConvertibleGeometryException.ElementDataValue.Profile, e.Data[NoConvertibleGeometryException.DataKey.DesignElement]);

            XmlSpiral spiral = new XmlSpiral(new Clothoid(new Point3D(0, 0, 0), 0, 50, double.PositiveInfinity, 200, true), XmlSpiral.SpiralType.Bloss);
            Exporter exporter = new Exporter();
            XmlLine before = new XmlLine(new Line(new Point3D(0, -10, 0), new Point3D(0, 0, 0)));
            // The Bloss spiral follows a line, so the refusal comes partway through plan X and is
            // marked as CoordGeom.
            e = Assert.Throws<NoConvertibleGeometryException>(() => Alignments.Export(exporter, Units.LinearUnit.Meter, Alignments.Plan("X", before, spiral)));
            Assert.Equal("Bloss", e.Geometry);
            Assert.Equal(NoConvertibleGeometryException.ElementDataValue.CoordGeom, e.Data[NoConvertibleGeometryException.DataKey.DesignElement]);

            // The line held before the refused spiral does not reach the next export.
            string folder = Alignments.Export(exporter, Units.LinearUnit.Meter, Alignments.Plan("Y", new XmlLine(new Line(new Point3D(5, 5, 0), new Point3D(5, 25, 0)))));
            // The single 20 m record of the line from (5, 5) to (5, 25) is all that Y.PLA holds.
            Assert.Equal(new double[] { 20 }, Read(folder, "Y.PLA", r => new HzSegment(r)).Select(s => s.Length));
        }
    }
}
