/*
 * Turns one Tekla part into a PIP solid through Tekla2Solid, and holds the parameter types that
 * conversion uses. MainProcessOneRectPip copies a CRectPipUIParm field by field into a CRPipUIParm
 * and hands it to MainProcessOneRPip. MainProcessOneRPip stores the parameters in the static
 * Tekla2Solid.m_rpipParm, fills the TeklaBeam's dimensions, profile attributes and end points from
 * the part, and then calls Tekla2PIP. CheckParm is not called on this path, and the code from
 * Tekla2PIP is returned unchanged.
 */
using System;

using ErrorCode;

namespace TeklaPlugin
{
    public class CRPipUIParm
    {
        public double m_segLen;
        public double m_yuanDu;
        public double m_maxSlot;
        public double m_minDistFromHoleToEnd;
        public bool m_bUseSplineAlgrithom;	//是否使用传统算法处理矩管
        public double m_secTol;			//精度
        public Tekla.Structures.Model.Model m_teklaModel; //traverse中的OUTSOLID做布尔时需要
        public Tekla.Structures.Model.Part m_myPart;
        public string m_solidName;
        public string m_savedPath;
        /// <summary>
        /// Tests the fields in a fixed order and returns the code of the first one out of range, so
        /// m_segLen 0.05 with m_secTol 20 gives SEGLEN_MORETHAN. The accepted ranges are m_segLen,
        /// m_minDistFromHoleToEnd and m_maxSlot at least 0.1, m_yuanDu within 0.001..0.5, and
        /// m_secTol within 0.01..10. The flag and the reference fields are not checked.
        /// </summary>
        public Error.CodePage CheckParm()
        {
            if (m_segLen < 0.1)		return Error.CodePage.SEGLEN_MORETHAN;
            else if (m_yuanDu > 0.5 || m_yuanDu < 0.001) return Error.CodePage.YUANDU_MORETHAN;
            else if (m_minDistFromHoleToEnd < 0.1) return Error.CodePage.MINDISTFROMHOLETOEND_MORETHAN;
            else if (m_secTol < 0.01 || m_secTol>10) return Error.CodePage.SECTOL_MORETHAN;
            else if (m_maxSlot < 0.1) return Error.CodePage.MAXSLOT_MORETHAN;
            return Error.CodePage.OK;
        }
    }

    /// <summary>
    /// Has the same fields and the same CheckParm ranges as CRPipUIParm, and MainProcessOneRectPip
    /// converts it into that type.
    /// </summary>
    public class CRectPipUIParm
    {
        public double m_segLen;
        public double m_yuanDu;
        public double m_maxSlot;
        public double m_minDistFromHoleToEnd;
        public bool m_bUseSplineAlgrithom;	//是否使用传统算法处理矩管
        public double m_secTol;			//精度

        public Tekla.Structures.Model.Model m_teklaModel; //traverse中的OUTSOLID做布尔时需要
        public Tekla.Structures.Model.Part m_myPart;
        public string m_solidName;
        public string m_savedPath;

        public Error.CodePage CheckParm()
        {
            if (m_segLen < 0.1) return Error.CodePage.SEGLEN_MORETHAN;
            else if (m_yuanDu > 0.5 || m_yuanDu < 0.001) return Error.CodePage.YUANDU_MORETHAN;
            else if (m_minDistFromHoleToEnd < 0.1) return Error.CodePage.MINDISTFROMHOLETOEND_MORETHAN;
            else if (m_secTol < 0.01 || m_secTol > 10) return Error.CodePage.SECTOL_MORETHAN;
            else if (m_maxSlot < 0.1) return Error.CodePage.MAXSLOT_MORETHAN;
            return Error.CodePage.OK;
        }
    }

    /// <summary>
    /// Passed unchanged to Tekla2PIP, and none of its fields are read here.
    /// </summary>
    public class CMachineParm
    {
        public double bevel;
        public uint bevelType;
        public double limitB;
    }

