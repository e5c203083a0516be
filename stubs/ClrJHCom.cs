// Stand-in for ClrJHCom, the pipe-cutting machine maker's .solid writer. It keeps what the plug-in builds and
// writes it as plain text; the machine's own bevel maths belongs to the maker and is not rebuilt.
// The .solid text, one item a line, numbers in invariant culture:
//   type <type>
//   section <radius> <thickness>                                (round pipe)
//   section <width> <height> <rounding radius> <thickness>      (rectangular pipe)
//   number <assembly position>
//   start <x> <y> <z>
//   end <x> <y> <z>
//   then for each profile a line "profile", and for each of its cuts:
//   cut <pos>
//   bevel <bevel> <bevel type> <flag1> <flag2> <value>
//   limitB <machine's B limit>
//   pair <inner x> <inner y> <inner z> <outer x> <outer y> <outer z>    (one line a point pair)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ClrJHCom
{
    public class clrJHPoint3D
    {
        public double m_x, m_y, m_z;

        public clrJHPoint3D(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }
    }

    public class clrJHPoint3DPair
    {
        public clrJHPoint3D m_inner, m_outer;

        public void SetInnerPnt(clrJHPoint3D pnt)
        {
            m_inner = pnt;
        }

        public void SetOuterPnt(clrJHPoint3D pnt)
        {
            m_outer = pnt;
        }
    }

    public class clrJHCutParaRPip
    {
        public double m_bevel;
        public uint m_bevelType;
        public bool m_flag1, m_flag2;
        public double m_value;

        public clrJHCutParaRPip(double bevel, uint bevelType, bool flag1, bool flag2, double value)
        {
            m_bevel = bevel;
            m_bevelType = bevelType;
            m_flag1 = flag1;
            m_flag2 = flag2;
            m_value = value;
        }
    }

    public class clrMachine
    {
        public double m_limitB;

        public void SetLimitB(double limitB)
        {
            m_limitB = limitB;
        }
    }

    public class clrMachineXYAB : clrMachine
    {
    }

    public class clrMachineXYZUABC : clrMachine
    {
    }

    public class clrJHCut
    {
        public List<clrJHPoint3DPair> m_pairs = new List<clrJHPoint3DPair>();
        public int m_pos;
        public clrJHCutParaRPip m_cutPara;
        public clrMachine m_machine;

        public void Add(clrJHPoint3DPair pair)
        {
            m_pairs.Add(pair);
        }

        public void SetPos(int pos)
        {
            m_pos = pos;
        }

        public void AddBevel(clrJHCutParaRPip cutPara, clrJHSolid solid, clrMachine machine)
        {
            m_cutPara = cutPara;
            m_machine = machine;
        }
    }

    public class clrJHProfile
    {
        public List<clrJHCut> m_cuts = new List<clrJHCut>();

        public void Add(clrJHCut cut)
        {
            m_cuts.Add(cut);
        }
    }

    public class clrJHSolid
    {
        protected double[] m_section = new double[0];
        private int m_type;
        private string m_number;
        private double[] m_start = new double[3], m_end = new double[3];
        private List<clrJHProfile> m_profiles = new List<clrJHProfile>();

        public void SetType(int type)
        {
            m_type = type;
        }

        public void SetNumber(string number)
        {
            m_number = number;
        }

        public void SetStart(double x, double y, double z)
        {
            m_start = new double[] { x, y, z };
        }

        public void SetEnd(double x, double y, double z)
        {
            m_end = new double[] { x, y, z };
        }

        public void Add(clrJHProfile profile)
        {
            m_profiles.Add(profile);
        }

        /// 0 when the file is written, 1 when it can't be
        public int WriteFile(string fileName)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    sw.WriteLine("type " + m_type);
                    sw.WriteLine("section " + Text(m_section));
                    sw.WriteLine("number " + m_number);
                    sw.WriteLine("start " + Text(m_start));
                    sw.WriteLine("end " + Text(m_end));
                    foreach (clrJHProfile profile in m_profiles)
                    {
                        sw.WriteLine("profile");
                        foreach (clrJHCut cut in profile.m_cuts)
                        {
                            sw.WriteLine("cut " + cut.m_pos);
                            clrJHCutParaRPip para = cut.m_cutPara;
                            sw.WriteLine("bevel " + Text(para.m_bevel, para.m_bevelType, para.m_flag1 ? 1 : 0, para.m_flag2 ? 1 : 0, para.m_value));
                            sw.WriteLine("limitB " + Text(cut.m_machine.m_limitB));
                            foreach (clrJHPoint3DPair pair in cut.m_pairs)
                                sw.WriteLine("pair " + Text(pair.m_inner.m_x, pair.m_inner.m_y, pair.m_inner.m_z, pair.m_outer.m_x, pair.m_outer.m_y, pair.m_outer.m_z));
                        }
                    }
                }
                return 0;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return 1;
            }
        }

        private static string Text(params double[] values)
        {
            return string.Join(" ", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }
    }

    public class clrJHSolidRPip : clrJHSolid
    {
        public void SetSectionForRPip(double r, double thickness)
        {
            m_section = new double[] { r, thickness };
        }
    }

    public class clrJHSolidRectPip : clrJHSolid
    {
        public void SetSectionForRectPip(double width, double height, double roundingRadius, double thickness)
        {
            m_section = new double[] { width, height, roundingRadius, thickness };
        }
    }
}
