/*
 * Checks behaviour shared by the exporters, run through the GSI and Multipiste ones. It covers the
 * progress event and the entries that are counted but not written, cancelling, and the running
 * station. It also covers the BeforeOverwrite event and the height interpolated between
 * cross-section vertices. Each export goes into its own new folder, so the files found there come
 * from that export alone.
 */
using System.Collections.Generic;
using System.IO;
using SWDC;
using SWDC.Geometry;
using SWDC.LandXml;
using Xunit;

namespace Formats.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// A 10 m line northward from the origin, stationed from 0 and with no profile, so GSI
        /// writes only an ALN file for it.
        /// </summary>
        static XmlAlignment Straight(string name)
        {
            return Alignments.Plan(name, new XmlLine(new Line(new Point3D(0, 0, 0), new Point3D(0, 10, 0))) { StaStart = 0 });
        }

        [Fact]
        public void EveryGeometryIsCountedButOnlyEnabledVisibleAlignmentsAreWritten()
        {
            XmlAlignment disabled = Straight("D"), hidden = Straight("H");
            disabled.IsEnable = false;
            hidden.IsVisible = false;
            // The bare XmlGeometry and the disabled and hidden alignments still count towards the
            // four entries but produce no file.
            XmlGeometryCollection geometries = new XmlGeometryCollection { disabled, hidden, new XmlGeometry(), Straight("A") };
            GSI.Exporter exporter = new GSI.Exporter { Folder = Alignments.NewFolder() };
            List<string> progress = new List<string>();
            exporter.GeometryProcessed += (sender, e) => progress.Add(exporter.GeometriesRead + "/" + exporter.GeometryCount);

            exporter.Export(geometries, Units.LinearUnit.Meter);

            // The handler reads both counters as each entry finishes, so GeometriesRead climbs by
            // one per event against a fixed GeometryCount.
            Assert.Equal(new[] { "1/4", "2/4", "3/4", "4/4" }, progress);
            Assert.Equal(new[] { "ALNA.gsi" }, exporter.FileCollection);
            Assert.Equal(new[] { Path.Combine(exporter.Folder, "ALNA.gsi") }, Directory.GetFiles(exporter.Folder));
        }

        [Fact]
        public void CancelStopsBeforeTheNextAlignment()
        {
            GSI.Exporter exporter = new GSI.Exporter();
            // Cancelling inside the handler takes effect after the current alignment, so A is
            // written and B is never read.
            exporter.GeometryProcessed += (sender, e) => exporter.Cancel();

            Alignments.Export(exporter, Units.LinearUnit.Meter, Straight("A"), Straight("B"));

            Assert.True(exporter.IsCanceled);
            Assert.Equal(1, exporter.GeometriesRead);
            Assert.Equal(new[] { "ALNA.gsi" }, exporter.FileCollection);

            // The next export starts afresh and is cancelled in its turn.
            string folder = Alignments.Export(exporter, Units.LinearUnit.Meter, Straight("C"), Straight("D"));
            // The handler is still attached, so C is written and D dropped, and GeometriesRead
            // counts from the start again instead of reaching 2.
            Assert.Equal(1, exporter.GeometriesRead);
            Assert.Equal(new[] { Path.Combine(folder, "ALNC.gsi") }, Directory.GetFiles(folder));
        }

        [Fact]
        public void ElementsWithoutStationFollowTheRunningStation()
        {
            // The second argument is the start station, and the road's elements, taken without
            // stations, run on from 1000 by 100, 60, 120 and 60 m.
            XmlAlignment alignment = new XmlAlignment("S", 1000);
            alignment.CoordGeomCollection.AddRange(Alignments.Road("R", withStations: false).CoordGeomCollection);
            string folder = Alignments.Export(new Multipiste.Exporter(), Units.LinearUnit.Meter, alignment);

            string[] ptc = File.ReadAllLines(Path.Combine(folder, "S.PTC"));
            Assert.Equal(new[] { "AO=1000.0000", "AO=1100.0000", "AO=1160.0000", "AO=1280.0000", "AO=1340.0000" },
                System.Array.ConvertAll(ptc, l => l.Split(';')[1]));
        }

        [Fact]
        public void BeforeOverwriteCancelsOrRedirects()
        {
            string folder = Alignments.NewFolder(), existing = Path.Combine(folder, "ALNA.gsi");
            XmlGeometryCollection geometries = new XmlGeometryCollection { Straight("A") };

            // The three exporters run in this order because only the last one replaces the file;
            // the two before it must still find "old" there.
            File.WriteAllText(existing, "old");
            GSI.Exporter cancelled = new GSI.Exporter { Folder = folder };
            cancelled.BeforeOverwrite += (sender, e) => e.Cancel = true;
            cancelled.Export(geometries, Units.LinearUnit.Meter);
            Assert.Equal("old", File.ReadAllText(existing));
            Assert.Empty(cancelled.FileCollection);

            GSI.Exporter redirected = new GSI.Exporter { Folder = folder };
            // Setting e.Data sends the output to another path, and FileCollection records that
            // file's name in place of ALNA.gsi.
            redirected.BeforeOverwrite += (sender, e) => e.Data = Path.Combine(folder, "other.gsi");
            redirected.Export(geometries, Units.LinearUnit.Meter);
            Assert.Equal("old", File.ReadAllText(existing));
            Assert.StartsWith("*41....+", File.ReadAllText(Path.Combine(folder, "other.gsi")));
            Assert.Equal(new[] { "other.gsi" }, redirected.FileCollection);

            GSI.Exporter plain = new GSI.Exporter { Folder = folder };
            plain.Export(geometries, Units.LinearUnit.Meter);
            Assert.StartsWith("*41....+", File.ReadAllText(existing));
            Assert.Equal(new[] { "ALNA.gsi" }, plain.FileCollection);
        }

        [Fact]
        public void InterpolateGivesTheHeightBetweenTwoVertices()
        {
            // (4 - 2) / (6 - 2) = 0.5 of the way from 10 to 12 gives 11.
            Assert.Equal(11, LandXmlExporter.Interpolate(4, new CrVertex(2, 10), new CrVertex(6, 12)));
            // Offsets only 0.0005 apart give the first vertex's height 10, where the straight line
            // through both vertices would give 10 + (2 / 0.0005) · 2 = 8010.
            Assert.Equal(10, LandXmlExporter.Interpolate(4, new CrVertex(2, 10), new CrVertex(2.0005, 12)));
        }
    }
}