    public struct RectPipPara
    {
        public double width;
        public double height;
        public double rounding_radius;
        public double plate_thickness;
        /// <summary>
        /// Gives the inner outline of the tube by taking the wall off each side. For example, width
        /// 100, height 60, radius 10 and thickness 4 give 92, 52, 6 and 4.
        /// </summary>
        public RectPipPara GetParaIn()
        {
            RectPipPara p = new RectPipPara();
            p.width = width - 2 * plate_thickness;
            p.height = height - 2 * plate_thickness;
            p.rounding_radius = rounding_radius - plate_thickness;
            p.plate_thickness = plate_thickness;

            return p;
        }
    }

    public class MainProcess
    {
        /// <summary>
        /// Copies every field, so the model and part references end up shared by both parameter
        /// objects.
        /// </summary>
        public Error.CodePage MainProcessOneRectPip(CRectPipUIParm rectpipParm, CMachineParm machineParm, TeklaBeam oneBeam)
        {
            CRPipUIParm rpipParm = new CRPipUIParm();
            rpipParm.m_segLen = rectpipParm.m_segLen;
            rpipParm.m_yuanDu = rectpipParm.m_yuanDu;
            rpipParm.m_maxSlot = rectpipParm.m_maxSlot;
            rpipParm.m_minDistFromHoleToEnd = rectpipParm.m_minDistFromHoleToEnd;
            rpipParm.m_bUseSplineAlgrithom = rectpipParm.m_bUseSplineAlgrithom;
            rpipParm.m_secTol = rectpipParm.m_secTol;
            rpipParm.m_teklaModel = rectpipParm.m_teklaModel;
            rpipParm.m_myPart = rectpipParm.m_myPart;
            rpipParm.m_solidName = rectpipParm.m_solidName;
            rpipParm.m_savedPath = rectpipParm.m_savedPath;

            return MainProcessOneRPip(rpipParm, machineParm, oneBeam);
        }
        public Error.CodePage MainProcessOneRPip(CRPipUIParm rpipParm, CMachineParm machineParm, TeklaBeam oneBeam)
        {
            Tekla2Solid tekla2Solid = new Tekla2Solid(rpipParm.m_solidName);
            // The static field has to be set before Tekla2PIP runs, and each new call replaces the
            // value for every Tekla2Solid.
            Tekla2Solid.m_rpipParm = rpipParm;
            	 //读取profile数据
            GetProfileDimension1_2(rpipParm.m_myPart.Profile.ProfileString, ref oneBeam.Dimension1, ref oneBeam.Dimension2);
            // Reads PROFILE_TYPE and the matching size properties into oneBeam.ProfileAttributes,
            // leaving them untouched for other profile types.
            GetProfileAttributes(rpipParm.m_myPart, ref oneBeam.ProfileAttributes); 
	         
            Tekla.Structures.Model.Beam myBeam = rpipParm.m_myPart as Tekla.Structures.Model.Beam;
            Tekla.Structures.Model.PolyBeam myPolyBeam = rpipParm.m_myPart as Tekla.Structures.Model.PolyBeam;
            // If the part is neither a Beam nor a PolyBeam, this list stays empty and the indexing
            // below throws.
            System.Collections.ArrayList BeamCenterLine = new System.Collections.ArrayList();
            if (myBeam != null)
                BeamCenterLine = myBeam.GetCenterLine(true); 
            else if (myPolyBeam != null)
                BeamCenterLine = myPolyBeam.GetCenterLine(true);

            // Only the first and last center line points are kept, so the inner vertices of a
            // PolyBeam are not stored here.
            oneBeam.startpoint = BeamCenterLine[0] as Tekla.Structures.Geometry3d.Point; 
            oneBeam.endpoint = BeamCenterLine[BeamCenterLine.Count - 1] as Tekla.Structures.Geometry3d.Point;

            //创建PIP
            Error.CodePage code = tekla2Solid.Tekla2PIP(ref oneBeam, rpipParm, machineParm);
            // Closes any writer Tekla2Solid opened, whatever code the conversion returned.
            if (tekla2Solid.m_streamWriter != null)
                tekla2Solid.m_streamWriter.Close();
            return code;
        }

