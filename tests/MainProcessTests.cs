/*
 * Runs Program.Run end to end on parts that PartFile reads from .part files beside the test
 * assembly, writes into a fresh temporary folder per test, then parses the written part.solid back
 * into cuts and point pairs to check the geometry. The constructor creates the folder and Dispose
 * deletes it with everything written into it. Round-pipe checks expect cuts at x 0 and x 1000 with
 * inner radius 101.55 and outer 109.55, while rectangular checks measure each point's distance
 * from two rounded outlines. The other tests change single fields of a read part or its parameters
 * and check refusal codes, error codes and the debug trace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ErrorCode;
using Xunit;

// Tekla2Solid keeps the dialog's values in a static field and looks for debug.txt in the working directory
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeklaPlugin.Tests
{
    public class MainProcessTests : IDisposable
    {
        /// <summary>
        /// A new GUID folder per test instance keeps each test's part.solid and part.scr apart from
        /// every other test's.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public MainProcessTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private static PartFile Read(string name)
        {
            return PartFile.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
        }

        private Error.CodePage Run(PartFile partFile)
        {
            // The base name is always "part", so output lands in m_folder as part.solid and
            // part.scr, which SolidFile and DebugFileGivesStageTrace rely on.
            return Program.Run(partFile, "part", m_folder);
        }

        private string SolidFile
        {
            get { return Path.Combine(m_folder, "part.solid"); }
        }

        //the cuts of the .solid file: pos, then each pair as inner x y z, outer x y z
        private List<KeyValuePair<int, List<double[]>>> ReadCuts()
        {
            // A "cut" line opens a new entry keyed by its pos, and each later "pair" line adds its
            // six invariant-culture numbers to the newest entry; every other line is skipped, and
            // a pair line before any cut would index -1 and throw.
            List<KeyValuePair<int, List<double[]>>> cuts = new List<KeyValuePair<int, List<double[]>>>();
            foreach (string[] words in File.ReadAllLines(SolidFile).Select(l => l.Split(' ')))
            {
                if (words[0] == "cut")
                    cuts.Add(new KeyValuePair<int, List<double[]>>(int.Parse(words[1]), new List<double[]>()));
                else if (words[0] == "pair")
                    cuts[cuts.Count - 1].Value.Add(words.Skip(1).Select(w => double.Parse(w, System.Globalization.CultureInfo.InvariantCulture)).ToArray());
            }
            return cuts;
        }

        private static double Radius(double[] pair, int first)
        {
            // Distance of Y and Z from the pipe axis, ignoring X; first is 0 for the inner point
            // and 3 for the outer, so Y 101.55, Z 0 gives 101.55.
            return Math.Sqrt(pair[first + 1] * pair[first + 1] + pair[first + 2] * pair[first + 2]);
        }

        //distance of a point's Y and Z from the rounded rectangle outline with half sizes a (Y), b (Z) and corner radius r
        private static double FromOutline(double[] pair, int first, double a, double b, double r)
        {
            // Signed distance to a rounded box, returned as its absolute value: for a 100, b 50, r
            // 16 and point (100, 0), qy = 16 and qz = -34, outside = 16, the min term is 0, giving
            // |16 - 16| = 0; the centre (0, 0) gives |-34 - 16| = 50.
            double qy = Math.Abs(pair[first + 1]) - (a - r), qz = Math.Abs(pair[first + 2]) - (b - r);
            double outside = Math.Sqrt(Math.Pow(Math.Max(qy, 0), 2) + Math.Pow(Math.Max(qz, 0), 2));
            return Math.Abs(outside + Math.Min(Math.Max(qy, qz), 0) - r);
        }

        private void AssertRoundCuts(double tolerance)
        {
            List<KeyValuePair<int, List<double[]>>> cuts = ReadCuts();
            // File order must be pos 1 then pos -1, with both points of every pair of the first
            // cut at x 0 and of the second at x 1000.
            Assert.Equal(new[] { 1, -1 }, cuts.Select(c => c.Key));
            Assert.All(cuts[0].Value, p => Assert.True(p[0] == 0 && p[3] == 0));
            Assert.All(cuts[1].Value, p => Assert.True(p[0] == 1000 && p[3] == 1000));
            Assert.All(cuts.SelectMany(c => c.Value), p => Assert.InRange(Radius(p, 0), 101.55 - tolerance, 101.55 + tolerance));
            Assert.All(cuts.SelectMany(c => c.Value), p => Assert.InRange(Radius(p, 3), 109.55 - tolerance, 109.55 + tolerance));
        }

        [Fact]
        public void RoundPipeGivesSolidFile()
        {
            Assert.Equal(Error.CodePage.OK, Run(Read("round.part")));
            AssertRoundCuts(1e-6);
        }

        [Fact]
        public void RectangularPipeGivesSolidFile()
        {
            Assert.Equal(Error.CodePage.OK, Run(Read("rect.part")));
            List<KeyValuePair<int, List<double[]>>> cuts = ReadCuts();
            Assert.Equal(2, cuts.Count);
            // The outer outline has half sizes 100 by 50 with corner 16; the inner one, checked
            // next, has 92 by 42 with corner 8, so it sits 8 in from the outer on every side.
            Assert.All(cuts.SelectMany(c => c.Value), p => Assert.InRange(FromOutline(p, 3, 100, 50, 16), 0, 1e-6));
            Assert.All(cuts.SelectMany(c => c.Value), p => Assert.InRange(FromOutline(p, 0, 92, 42, 8), 0, 1e-6));
        }

        [Fact]
        public void SplineOptionGivesSolidFile()
        {
            PartFile partFile = Read("round.part");
            partFile.m_rpipParm.m_bUseSplineAlgrithom = true;
            Assert.Equal(Error.CodePage.OK, Run(partFile));
            // Sampling through the spline only has to stay within 0.5 of the radii, not 1e-6.
            AssertRoundCuts(0.5);
        }

        [Fact]
        public void PolyBeamCentreLineGivesStartAndEnd()
        {
            string fileName = Path.Combine(m_folder, "poly.part");
            // Replacing the single end point with two points gives a three-point centre line;
            // start must come from the first point and end from the last.
            File.WriteAllText(fileName, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "round.part"))
                .Replace("point 1000 0 0", "point 500 100 0\npoint 2000 0 0"));
            Assert.Equal(Error.CodePage.OK, Run(PartFile.Read(fileName)));
            string[] lines = File.ReadAllLines(SolidFile);
            Assert.Contains("start 0 0 0", lines);
            Assert.Contains("end 2000 0 0", lines);
        }

        [Fact]
        public void CheckParmAnswersEachOutOfRangeFieldWithItsCode()
        {
            var cases = new[]
            {
                new { field = "m_segLen", value = 0.05, code = Error.CodePage.SEGLEN_MORETHAN },
                new { field = "m_yuanDu", value = 0.6, code = Error.CodePage.YUANDU_MORETHAN },
                new { field = "m_yuanDu", value = 0.0005, code = Error.CodePage.YUANDU_MORETHAN },
                new { field = "m_minDistFromHoleToEnd", value = 0.05, code = Error.CodePage.MINDISTFROMHOLETOEND_MORETHAN },
                new { field = "m_secTol", value = 0.005, code = Error.CodePage.SECTOL_MORETHAN },
                new { field = "m_secTol", value = 11.0, code = Error.CodePage.SECTOL_MORETHAN },
                new { field = "m_maxSlot", value = 0.05, code = Error.CodePage.MAXSLOT_MORETHAN },
            };
            // The unmodified parameters must pass first, so each later failure comes from the one
            // field changed.
            Assert.Equal(Error.CodePage.OK, Read("round.part").m_rpipParm.CheckParm());
            Assert.Equal(Error.CodePage.OK, Read("round.part").m_rectpipParm.CheckParm());
            foreach (var c in cases)
            {
                PartFile partFile = Read("round.part");
                // Fields are set by name through reflection, so renaming one fails here at run
                // time, not at compile time; each value is set on both parameter sets.
                typeof(CRPipUIParm).GetField(c.field).SetValue(partFile.m_rpipParm, c.value);
                typeof(CRectPipUIParm).GetField(c.field).SetValue(partFile.m_rectpipParm, c.value);
                Assert.Equal(c.code, partFile.m_rpipParm.CheckParm());
                Assert.Equal(c.code, partFile.m_rectpipParm.CheckParm());
            }
        }

        [Fact]
        public void StartStopsOnRefusedValue()
        {
            PartFile partFile = Read("rect.part");
            partFile.m_rectpipParm.m_segLen = 0;
            // A zero segment length is refused before any output, so no part.solid appears.
            Assert.Equal(Error.CodePage.SEGLEN_MORETHAN, Run(partFile));
            Assert.False(File.Exists(SolidFile));
        }

        [Fact]
        public void DebugFileGivesStageTrace()
        {
            string current = Directory.GetCurrentDirectory();
            try
            {
                // The empty debug.txt in the working directory turns on the trace; finally
                // restores the old directory so the process does not keep working in a folder
                // Dispose deletes.
                Directory.SetCurrentDirectory(m_folder);
                File.WriteAllText("debug.txt", "");
                PartFile failing = Read("round.part");
                failing.m_rpipParm.m_yuanDu = 0.01;
                Assert.Equal((Error.CodePage)1013, Run(failing));
                // The failing run still writes part.scr up to the third layer; layers are matched
                // as whole lines with a newline on each side.
                Assert.Contains("\n3_after_separater_hole\n", File.ReadAllText(Path.Combine(m_folder, "part.scr")));
                Assert.Equal(Error.CodePage.OK, Run(Read("round.part")));
                string trace = File.ReadAllText(Path.Combine(m_folder, "part.scr"));
                foreach (string layer in new[] { "1_original", "2_remove_skin", "3_after_separater_hole", "4_chouke_inner", "4_chouke_outer", "5_sort_inner",
                    "5_sort_outer", "6_sort_key_point_outer", "6_sort_key_point_inner", "7_inner_sample_result", "7_outer_sample_result" })
                    Assert.Contains("\n" + layer + "\n", trace);
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
        }

        [Fact]
        public void BadPartsGiveTheirErrorCodes()
        {
            // Every case reads the part again, so no change carries over into the next case.
            PartFile partFile = Read("round.part");
            partFile.m_part.Profile.ProfileString = "RO200*8";
            Assert.Equal((Error.CodePage)1012, Run(partFile));

            partFile = Read("round.part");
            // Dropping every face with two loops and, next, only the last face each expect their
            // own code.
            partFile.m_beam.faceVec.RemoveAll(f => f.loopVec.Count == 2);
            Assert.Equal((Error.CodePage)1007, Run(partFile));

            partFile = Read("round.part");
            partFile.m_beam.faceVec.RemoveAt(partFile.m_beam.faceVec.Count - 1);
            Assert.Equal((Error.CodePage)1008, Run(partFile));

            partFile = Read("round.part");
            partFile.m_rpipParm.m_yuanDu = 0.01;
            Assert.Equal((Error.CodePage)1013, Run(partFile));
            Assert.False(File.Exists(SolidFile));
        }
    }
}
