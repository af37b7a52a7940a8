/*
 * Exports alignments through the GSI exporter and reads the ALN and PRF files back word by word.
 * It checks millimetre and thousandth-foot values, GSI8 word lengths, the splitting of long curves
 * and of alignments over 199 segments, the radii of a spiral between curves and the refusal of
 * other spiral types. The last test builds NumericGSI, TextGSI and LineGSI words directly to check
 * rounding, unit scaling, NaN, information codes and length limits.
 */
using System;
using System.IO;
using System.Linq;
using Formats.GSI;
using SWDC;
using SWDC.Geometry;
using SWDC.LandXml;
using Xunit;

namespace Formats.Tests
{
    public class GsiTests
    {
        static string[] Lines(string folder, string file)
        {
            return File.ReadAllLines(Path.Combine(folder, file));
        }

        /// <summary>
        /// The word of a GSI line that starts with the given word index.
        /// </summary>
        internal static string Word(string line, string wi)
        {
            // The first word of a GSI16 line carries a leading '*', trimmed here. Single demands
            // exactly one word starting with wi, so a missing or repeated index fails the test.
            return line.TrimStart('*').Split(' ').Single(w => w.StartsWith(wi));
        }

        [Fact]
        public void RoadIsWrittenInMillimetreWords()
        {
            string folder = Alignments.Export(new Exporter(), Units.LinearUnit.Meter, Alignments.Road("R1"));

            string[] aln = Lines(folder, "ALNR1.gsi");
            // The header words 41, 42 and 43 carry the alignment name and two texts, right-aligned
            // and zero-padded to 16 characters.
            Assert.Equal("*41....+00000000000000R1 42....+00000000HZALIGNM 43....+00000000STACOORD ", aln[0]);
            // Substring(7) drops the seven characters before the data and TrimStart('0') removes
            // the padding; EOP closes the list after the last segment.
            Assert.Equal(new[] { "STRAIGHT", "SPIRIN", "CURVE", "SPIROUT", "STRAIGHT", "EOP" },
                aln.Skip(1).Select(l => Word(l, "71").Substring(7).TrimStart('0')));
            // A straight has no radius, so WI 72 reads NON, and 1000 m and 2000 m appear as
            // 1000000 and 2000000 mm.
            Assert.Equal("*11....+0000000000000000 71....+00000000STRAIGHT 72....+0000000000000NON 73....+0000000000000000 81..10+0000000001000000 82..10+0000000002000000 ", aln[1]);
            // The clothoid in: A = √(60 · 300), starting at the end of the straight.
            Assert.Equal(new[] { "11....+0000000000100000", "72....+0000000000134164", "81..10+0000000001000000", "82..10+0000000002100000" },
                new[] { "11", "72", "81", "82" }.Select(wi => Word(aln[2], wi)));
            // The curve starts where the clothoid ends: 1.99857 m right of the straight, 59.94003 m along it.
            Assert.Equal(new[] { "11....+0000000000160000", "72....+0000000000300000", "81..10+0000000001001999", "82..10+0000000002159940" },
                new[] { "11", "72", "81", "82" }.Select(wi => Word(aln[3], wi)));
            // The closing EOP word sits at 100 + 60 + 120 + 60 + 100 = 440 m.
            Assert.Equal("11....+0000000000440000", Word(aln[6], "11"));

            string[] prf = Lines(folder, "PRFR1.gsi");
            Assert.Equal("*41....+00000000000000R1 42....+000000000VALIGNM 43....+00000000STACOORD ", prf[0]);
            // The first profile line is the grade from station 0, with the height 100 m in WI 83.
            Assert.Equal("*11....+0000000000000000 71....+00000000STRAIGHT 72....+0000000000000NON 83..10+0000000000100000 ", prf[1]);
            // The parabola starts 50 m before its PVI; its parameter is 100 / (-0.0125 - 0.02).
            Assert.Equal("*11....+0000000000150000 71....+00000000PARABOLA 72....-0000000003076923 83..10+0000000000103000 ", prf[2]);
            // The straight after the parabola starts at 250 m with the height 104 - 0.0125 · 50 =
            // 103.375.
            Assert.Equal("*11....+0000000000250000 71....+00000000STRAIGHT 72....+0000000000000NON 83..10+0000000000103375 ", prf[3]);
            Assert.Equal("*11....+0000000000440000 71....+0000000000000EOP 72....+0000000000000NON 83..10+0000000000101000 ", prf[4]);
            // A header line, three elements and EOP.
            Assert.Equal(5, prf.Length);
        }

