using System.IO;
using System.Linq;
using SWDC;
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
                Assert.Equal(expected[i].OrderBy(f => f), Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            }
        }
    }
}
