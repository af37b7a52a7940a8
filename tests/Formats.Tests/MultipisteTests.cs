/*
 * Tests export alignments through Exporter into Multipiste text files, then read the written files
 * back and compare them row by row. Alignments.Export drives the exporter and returns the folder
 * the files land in, while FileCollection records the file names. The last test reuses one
 * exporter after a refused export.
 */
using System.IO;
using Formats.Multipiste;
using SWDC;
using SWDC.Geometry;
using SWDC.LandXml;
using Xunit;

namespace Formats.Tests
{
    public class MultipisteTests
    {
        /// <summary>
        /// Each AO is the previous AO plus the previous L, e.g. 100 + 60 = 160. G turns radians
        /// into gradians, so 0.1 rad · 200/π = 6.3662. In the profile file S advances the same way:
        /// 150 + 100 = 250.
        /// </summary>
        [Fact]
        public void RoadIsWrittenWithLengthsToTheNextElement()
        {
            Exporter exporter = new Exporter();
            string folder = Alignments.Export(exporter, Units.LinearUnit.Meter, Alignments.Road("R1"));

            // Azimuths 0, 0.1, 0.5 and 0.6 rad in gradians; the curve starts 1.99857 m right of the straight.
            Assert.Equal(new[]
            {
                "D;AO=0.0000;L=100.0000;X=1000.0000;Y=2000.0000;G=0.0000",
                "A;AO=100.0000;L=60.0000;X=1000.0000;Y=2100.0000;G=0.0000;R=0.0000;A=-134.1641",
                "C;AO=160.0000;L=120.0000;X=1001.9986;Y=2159.9400;G=6.3662;R=-300.0000",
                "A;AO=280.0000;L=60.0000;X=1037.2251;Y=2273.8177;G=31.8310;R=-300.0000;A=134.1641",
                "D;AO=340.0000;L=100.0000;X=1069.4202;Y=2324.4168;G=38.1972",
            }, File.ReadAllLines(Path.Combine(folder, "R1.PTC")));
            // The parabola's vertex: 150 + 3076.9231 · 0.02 and 103 + 3076.9231 · 0.02² / 2.
            Assert.Equal(new[]
            {
                "D;S=0.0000;SL=150.0000;Z=100.0000;P=2.0000",
                "P;S=150.0000;SL=100.0000;Z=103.0000;P=2.0000;RP=-3076.9231;SJ=211.5385;ZJ=103.6154",
                "D;S=250.0000;SL=190.0000;Z=103.3750;P=-1.2500",
            }, File.ReadAllLines(Path.Combine(folder, "R1.LON")));
            // Files are listed in write order: plan, profile, then one cross-section file per
            // layer, named by the alignment name plus the upper-cased layer name.
            Assert.Equal(new[] { "R1.PTC", "R1.LON", "R1SURFACE.PRO", "R1FORMATION.PRO" }, exporter.FileCollection);
        }