        [Fact]
        public void FeetAreWrittenInThousandthFootWords()
        {
            XmlLine line = new XmlLine(new Line(new Point3D(1000, 2000, 0), new Point3D(1000, 2100, 0))) { StaStart = 0 };
            // The same digits as in metres are written; only the unit code in the word's
            // information changes, 11 in place of 10.
            string folder = Alignments.Export(new Exporter(), Units.LinearUnit.Foot, Alignments.Plan("F", line));

            string[] aln = Lines(folder, "ALNF.gsi");
            Assert.Equal("81..11+0000000001000000", Word(aln[1], "81"));
            // The second line is EOP, at the 100-unit length of the line.
            Assert.Equal("11....+0000000000100000", Word(aln[2], "11"));
        }

        [Fact]
        public void Gsi8WritesSegmentLinesInEightCharacterWords()
        {
            // The exporter keeps this Format, so the export of Far below also uses GSI8.
            Exporter exporter = new Exporter { Format = BlockGSI.DataLeng.GSI8 };
            string folder = Alignments.Export(exporter, Units.LinearUnit.Meter, Alignments.Road("R8"));

            string[] aln = Lines(folder, "ALNR8.gsi");
            Assert.StartsWith("*41....+", aln[0]);
            Assert.Equal("11....+00000000 71....+STRAIGHT 72....+00000NON 73....+00000000 81..10+01000000 82..10+02000000 ", aln[1]);
            // Each word is two index characters, four information characters, a sign and eight
            // data characters, 15 in all.
            Assert.All(aln.Skip(1), l => Assert.All(l.Trim().Split(' '), w => Assert.Equal(15, w.Length)));
            Assert.Equal("11....+00150000 71....+PARABOLA 72....-03076923 83..10+00103000 ", Lines(folder, "PRFR8.gsi")[2]);

            XmlLine far = new XmlLine(new Line(new Point3D(100000, 0, 0), new Point3D(100000, 10, 0)));
            // 100000 m is 100000000 mm, nine digits, too many for an eight-character word.
            Assert.Throws<ArgumentOutOfRangeException>(() => Alignments.Export(exporter, Units.LinearUnit.Meter, Alignments.Plan("Far", far)));
        }

        [Fact]
        public void CurveOverHalfACircleIsSplitAtMidLength()
        {
            // 400 m at radius 100 turns 4 rad, more than π, so the curve is written as two 200 m
            // halves of 2 rad each.
            XmlCurve curve = new XmlCurve(new CircularArc(new Point3D(1000, 1000, 0), 0, 100, 400, true)) { StaStart = 0 };
            string folder = Alignments.Export(new Exporter(), Units.LinearUnit.Meter, Alignments.Plan("C", curve));

            string[] aln = Lines(folder, "ALNC.gsi");
            // A header line, the two halves and EOP.
            Assert.Equal(4, aln.Length);
            // 2 rad round the centre (1100, 1000) from its west point: (1100 - 100 cos 2, 1000 + 100 sin 2).
            Assert.Equal(new[] { "11....+0000000000200000", "71....+00000000000CURVE", "72....+0000000000100000", "81..10+0000000001141615", "82..10+0000000001090930" },
                new[] { "11", "71", "72", "81", "82" }.Select(wi => Word(aln[2], wi)));
            Assert.Equal("11....+0000000000400000", Word(aln[3], "11"));
        }