       ///<summary>获取截面尺寸Dimension1,Dimension2</summary>
        void GetProfileDimension1_2(string profile, ref double Dimension1, ref double Dimension2)
        {
            // Nothing is assigned unless the profile holds exactly one '*', in which case both ref
            // values keep what they had.
            string[] str = profile.Split('*');
            if (str.Length != 2)
                return;

            	 // Each buffer holds at most 20 characters, and a longer number part throws
            	 // IndexOutOfRangeException. For RHS200*100, the first digit is at index 3, the
            	 // copy stops at the '*' at index 6, 200 goes into the first buffer and 100 into
            	 // the second.
            	 char[] backch = new char[20];
        	   int count = 0;
            int measureStartPos = 0;  
        	   //读取第一个*之前的字符
        	    for (int i = 0; i < profile.Length; i++)
        	    {
        		   if (profile[i] >= '0' && profile[i] <= '9')
        		   {
        			   // If the string has no digit, measureStartPos stays 0 and copying starts at
        			   // the first character.
        			   measureStartPos = i;
        			   break;
        		   }
        	    }
        	    for (int j = measureStartPos; j < profile.Length; j++)
        	    {
        		    if (profile[j] == '*' || profile[j] =='x' || profile[j] == 'X')
        		    {
                    // measureStartPos is reused to mark the separator, so the second loop starts
                    // just after it.
                    measureStartPos = j;
        			    break;
        		    }
        		    backch[count] = profile[j];
        		    count++;
        	     }
        	     string sdimension1 = new string(backch);
        	     Dimension1 = Convert.ToDouble(sdimension1);
        	     backch = new char[20];
        	     count = 0;

        	     // Everything after the separator, up to the end of the string, is taken as the
        	     // second dimension.
        	     for (int i = measureStartPos + 1; i < profile.Length; i++)
        	     {
                 backch[count] = profile[i];
        		    count++;
        	     }
        	     string sdimension2 = new string(backch);
                Dimension2 = Convert.ToDouble(sdimension2);
        }
       /// <summary>
       /// Upper-cases the PROFILE_TYPE report value before comparing it, then maps "RO" to
       /// CYLINDER, "M" to RECTANGLE and anything else to UNKOWN.
       /// </summary>
       public EProfileType GetProfileType(Tekla.Structures.Model.ModelObject myPart)
        {
            string temp = null;
            myPart.GetReportProperty(@"PROFILE_TYPE", ref temp);
            temp = temp.ToUpper();
            if (temp.Equals("RO"))
            {
                return EProfileType.CYLINDER;
            }
            else if (temp.Equals("M"))
            {
                return EProfileType.RECTANGLE;
            }
            return EProfileType.UNKOWN;
        }
       /// <summary>
       /// Fills only the pipe or rect member that matches the profile type and sets ProfileType to
       /// the same code, and an UNKOWN type leaves pa unchanged.
       /// </summary>
       public void GetProfileAttributes(Tekla.Structures.Model.ModelObject myPart, ref ProfileAttributes pa)
        {
            EProfileType eprofiletype = GetProfileType(myPart);
            if (eprofiletype == EProfileType.CYLINDER)
            {
                double dia = 0, th = 0;
                myPart.GetReportProperty(@"PROFILE.DIAMETER", ref dia);
                myPart.GetReportProperty(@"PROFILE.PLATE_THICKNESS", ref th);
                pa.pipe.diameter = dia;
                pa.pipe.plate_thickness = th;
                pa.ProfileType = "RO";
            }
            else if( eprofiletype == EProfileType.RECTANGLE)
            {
                double width = 0, height = 0, rounding_radius = 0, thickness = 0;
                myPart.GetReportProperty(@"PROFILE.WIDTH", ref width);
                myPart.GetReportProperty(@"PROFILE.HEIGHT", ref height);
                myPart.GetReportProperty(@"PROFILE.ROUNDING_RADIUS", ref rounding_radius);
                myPart.GetReportProperty(@"PROFILE.PLATE_THICKNESS", ref thickness);
                pa.rect.height = height;
                pa.rect.plate_thickness = thickness;
                pa.rect.rounding_radius = rounding_radius;
                pa.rect.width = width;
                pa.ProfileType = "M";

                // A width or height below 0.01 is replaced by the other side, giving a square
                // section, so width 0 with height 150 becomes 150 by 150.
                if (pa.rect.width < 0.01 && pa.rect.height > 0.01) pa.rect.width = pa.rect.height;
                if (pa.rect.height < 0.01 && pa.rect.width > 0.01) pa.rect.height = pa.rect.width;
              
            }      
        }
    }
}