        [Fact]
        public void CrossSectionRowsStepAndArePadded()
        {
            XmlAlignment alignment = Alignments.Plan("X");
            alignment.ProfileCollection.Add(new XmlProfile(new XmlProfAlign(new XmlPVI(0, 100), new XmlPVI(100, 100))));
            // Chainages are given as 20, 10, 30, and the layer at 30 lists its vertices in
            // reverse, yet the output runs 10, 20, 30. At 20 the left slopes come from consecutive
            // vertices: (99.95 − 100) / 3 = −1.6667 %, then (99.85 − 99.95) / 3 = −3.3333 %.
            alignment.CrossSects = new XmlCrossSects(
                new CrChainage(20, new CrLayer("top", new CrVertex(-6, 99.85), new CrVertex(-3, 99.95), new CrVertex(0, 100), new CrVertex(2, 99.96))),
                new CrChainage(10,
                    new CrLayer("top", new CrVertex(-5, 99.9), new CrVertex(0, 100), new CrVertex(5, 99.9)),
                    new CrLayer("sub", new CrVertex(-4, 99.5), new CrVertex(4, 99.5))),
                new CrChainage(30, new CrLayer("top", new CrVertex(0, 100), new CrVertex(-2, 99.98))));
            // The same sections without a profile, after it: slopes run from the layer's own axis.
            XmlAlignment noProfile = Alignments.Plan("Y");
            // Both alignments hold the same cross-section object, so only the presence of a
            // profile differs between them.
            noProfile.CrossSects = alignment.CrossSects;
            // In XSUB at chainage 10 the 0.5 m drop over 0.001 m gives −0.5 / 0.001 = −50000 %.
            // That leaves 4 − 0.001 = 3.999 m flat to the last vertex.
            string folder = Alignments.Export(new Exporter(), Units.LinearUnit.Meter, alignment, noProfile);

            // Chainages in order; each side padded to its largest count with 0.001 long points
            // repeating the last slope, or 0 where the row has none.
            Assert.Equal(new[]
            {
                "P;L=GAUCHE;PMDEV=10.0000;TPC=non;D1=5.0000;P1=-2.0000;D2=0.0010;P2=-2.0000;N=2",
                "P;L=DROITE;PMDEV=10.0000;TPC=non;D1=5.0000;P1=-2.0000;N=1",
                "P;L=GAUCHE;PMDEV=20.0000;TPC=non;D1=3.0000;P1=-1.6667;D2=3.0000;P2=-3.3333;N=2",
                "P;L=DROITE;PMDEV=20.0000;TPC=non;D1=2.0000;P1=-2.0000;N=1",
                "P;L=GAUCHE;PMDEV=30.0000;TPC=non;D1=2.0000;P1=-1.0000;D2=0.0010;P2=-1.0000;N=2",
                "P;L=DROITE;PMDEV=30.0000;TPC=non;D1=0.0010;P1=0.0000;N=1",
            }, File.ReadAllLines(Path.Combine(folder, "XTOP.PRO")));
            // The layer lies 0.5 m under the profile at the axis: a step at ±0.001 comes first.
            Assert.Equal(new[]
            {
                "P;L=GAUCHE;PMDEV=10.0000;TPC=non;D1=0.0010;P1=-50000.0000;D2=3.9990;P2=0.0000;N=2",
                "P;L=DROITE;PMDEV=10.0000;TPC=non;D1=0.0010;P1=-50000.0000;D2=3.9990;P2=0.0000;N=2",
            }, File.ReadAllLines(Path.Combine(folder, "XSUB.PRO")));
            // Without a profile the sub layer's own axis height of 99.5 is the reference, so the 4
            // m run to 99.5 is flat.
            Assert.Equal(new[]
            {
                "P;L=GAUCHE;PMDEV=10.0000;TPC=non;D1=4.0000;P1=0.0000;N=1",
                "P;L=DROITE;PMDEV=10.0000;TPC=non;D1=4.0000;P1=0.0000;N=1",
            }, File.ReadAllLines(Path.Combine(folder, "YSUB.PRO")));
        }

        [Fact]
        public void UnsupportedGeometryIsRefused()
        {
            XmlAlignment arc = Alignments.Plan("V");
            // A vertical circular curve in the profile makes Export throw
            // NoConvertibleGeometryException, whose Geometry names the refused kind.
            arc.ProfileCollection.Add(new XmlProfile(new XmlProfAlign(new XmlPVI(0, 100), new XmlCircCurve(100, 102, 2000), new XmlPVI(200, 100))));
            Assert.Equal("CircularArc", Assert.Throws<NoConvertibleGeometryException>(
                () => Alignments.Export(new Exporter(), Units.LinearUnit.Meter, arc)).Geometry);

            // A sinusoid-type spiral in the plan is refused the same way, even though a supported
            // line precedes it.
            XmlSpiral spiral = new XmlSpiral(new Clothoid(new Point3D(0, 0, 0), 0, 50, double.PositiveInfinity, 200, true), XmlSpiral.SpiralType.Sinusoid);
            Exporter exporter = new Exporter();
            XmlLine before = new XmlLine(new Line(new Point3D(0, -10, 0), new Point3D(0, 0, 0)));
            Assert.Equal("Sinusoid", Assert.Throws<NoConvertibleGeometryException>(
                () => Alignments.Export(exporter, Units.LinearUnit.Meter, Alignments.Plan("S", before, spiral))).Geometry);

            // The line held before the refused spiral does not reach the next export.
            string folder = Alignments.Export(exporter, Units.LinearUnit.Meter, Alignments.Plan("T", new XmlLine(new Line(new Point3D(5, 5, 0), new Point3D(5, 25, 0)))));
            // There is a single row: the 20 m line from (5, 5) along +Y gives azimuth 0.
            Assert.Equal(new[] { "D;AO=0.0000;L=20.0000;X=5.0000;Y=5.0000;G=0.0000" }, File.ReadAllLines(Path.Combine(folder, "T.PTC")));
        }
    }
}