        [Fact]
        public void EachAlignmentStartsANewFileAfter199Segments()
        {
            // A's 250 unstationed straights fill ALNA with 199 and ALNA_01 with the other 51,
            // while B's 150 fit in one file.
            XmlAlignment a = Alignments.Plan("A", Straights(250, false)), b = Alignments.Plan("B", Straights(150, true));
            // An alignment with a profile only, after one with a plan, writes its profile alone.
            XmlAlignment c = new XmlAlignment("C", 0);
            c.ProfileCollection.Add(new XmlProfile(new XmlProfAlign(new XmlPVI(0, 100), new XmlPVI(100, 100))));
            Exporter exporter = new Exporter();
            string folder = Alignments.Export(exporter, Units.LinearUnit.Meter, a, b, c);

            Assert.Equal(new[] { "ALNA.gsi", "ALNA_01.gsi", "ALNB.gsi", "PRFC.gsi" }, exporter.FileCollection);
            string[] first = Lines(folder, "ALNA.gsi"), second = Lines(folder, "ALNA_01.gsi");
            // The file holds 199 segments, a header and an EOP line, and EOP sits at 199 m where
            // the 199th straight ends.
            Assert.Equal(201, first.Length);
            Assert.Equal("11....+0000000000199000", Word(first[200], "11"));
            Assert.Equal("71....+0000000000000EOP", Word(first[200], "71"));
            // The continuation file repeats the header and starts at the station where the first
            // file stopped.
            Assert.Equal(first[0], second[0]);
            Assert.Equal("11....+0000000000199000", Word(second[1], "11"));
            // A header line, 51 segments and EOP.
            Assert.Equal(53, second.Length);
            // A has no stations of its own: its end-of-project lines take the running station.
            Assert.Equal("11....+0000000000250000", Word(second[52], "11"));
            // 150 segments, a header and EOP; B's own stations equal the running ones.
            Assert.Equal(152, Lines(folder, "ALNB.gsi").Length);
        }

        /// <summary>
        /// Straights of 1 m northward, each with its own station if <paramref name="stationed" />.
        /// </summary>
        static XmlGeometry[] Straights(int count, bool stationed)
        {
            // NaN marks a straight that has no station of its own.
            return Enumerable.Range(0, count)
                .Select(i => new XmlLine(new Line(new Point3D(0, i, 0), new Point3D(0, i + 1, 0))) { StaStart = stationed ? i : double.NaN })
                .ToArray<XmlGeometry>();
        }

        [Fact]
        public void SpiralBetweenCurvesCarriesBothRadii()
        {
            // The spiral starts at R 300 and ends at R 200 with the turn flag false; it is written
            // as CURVEIN with both radii negative, in WI 72 and WI 74.
            XmlSpiral spiral = new XmlSpiral(new Clothoid(new Point3D(0, 0, 0), 0, 50, 300, 200, false), XmlSpiral.SpiralType.Clothoid) { StaStart = 0 };
            string folder = Alignments.Export(new Exporter(), Units.LinearUnit.Meter, Alignments.Plan("S", spiral));

            string line = Lines(folder, "ALNS.gsi")[1];
            Assert.Equal("*11....+0000000000000000 71....+000000000CURVEIN 72....-0000000000300000 73....+0000000000000000 74....-0000000000200000 81..10+0000000000000000 82..10+0000000000000000 ", line);
        }

        [Fact]
        public void SpiralThatIsNotAClothoidIsRefused()
        {
            // A spiral declared Cubic is refused by its declared type, even though it is built
            // from a clothoid's geometry.
            XmlSpiral spiral = new XmlSpiral(new Clothoid(new Point3D(0, 0, 0), 0, 50, double.PositiveInfinity, 200, true), XmlSpiral.SpiralType.Cubic);

            NoConvertibleGeometryException e = Assert.Throws<NoConvertibleGeometryException>(
                () => Alignments.Export(new Exporter(), Units.LinearUnit.Meter, Alignments.Plan("X", spiral)));
            Assert.Equal("Cubic", e.Geometry);
            Assert.Equal(NoConvertibleGeometryException.ElementDataValue.CoordGeom, e.Data[NoConvertibleGeometryException.DataKey.DesignElement]);
        }

