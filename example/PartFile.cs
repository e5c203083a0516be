/*
 * Reads a plain-text part file line by line into a PartFile: dialog values, machine values, a part
 * with profile, report properties and centre line, and the solid's faces, loops and vertices. The
 * first word of each line picks what the rest of the line sets. Lines with no words, or whose
 * first word starts with #, are skipped, and any other unknown first word is read as a vertex. The
 * part type is chosen only after all lines are read, and that one part object is then shared by
 * the PartFile and both dialog parameter sets.
 */
using System;
using System.Globalization;
using System.IO;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace TeklaPlugin
{
    ///<summary>a part file: the dialog's values, the part, and the faces of its solid (README.md gives the format)</summary>
    public class PartFile
    {
        /// <summary>
        /// Each shared dialog key is written to both this and m_rectpipParm, so either set is ready
        /// once the profile type picks one.
        /// </summary>
        public CRPipUIParm m_rpipParm = new CRPipUIParm();
        public CRectPipUIParm m_rectpipParm = new CRectPipUIParm();
        public CMachineParm m_machineParm = new CMachineParm();
        public Part m_part;
        public TeklaBeam m_beam = new TeklaBeam();

        public static PartFile Read(string fileName)
        {
            PartFile partFile = new PartFile();
            Part part = new Beam();
            // The loop that vertex lines go to; each loop line replaces it and adds it to the most
            // recent face.
            TeklaLoop loop = null;
            foreach (string line in File.ReadAllLines(fileName))
            {
                string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                switch (words[0])
                {
                    case "segLen": partFile.m_rpipParm.m_segLen = partFile.m_rectpipParm.m_segLen = ToDouble(words[1]); break;
                    case "yuanDu": partFile.m_rpipParm.m_yuanDu = partFile.m_rectpipParm.m_yuanDu = ToDouble(words[1]); break;
                    case "maxSlot": partFile.m_rpipParm.m_maxSlot = partFile.m_rectpipParm.m_maxSlot = ToDouble(words[1]); break;
                    case "minDistFromHoleToEnd": partFile.m_rpipParm.m_minDistFromHoleToEnd = partFile.m_rectpipParm.m_minDistFromHoleToEnd = ToDouble(words[1]); break;
                    case "secTol": partFile.m_rpipParm.m_secTol = partFile.m_rectpipParm.m_secTol = ToDouble(words[1]); break;
                    // Only the exact word 1 sets true; 0, true or any other word gives false.
                    case "bUseSplineAlgrithom": partFile.m_rpipParm.m_bUseSplineAlgrithom = partFile.m_rectpipParm.m_bUseSplineAlgrithom = words[1] == "1"; break;
                    case "bevel": partFile.m_machineParm.bevel = ToDouble(words[1]); break;
                    case "bevelType": partFile.m_machineParm.bevelType = uint.Parse(words[1], CultureInfo.InvariantCulture); break;
                    case "limitB": partFile.m_machineParm.limitB = ToDouble(words[1]); break;
                    case "profile": part.Profile.ProfileString = words[1]; break;
                    case "assemblypos": partFile.m_beam.assemblypos = words[1]; break;
                    case "report":
                        double value;
                        // For example, report WEIGHT 12.5 stores the double 12.5 and report NAME
                        // P1 stores the string P1; only the third word is kept.
                        if (double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                            part.ReportProperties[words[1]] = value;
                        else
                            part.ReportProperties[words[1]] = words[2];
                        break;
                    case "point": part.CenterLine.Add(ToPoint(words, 1)); break;
                    case "face": partFile.m_beam.faceVec.Add(new TeklaFace()); break;
                    case "loop":
                        loop = new TeklaLoop();
                        partFile.m_beam.faceVec[partFile.m_beam.faceVec.Count - 1].loopVec.Add(loop);
                        break;
                    // A line such as 0 10 20 adds the vertex (0, 10, 20) to the current loop.
                    default:
                        TeklaVertex vertex = new TeklaVertex();
                        vertex.point = ToPoint(words, 0);
                        loop.vertexVec.Add(vertex);
                        break;
                }
            }
            // Two centre-line points keep the Beam; three or more give a PolyBeam that carries
            // over the profile, report properties and centre line.
            if (part.CenterLine.Count > 2)
                part = new PolyBeam { Profile = part.Profile, ReportProperties = part.ReportProperties, CenterLine = part.CenterLine };
            partFile.m_part = partFile.m_rpipParm.m_myPart = partFile.m_rectpipParm.m_myPart = part;
            return partFile;
        }

        private static double ToDouble(string word)
        {
            // Invariant culture makes 1.5 parse the same on any locale, and Float also accepts
            // exponents, so 1e3 is read as 1000.
            return double.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static Point ToPoint(string[] words, int first)
        {
            return new Point(ToDouble(words[first]), ToDouble(words[first + 1]), ToDouble(words[first + 2]));
        }
    }
}
