/*
 * Plain data types for a part's profile and solid: a face holds loops, a loop holds vertices, and
 * each vertex holds a point. EProfileType tells rectangular profiles apart from the others.
 */
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;

namespace TeklaPlugin
{
    public enum EProfileType
    {
        CYLINDER,
        RECTANGLE,
        UNKOWN
    }

    public struct RPipPara
    {
        public double diameter;
        public double plate_thickness;
    }

    public class ProfileAttributes
    {
        public string ProfileType;      //"RO" or "M"
        public RPipPara pipe;
        public RectPipPara rect;
    }

    public class TeklaVertex
    {
        public Point point;
    }

    public class TeklaLoop
    {
        public List<TeklaVertex> vertexVec = new List<TeklaVertex>();
    }

    public class TeklaFace
    {
        public List<TeklaLoop> loopVec = new List<TeklaLoop>();
    }

    ///<summary>a part and the faces of its solid, in the part's local coordinates: X along the axis</summary>
    public class TeklaBeam
    {
        /// <summary>
        /// PartFile.Read fills this list: each face line appends a face, and each loop line appends
        /// a loop to the last face.
        /// </summary>
        public List<TeklaFace> faceVec = new List<TeklaFace>();
        public double Dimension1;
        public double Dimension2;
        public ProfileAttributes ProfileAttributes = new ProfileAttributes();
        public Point startpoint;
        public Point endpoint;
        public string assemblypos;
    }
}