        [Fact]
        public void WordsFollowTheGsiRules()
        {
            // Unit and input-mode codes fill information characters 4 and 3.
            Assert.Equal("81..10+0000000000001235 ", new NumericGSI(81, NumericGSI.Unit.Meter_mm, 1.2346) { InputMode = NumericGSI.ImputMode.Manual }.ToString());
            // In feet the value is still written in thousandths, 1235, with '-' in the sign place.
            Assert.Equal("81..01-0000000000001235 ", new NumericGSI(81, NumericGSI.Unit.Foot, -1.2346) { InputMode = NumericGSI.ImputMode.Intrument }.ToString());
            // Finer units scale further: 12346 for Meter_dmm, 123460 for Meter_cmm and 12346 for
            // Foot2, while with no unit the value is rounded to a whole 1.
            Assert.Equal("81..46+0000000000012346 ", new NumericGSI(81, NumericGSI.Unit.Meter_dmm, 1.2346) { InputMode = NumericGSI.ImputMode.Result }.ToString());
            Assert.Equal("81...8+0000000000123460 ", new NumericGSI(81, NumericGSI.Unit.Meter_cmm, 1.2346).ToString());
            Assert.Equal("81...7+0000000000012346 ", new NumericGSI(81, NumericGSI.Unit.Foot2, 1.2346).ToString());
            Assert.Equal("81....+0000000000000001 ", new NumericGSI(81, 1.2346).ToString());
            // Gon with a real value is not supported here, although a Gon word holding NaN is
            // written as NON below.
            Assert.Throws<NotSupportedException>(() => new NumericGSI(21, NumericGSI.Unit.Gon, 1).ToString());

            // A caller's Information replaces the codes; NaN is written as NON.
            Assert.Equal("81ABCD+0000000000001235 ", new NumericGSI(81, NumericGSI.Unit.Meter_mm, 1.2346) { Information = "ABCD", InputMode = NumericGSI.ImputMode.Manual }.ToString());
            Assert.Equal("72....+0000000000000NON ", new NumericGSI(72, NumericGSI.Unit.Gon, double.NaN).ToString());
            // Information holds at most four characters, for numbers and text alike.
            Assert.Throws<ArgumentOutOfRangeException>(() => new NumericGSI(81, 1) { Information = "ABCDE" }.ToString());
            Assert.Throws<ArgumentOutOfRangeException>(() => new TextGSI(41, "A") { Information = "ABCDE" }.ToString());

            // Too large a number or text for the word length.
            Assert.Throws<ArgumentOutOfRangeException>(() => new NumericGSI(81, NumericGSI.Unit.Meter_mm, 100000) { Format = BlockGSI.DataLeng.GSI8 }.ToString());
            Assert.Throws<ArgumentOutOfRangeException>(() => new TextGSI(41, "ABCDEFGHI") { Format = BlockGSI.DataLeng.GSI8 }.ToString());
            // GSI16 data holds sixteen characters, so seventeen fail.
            Assert.Throws<ArgumentOutOfRangeException>(() => new TextGSI(41, new string('A', 17)).ToString());

            // A line marks GSI16 with '*' and gives its format to every block, even those added before.
            LineGSI line = new LineGSI(new TextGSI(41, "JOB"), new NumericGSI(11, NumericGSI.Unit.Meter_mm, 12.5));
            // 12.5 m is written as 12500 mm, and the text is right-aligned in its 16 characters.
            Assert.Equal("*41....+0000000000000JOB 11...0+0000000000012500 ", line.ToString());
            line.Format = BlockGSI.DataLeng.GSI8;
            line.Add(new NumericGSI(72, double.NaN));
            // After the switch no '*' leads the line, and every word, JOB included, shrinks to
            // eight data characters.
            Assert.Equal("41....+00000JOB 11...0+00012500 72....+00000NON ", line.ToString());

            // A segment's cross-section name fills its WI 73 word.
            Assert.Equal("73....+0000000000000CS1", Word(new HzSegment(NumericGSI.Unit.Meter_mm, 0, 0, 0) { CrossSection = "CS1" }.ToString(), "73"));
        }
    }
}
