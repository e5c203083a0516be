/*
 * Builds matched point pairs between the inner and outer outlines of a hole in a pipe wall, for a
 * round ("RO") or rectangular ("M") profile. The caller fills InOutPts, the profile fields and
 * Side, then calls CreatePointPairs or CreatePointPairs_Spline. Each of these first wraps the raw
 * points in two CJHLoop objects and samples them into the m_sample lists. It then pairs every
 * sample of one loop with a sample of the other, by 3D distance, by matching Y or Z, or by an
 * angle in the Y-Z plane. For side holes both paired lists get the same start rotation and
 * reversal, and the result is stored in sampleInOutPts.
 */
using System;
using System.Collections.Generic;
using Tekla.Structures.Model;
using Part = Tekla.Structures.Model.Part;
using Tekla.Structures.Geometry3d;
using ErrorCode;

using Teigha.Geometry;
using Teigha.DatabaseServices;

namespace TeklaPlugin
{
    class HoleData
    {
        /// <summary>
        /// Raw outlines from the caller: Key is the inner loop and Value the outer loop.
        /// CreateCJHLoops wraps them, and SampleLoops_Spline reads them directly.
        /// </summary>
        public KeyValuePair<List<Point>, List<Point>> InOutPts;

        //collection for the points we have searched to sample.
        public List<Point> m_sampleInnerPnts = new List<Point>();
        public List<Point> m_sampleOuterPnts = new List<Point>();
        //flag to see that are these points from a slot.
        public List<bool> m_isSlotForSampleInnerPnts = new List<bool>();
        public List<bool> m_isSlotForSampleOuterPnts = new List<bool>();

        //储存在几何上已经生成的点的数量
        public List<int> m_sampleInnerSplitFlags = new List<int>();
        public List<int> m_sampleOuterSplitFlags = new List<int>();


        /// <summary>
        /// These are step lengths along each loop, used both by SamplePnts and as spline spacing.
        /// With the defaults, the outer step is 40 times finer than the inner step.
        /// </summary>
        public double innerSeg = 2;
        public double outerSeg = 0.05;
        /// <summary>
        /// Side is compared with 1 and -1 to choose the side-hole path, and its sign sets the
        /// reference normal in IsSideHoleCCW. A value of 0 selects plain distance matching, and any
        /// value other than ±1 takes the mid-hole winding check.
        /// </summary>
        public int Side;
        /// <summary>
        /// The profile type is compared with "RO" and "M". CreateCJHLoops treats every non-"RO"
        /// value as rectangular, while CreatePointPairs builds a result only for these two values.
        /// </summary>
        public string pipeProfileType;

        /// <summary>
        /// These are used for "RO" only. The outer loop gets m_rad, the inner loop gets m_rad -
        /// m_thickness, and 5 × m_thickness is the distance limit for falling back from angle
        /// matching.
        /// </summary>
        public double m_rad = 0;
        public double m_thickness = 0;
        /// <summary>
        /// These are the outer rectangle parameters. GetParaIn derives the inner rectangle from
        /// them, and plate_thickness sets the 5× fallback limit on the "M" path.
        /// </summary>
        public RectPipPara m_rectPara = new RectPipPara();      
        public CJHLoop m_innerLoop, m_outerLoop;
        /// <summary>
        /// This is the pairing result: Key (inner) and Value (outer) have equal length, and index i
        /// of one is paired with index i of the other.
        /// </summary>
        public KeyValuePair<List<Point>, List<Point>> sampleInOutPts;
       
        //get created loops from the createdHoles collection.
        public int CreateCJHLoops()
        {

            // Both CreatePointPairs variants call this first, so that the sampling steps find
            // m_innerLoop and m_outerLoop set. It returns 0 in every case.
            m_innerLoop = new CJHLoop(InOutPts.Key);
            m_outerLoop = new CJHLoop(InOutPts.Value);
            

            //for pipe..we set radius for each loop
            if (pipeProfileType=="RO")
            {
                // For "RO" the outer loop gets the full radius and the inner loop the radius less
                // the wall thickness, e.g. m_rad 50 and m_thickness 5 give 50 and 45.
                m_outerLoop.m_rad = m_rad;
                m_innerLoop.m_rad = m_rad-m_thickness;
            }
            else
            {
                // Every other profile type takes the rectangle path. The outer loop gets
                // m_rectPara and the inner loop gets the rectangle derived by GetParaIn().
                m_outerLoop.m_rectPara = m_rectPara;
                m_innerLoop.m_rectPara = m_rectPara.GetParaIn();
            }

            return 0;
        }

        /// <summary>
        /// Samples both loops at their step lengths into the m_sample lists and slot flags.
        /// CreateCJHLoops must have set the loops beforehand.
        /// </summary>
        public void SampleLoops()
        {
            m_innerLoop.SamplePnts(innerSeg, ref m_sampleInnerPnts, ref m_isSlotForSampleInnerPnts);
            m_outerLoop.SamplePnts(outerSeg, ref m_sampleOuterPnts, ref m_isSlotForSampleOuterPnts);

            // For "M", each sample is snapped onto its own loop's rounded rectangle: inner samples
            // onto the GetParaIn rectangle and outer samples onto m_rectPara.
            if (pipeProfileType == "M")
            {   
                for (int i = 0; i < m_sampleInnerPnts.Count; i++)
                {
                    m_sampleInnerPnts[i] = ForcePointToRect(m_sampleInnerPnts[i], m_innerLoop.m_rectPara);
                }
                for (int i = 0; i < m_sampleOuterPnts.Count; i++)
                {
                    m_sampleOuterPnts[i] = ForcePointToRect(m_sampleOuterPnts[i], m_outerLoop.m_rectPara);
                }
            }
        }

        /// <summary>
        /// Returns the turning angle at b, i.e. the angle between edge a→b and edge b→c. It is 0
        /// when the path goes straight on through three collinear points and π for a full reversal,
        /// since GetAngleBetween returns radians.
        /// </summary>
        public static double GetAngleByThreePoints(Point a, Point b, Point c)
        {
            Vector vec1 = new Vector(b.X - a.X, b.Y - a.Y, b.Z - a.Z);
            Vector vec2 = new Vector(c.X - b.X, c.Y - b.Y, c.Z - b.Z);

            return vec1.GetAngleBetween(vec2);
        }

        /// <summary>
        /// Returns the interior angle at b, between b→a and b→c. It is π for collinear points going
        /// straight on, making it the supplement of GetAngleByThreePoints.
        /// </summary>
        public static double GetAngleByThreePoints2(Point a, Point b, Point c)
        {
            Vector vec1 = new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
            Vector vec2 = new Vector(c.X - b.X, c.Y - b.Y, c.Z - b.Z);

            return vec1.GetAngleBetween(vec2);
        }

        /// <summary>
        /// The cross product of two consecutive edges is the turn normal. Its sign against a
        /// reference vector tells which way the path bends at b.
        /// </summary>
        public Vector GetCrossResultByThreePoints(Point a, Point b, Point c)
        {
            Vector vec1 = new Vector(b.X - a.X, b.Y - a.Y, b.Z - a.Z);
            Vector vec2 = new Vector(c.X - b.X, c.Y - b.Y, c.Z - b.Z);

            return vec1.Cross(vec2);
        }

        /// <summary>
        /// Splits each loop at sharp corners, fits a separate spline through each piece and samples
        /// each piece at equal arc-length steps. This way a corner is a piece end rather than being
        /// smoothed over by one spline. The inner and outer loops run through identical code, using
        /// innerSeg and outerSeg respectively.
        /// </summary>
        public void SampleLoops_Spline()
        {
            int method = 2;

            // Teigha.Runtime.Services has to be alive while Teigha splines are created and
            // measured, so all the spline work stays inside this using block.
            using (new Teigha.Runtime.Services())
            {
                // A turning angle above 36°, about 0.628 rad, is the corner threshold.
                double angle = 36d / 180 * Math.PI;//36度

                List<int> indexInner = new List<int>();
                if (InOutPts.Key.Count > 2)
                {
                    if (method == 1)
                    {
                        double ang = 0f;
                        for (int i = 0; i < InOutPts.Key.Count - 2; i++)
                        {
                            ang = GetAngleByThreePoints(InOutPts.Key[i], InOutPts.Key[i + 1], InOutPts.Key[i + 2]);
                            if (Math.Abs(ang) > angle)
                            {
                                indexInner.Add(i + 1);
                            }
                        }
                        ang = GetAngleByThreePoints(InOutPts.Key[InOutPts.Key.Count - 2], InOutPts.Key[InOutPts.Key.Count - 1], InOutPts.Key[0]);
                        if (Math.Abs(ang) > angle)
                        {
                            indexInner.Add(InOutPts.Key.Count - 1);
                        }
                        ang = GetAngleByThreePoints(InOutPts.Key[InOutPts.Key.Count - 1], InOutPts.Key[0], InOutPts.Key[1]);
                        if (Math.Abs(ang) > angle)
                        {
                            indexInner.Insert(0, 0);
                        }
                    }
                    else if (method == 2)
                    {
                        double ang = 0f;
                        for (int i = 0; i < InOutPts.Key.Count - 2; i++)
                        {
                            // A point counts as a corner only if its turn is sharper than the
                            // threshold and the turn normal points against the radial vector (0,
                            // Y, Z) of the corner point, i.e. their dot product is negative. Sharp
                            // turns the other way are ignored.
                            ang = GetAngleByThreePoints(InOutPts.Key[i], InOutPts.Key[i + 1], InOutPts.Key[i + 2]);
                            Vector yzVec = GetCrossResultByThreePoints(InOutPts.Key[i], InOutPts.Key[i + 1], InOutPts.Key[i + 2]);
                            yzVec.Normalize();
                            Vector pCrossVec = new Vector(0,InOutPts.Key[i+1].Y,InOutPts.Key[i+1].Z);
                            pCrossVec.Normalize();
                            double result = yzVec.Dot(pCrossVec);
                            if (Math.Abs(ang) > angle && result < 0 )
                            {
                                indexInner.Add(i + 1);
                            }
                        }

                        // The two turns that wrap around the loop end are checked separately. The
                        // turn at the last point (Count-2, Count-1, 0) is appended, and the turn
                        // at the first point (Count-1, 0, 1) is inserted at the front, which keeps
                        // indexInner ascending.
                        ang = GetAngleByThreePoints(InOutPts.Key[InOutPts.Key.Count - 2], InOutPts.Key[InOutPts.Key.Count - 1], InOutPts.Key[0]);
                        Vector yzVec1 = GetCrossResultByThreePoints(InOutPts.Key[InOutPts.Key.Count - 2], InOutPts.Key[InOutPts.Key.Count - 1], InOutPts.Key[0]);
                        yzVec1.Normalize();
                        Vector pCrossVec1 = new Vector(0, InOutPts.Key[InOutPts.Key.Count - 1].Y, InOutPts.Key[InOutPts.Key.Count - 1].Z);
                        pCrossVec1.Normalize();
                        double result1 = yzVec1.Dot(pCrossVec1);
                        if (Math.Abs(ang) > angle && result1 < 0 )
                        {
                            indexInner.Add(InOutPts.Key.Count - 1);
                        }
                        ang = GetAngleByThreePoints(InOutPts.Key[InOutPts.Key.Count - 1], InOutPts.Key[0], InOutPts.Key[1]);
                        Vector yzVec2 = GetCrossResultByThreePoints(InOutPts.Key[InOutPts.Key.Count - 1], InOutPts.Key[0], InOutPts.Key[1]);
                        yzVec2.Normalize();
                        Vector pCrossVec2 = new Vector(0, InOutPts.Key[0].Y, InOutPts.Key[0].Z);
                        pCrossVec2.Normalize();
                        double result2 = yzVec2.Dot(pCrossVec2);
                        if (Math.Abs(ang) > angle && result2 < 0 )
                        {
                            indexInner.Insert(0, 0);
                        }
                    }                  
                }
                List<List<Point>> loopInnerList = new List<List<Point>>();

                // The loop is split only when it has three or more corners; with fewer, the whole
                // point list becomes a single spline. Pieces run from corner to corner inclusive,
                // so neighbouring pieces share their corner point. For example, corners [3, 10,
                // 20] in 30 points give the pieces 3..10 and 10..20, plus a wrap piece 20..29
                // followed by 0..3.
                if (indexInner.Count > 2)
                {
                    for (int i = 0; i < indexInner.Count - 1; i++)
                    {
                        List<Point> pts = new List<Point>();
                        for (int j = indexInner[i]; j <= indexInner[i + 1]; j++)
                        {
                            pts.Add(InOutPts.Key[j]);
                        }
                        loopInnerList.Add(pts);
                    }
                    List<Point> endPts = new List<Point>();
                    for (int j = indexInner[indexInner.Count - 1]; j < InOutPts.Key.Count; j++)
                    {
                        endPts.Add(InOutPts.Key[j]);
                    }
                    for (int j = 0; j <= indexInner[0]; j++)
                    {
                        endPts.Add(InOutPts.Key[j]);
                    }
                    loopInnerList.Add(endPts);
                }
                else
                {
                    List<Point> pts = new List<Point>();
                    for (int j = 0; j < InOutPts.Key.Count; j++)
                    {
                        pts.Add(InOutPts.Key[j]);
                    }
                    loopInnerList.Add(pts);
                }

                m_sampleInnerSplitFlags.Add(0);
                for (int p = 0; p < loopInnerList.Count; p++)
                {
                    Teigha.Geometry.Point3dCollection inputPointsInner = new Teigha.Geometry.Point3dCollection();
                    for (int j = 0; j < loopInnerList[p].Count; j++)
                    {
                        Teigha.Geometry.Point3d temp = new Teigha.Geometry.Point3d(loopInnerList[p][j].X, loopInnerList[p][j].Y, loopInnerList[p][j].Z);
                        inputPointsInner.Add(temp);
                    }
                    // The spline is fitted through the piece's points with order 4 and zero fit
                    // tolerance. Its total length is read as the distance at EndParam.
                    Teigha.DatabaseServices.Spline pSpline = new Teigha.DatabaseServices.Spline(inputPointsInner, 4, 0);
                    double lenInner = pSpline.GetDistanceAtParameter(pSpline.EndParam);
                    // Each piece gets (int)(len / innerSeg) + 1 equal steps starting at distance
                    // 0, and sampling never reaches the piece end. For example, length 10 with
                    // innerSeg 2 gives 6 points at 0, 1.67, …, 8.33, so a shared corner is sampled
                    // only as the start of the next piece.
                    int groupNumInner = (int)(lenInner / innerSeg) + 1;
                    for (int i = 0; i < groupNumInner; i++)
                    {
                        double disInner = lenInner / groupNumInner * i;
                        Teigha.Geometry.Point3d targetInner = pSpline.GetPointAtDist(disInner);
                        m_sampleInnerPnts.Add(new Point(targetInner.X, targetInner.Y, targetInner.Z));
                    }
                    m_sampleInnerSplitFlags.Add(m_sampleInnerPnts.Count);
                }

                // The outer loop repeats the same corner search, splitting and sampling, using
                // outerSeg and writing into the outer lists and flags.
                List<int> indexOuter = new List<int>();
                if (InOutPts.Value.Count > 2)
                {
                    if (method == 1)
                    {
                        double ang = 0f;
                        for (int i = 0; i < InOutPts.Value.Count - 2; i++)
                        {
                            ang = GetAngleByThreePoints(InOutPts.Value[i], InOutPts.Value[i + 1], InOutPts.Value[i + 2]);
                            if (Math.Abs(ang) > angle)
                            {
                                indexOuter.Add(i + 1);
                            }
                        }
                        ang = GetAngleByThreePoints(InOutPts.Value[InOutPts.Value.Count - 2], InOutPts.Value[InOutPts.Value.Count - 1], InOutPts.Value[0]);
                        if (Math.Abs(ang) > angle)
                        {
                            indexOuter.Add(InOutPts.Value.Count - 1);
                        }
                        ang = GetAngleByThreePoints(InOutPts.Value[InOutPts.Value.Count - 1], InOutPts.Value[0], InOutPts.Value[1]);
                        if (Math.Abs(ang) > angle)
                        {
                            indexOuter.Insert(0, 0);
                        }
                    }
                    else if (method == 2)
                    {
                        double ang = 0f;
                        for (int i = 0; i < InOutPts.Value.Count - 2; i++)
                        {
                            ang = GetAngleByThreePoints(InOutPts.Value[i], InOutPts.Value[i + 1], InOutPts.Value[i + 2]);
                            Vector yzVec = GetCrossResultByThreePoints(InOutPts.Value[i], InOutPts.Value[i + 1], InOutPts.Value[i + 2]);
                            yzVec.Normalize();
                            Vector pCrossVec = new Vector(0, InOutPts.Value[i + 1].Y, InOutPts.Value[i + 1].Z);
                            pCrossVec.Normalize();
                            double result = yzVec.Dot(pCrossVec);
                            if (Math.Abs(ang) > angle && result < 0)
                            {
                                indexOuter.Add(i + 1);
                            }
                        }

                        ang = GetAngleByThreePoints(InOutPts.Value[InOutPts.Value.Count - 2], InOutPts.Value[InOutPts.Value.Count - 1], InOutPts.Value[0]);
                        Vector yzVec1 = GetCrossResultByThreePoints(InOutPts.Value[InOutPts.Value.Count - 2], InOutPts.Value[InOutPts.Value.Count - 1], InOutPts.Value[0]);
                        yzVec1.Normalize();
                        Vector pCrossVec1 = new Vector(0, InOutPts.Value[InOutPts.Value.Count - 1].Y, InOutPts.Value[InOutPts.Value.Count - 1].Z);
                        pCrossVec1.Normalize();
                        double result1 = yzVec1.Dot(pCrossVec1);
                        if (Math.Abs(ang) > angle && result1 < 0)
                        {
                            indexOuter.Add(InOutPts.Value.Count - 1);
                        }
                        ang = GetAngleByThreePoints(InOutPts.Value[InOutPts.Value.Count - 1], InOutPts.Value[0], InOutPts.Value[1]);
                        Vector yzVec2 = GetCrossResultByThreePoints(InOutPts.Value[InOutPts.Value.Count - 1], InOutPts.Value[0], InOutPts.Value[1]);
                        yzVec2.Normalize();
                        Vector pCrossVec2 = new Vector(0, InOutPts.Value[0].Y, InOutPts.Value[0].Z);
                        pCrossVec2.Normalize();
                        double result2 = yzVec2.Dot(pCrossVec2);
                        if (Math.Abs(ang) > angle && result2 < 0)
                        {
                            indexOuter.Insert(0, 0);
                        }
                    }
                }
                List<List<Point>> loopOuterList = new List<List<Point>>();


                if (indexOuter.Count > 2)
                {
                    for (int i = 0; i < indexOuter.Count - 1; i++)
                    {
                        List<Point> pts = new List<Point>();
                        for (int j = indexOuter[i]; j <= indexOuter[i + 1]; j++)
                        {
                            pts.Add(InOutPts.Value[j]);
                        }
                        loopOuterList.Add(pts);
                    }
                    List<Point> endPts = new List<Point>();
                    for (int j = indexOuter[indexOuter.Count - 1]; j < InOutPts.Value.Count; j++)
                    {
                        endPts.Add(InOutPts.Value[j]);
                    }
                    for (int j = 0; j <= indexOuter[0]; j++)
                    {
                        endPts.Add(InOutPts.Value[j]);
                    }
                    loopOuterList.Add(endPts);
                }
                else
                {
                    List<Point> pts = new List<Point>();
                    for (int j = 0; j < InOutPts.Value.Count; j++)
                    {
                        pts.Add(InOutPts.Value[j]);
                    }
                    loopOuterList.Add(pts);
                }

                m_sampleOuterSplitFlags.Add(0);
                for (int p = 0; p < loopOuterList.Count; p++)
                {
                    Teigha.Geometry.Point3dCollection inputPointsOuter = new Teigha.Geometry.Point3dCollection();
                    for (int j = 0; j < loopOuterList[p].Count; j++)
                    {
                        Teigha.Geometry.Point3d temp = new Teigha.Geometry.Point3d(loopOuterList[p][j].X, loopOuterList[p][j].Y, loopOuterList[p][j].Z);
                        inputPointsOuter.Add(temp);
                    }
                    Teigha.DatabaseServices.Spline pSpline = new Teigha.DatabaseServices.Spline(inputPointsOuter, 4, 0);
                    double lenOuter = pSpline.GetDistanceAtParameter(pSpline.EndParam);
                    int groupNumOuter = (int)(lenOuter / outerSeg) + 1;
                    for (int i = 0; i < groupNumOuter; i++)
                    {
                        double disOuter = lenOuter / groupNumOuter * i;
                        Teigha.Geometry.Point3d targetOuter = pSpline.GetPointAtDist(disOuter);
                        m_sampleOuterPnts.Add(new Point(targetOuter.X, targetOuter.Y, targetOuter.Z));
                    }
                    m_sampleOuterSplitFlags.Add(m_sampleOuterPnts.Count);
                }
            }
        }

        //获取到一侧的最近点
        public static int GetOneClosedPnt(ref List<Point> pnts, Point pnt)
        {
            // Scans the whole list for the index of the point nearest to pnt by 3D distance, and
            // the first of equally near points wins. pnts must hold at least one point, since
            // pnts[0] seeds the minimum.
            int index = 0;
            double minDis = Distance.PointToPoint(pnt, pnts[0]);
            for (int i = 1; i < pnts.Count; i++)
            {
                double dis = Distance.PointToPoint(pnt, pnts[i]);
                if (dis < minDis)
                {
                    minDis = dis;
                    index = i;
                }
            }
            return index;
        }

        //获取到一侧的同坐标z点
        public static int GetOneSameZPnt(ref List<Point> pnts, Point pnt)
        {
            // Among points on the same side of Y = 0 as pnt, returns the index with the nearest Z.
            // A point qualifies only when the product of the two Y values is above 0, so Y exactly
            // 0 never matches. It returns 0 when no point qualifies. For example, pnt (Y=5, Z=3)
            // against (Y=-4, Z=3) and (Y=2, Z=7) picks the second.
            int index = 0;
            double minDis = double.MaxValue;
            for (int i = 0; i < pnts.Count; i++)
            {
                if (pnt.Y * pnts[i].Y > 0)
                {
                    double dis = Math.Abs(pnt.Z - pnts[i].Z);
                    if (dis < minDis)
                    {
                        index = i;
                        minDis = dis;
                    }
                }
            }
            return index;
        }

        //get REAL pipe-start POINT - 同z最大
        public static int GetMaxZPntRPip(ref List<Point> pnts, ref double maxValue)
        {
            // Returns the index of the highest Z and sets maxValue to that Z. It returns -1 for an
            // empty list, and on ties the first index wins.
            maxValue = double.MinValue;
            int index = -1;
            if (pnts.Count == 0) return index;
            for (int i = 0; i < pnts.Count; i++)
            {
                if (pnts[i].Z > maxValue)
                {
                    maxValue = pnts[i].Z;
                    index = i;
                }
            }
            return index;
        }

        //get REAL pipe-start POINT - 同z 最接近原点
        public static int GetMaxZPntRectPip(ref List<Point> pnts, ref double maxValue)
        {
            // Finds the highest Z with a tolerance. A Z more than 0.01 above the current best
            // starts a new best, while a Z within -0.001 to 0.01 of it counts as the same level
            // and wins only with a smaller |Y|. maxValue is not raised in that case: (Y=5, Z=10)
            // followed by (Y=-1, Z=10.005) returns index 1 with maxValue 10.
            maxValue = double.MinValue;
            double minYValue = double.MaxValue;
            int index = -1;
            if (pnts.Count == 0) return index;
            for (int i = 0; i < pnts.Count; i++)
            {
                if (pnts[i].Z - maxValue > 0.01)
                {
                    maxValue = pnts[i].Z;
                    minYValue = pnts[i].Y;
                    index = i;
                }
                else if (pnts[i].Z - maxValue > -0.001)
                {
                    if (Math.Abs(pnts[i].Y) < Math.Abs(minYValue))
                    {
                        minYValue = pnts[i].Y;
                        index = i;
                    }
                }
            }
            return index;
        }

        //重新设定POL起点
        public static void SetPOLStart(ref List<Point> pnts, int startIndex)
        {
            // Rotates the list so that startIndex comes first, building new points into a new list
            // and replacing the caller's reference, e.g. [a,b,c,d] with 2 gives [c,d,a,b]. A
            // startIndex equal to Count keeps the order, and a larger one leaves pnts untouched.
            if (startIndex > pnts.Count) return;
            List<Point> newPnts = new List<Point>();
            for (int i = startIndex; i < pnts.Count; i++)
            {
                newPnts.Add(new Point(pnts[i]));
            }
            for (int i = 0; i < startIndex; i++)
            {
                newPnts.Add(new Point(pnts[i]));
            }
            pnts = newPnts;
        }

        //the cross vec is the normal vec of this hole
        public static bool IsMidHoleCCW(ref List<Point> pnts)
        {
            // Tests the winding on three spread points: 0, Count/5 and 2*Count/5, or 0, 2 and 3
            // for five or fewer points (20 points give 0, 4, 8). The cross product of the two
            // edges is compared with the radial vector (0, Y, Z) at the middle point. A
            // non-negative dot product returns true, and fewer than three points return false.
            int s = 0, one = 0, two = 0;
            if (pnts.Count < 3) return false;
            if (pnts.Count <= 5)
            {
                one = 2;
                two = 3;
            }
            else
            {
                one = pnts.Count / 5;
                two = 2 * pnts.Count / 5;
            }
            Point p0 = pnts[s];
            Point p1 = pnts[one];
            Point p2 = pnts[two];
            Vector vec1 = new Vector(p1.X - p0.X, p1.Y - p0.Y, p1.Z - p0.Z);
            Vector vec2 = new Vector(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
            Vector crossVec = vec1.Cross(vec2);
            Vector qVec = new Vector(0, p1.Y, p1.Z);
            if (crossVec.Dot(qVec) < 0) return false;
            return true;
        }

        //有侧孔的情况下..
        //the cross vec is the normal vec of this hole ,you must set one of them to 0
        public static bool IsSideHoleCCW(ref List<Point> pnts, int side)
        {
            // Uses the same three sample points as IsMidHoleCCW, but the reference vector is
            // (-side, 0, 0). For side 1 the normal's X must be 0 or below, and for side -1 it must
            // be 0 or above. Normalizing does not change the sign, and side 0 gives a dot product
            // of 0 and so returns true.
            int s = 0, one = 0, two = 0;
            if (pnts.Count < 3) return false;
            if (pnts.Count <= 5)
            {
                one = 2;
                two = 3;
            }
            else
            {
                one = pnts.Count / 5;
                two = 2 * pnts.Count / 5;
            }
            Point p0 = pnts[s];
            Point p1 = pnts[one];
            Point p2 = pnts[two];
            Vector vec1 = new Vector(p1.X - p0.X, p1.Y - p0.Y, p1.Z - p0.Z);
            Vector vec2 = new Vector(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
            Vector crossVec = vec1.Cross(vec2);
            Vector qVec = new Vector(-side, 0, 0);
            crossVec.Normalize();
            if (crossVec.Dot(qVec) < 0) return false;

            return true;
        }

        public static int GetOneSameYPnt(ref List<Point> pnts, Point pnt)
        {
            // Mirror of GetOneSameZPnt: among points on the same side of Z = 0 as pnt, returns the
            // index with the nearest Y. It returns 0 when no point qualifies.
            int index = 0;
            double minDis = double.MaxValue;
            for (int i = 0; i < pnts.Count; i++)
            {
                if (pnt.Z * pnts[i].Z > 0)
                {
                    double dis = Math.Abs(pnt.Y - pnts[i].Y);
                    if (dis < minDis)
                    {
                        index = i;
                        minDis = dis;
                    }
                }
            }
            return index;
        }

        //获取到一侧的最近点
        public int GetOneClosedPnt_Angle(ref List<Point> pnts, Point pnt)
        {
            // Matches by angle in the Y-Z plane from Tekla2Solid.GetAngle, taking the smallest
            // absolute difference. These angles are in degrees, as ForcePointToRect converts them
            // with π/180. minAngle starts at 360, and 0 is returned when no difference falls below
            // it.
            int index = 0;
            double refAngle = Tekla2Solid.GetAngle(pnt.Y, pnt.Z);
            double minAngle = 360;
            for (int i = 0; i < pnts.Count; i++)
            {
                double tmpAngle = Tekla2Solid.GetAngle(pnts[i].Y, pnts[i].Z);
                double dis = Math.Abs(refAngle - tmpAngle);
                if (dis < minAngle)
                {
                    minAngle = dis;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// This is the rectangle variant: angles come from GetAngleRect measured against paraOut.
        /// Candidates that PointOnRectNoR finds on the inner rectangle paraOut.GetParaIn() within
        /// 0.1 are skipped, and if every candidate is skipped the result is index 0.
        /// </summary>
        public int GetOneClosedPnt_Angle_Rect(ref List<Point> pnts, Point pnt, RectPipPara paraOut)
        {
            int index = 0;
            double refAngle = Tekla2Solid.GetAngleRect(pnt, paraOut);
            double minAngle = 360;
            for (int i = 0; i < pnts.Count; i++)
            {
                if (Tekla2Solid.PointOnRectNoR(pnts[i], paraOut.GetParaIn(), 0.1))
                {
                    continue;
                }
                else
                {
                    double tmpAngle = Tekla2Solid.GetAngleRect(pnts[i], paraOut);
                    double dis = Math.Abs(refAngle - tmpAngle);
                    if (dis < minAngle)
                    {
                        minAngle = dis;
                        index = i;
                    }
                }
            }
            return index;
        }

        public Error.CodePage CreatePointPairs_Spline()
        {
            // Each inner spline sample is paired with the outer sample of the nearest angle.
            // Unlike CreatePointPairs, this path does no slot, side, start or winding handling,
            // and it always returns HE_OK.
            CreateCJHLoops();
            SampleLoops_Spline();
            List<Point> ptsInnerInverted = new List<Point>();
            List<Point> ptsOuterInverted = new List<Point>();

            for (int i = 0; i < m_sampleInnerPnts.Count; i++)
            {
                int closedOuterIndex = GetOneClosedPnt_Angle(ref m_sampleOuterPnts, m_sampleInnerPnts[i]);

                ptsInnerInverted.Add(m_sampleInnerPnts[i]);
                ptsOuterInverted.Add(m_sampleOuterPnts[closedOuterIndex]);
            }

            sampleInOutPts = new KeyValuePair<List<Point>, List<Point>>(ptsInnerInverted, ptsOuterInverted);

            return Error.CodePage.HE_OK;
        }

        public Error.CodePage CreatePointPairs()
        {
            CreateCJHLoops();
            SampleLoops();
            List<Point> ptsInnerInverted = new List<Point>();
            List<Point> ptsOuterInverted = new List<Point>();

            // "RO" pairs from inner to outer: the result has one entry per inner sample, and one
            // outer sample may serve several pairs.
            if (pipeProfileType == "RO")
            {
            
                // This is true if any inner sample lies on a slot, and it switches side-hole
                // matching from angle-only to a mix of distance and angle.
                bool isInnerContainSlot = false;
                for (int i = 0; i < m_isSlotForSampleInnerPnts.Count; i++)
                {
                    if (m_isSlotForSampleInnerPnts[i] == true)
                    {
                        isInnerContainSlot = true;
                        break;
                    }
                }

                for (int i = 0; i < m_sampleInnerPnts.Count; i++)
                {
                    int closedIndex = -1;

                    // Side 0 uses plain nearest distance. Side holes use angle matching. When the
                    // loop has slots, slot samples use distance instead, and other samples fall
                    // back to distance when the angle match lies more than 5 × m_thickness away
                    // (thickness 4 gives a limit of 20).
                    if (Side == 0)
                    {
                        closedIndex = GetOneClosedPnt(ref m_sampleOuterPnts, m_sampleInnerPnts[i]);
                    }
                    else
                    {
                        if (!isInnerContainSlot)
                            closedIndex = GetOneClosedPnt_Angle(ref m_sampleOuterPnts, m_sampleInnerPnts[i]);
                        else
                        {
                            if (m_isSlotForSampleInnerPnts[i])
                                closedIndex = GetOneClosedPnt(ref m_sampleOuterPnts, m_sampleInnerPnts[i]);
                            else
                            {
                                closedIndex = GetOneClosedPnt_Angle(ref m_sampleOuterPnts, m_sampleInnerPnts[i]);
                                double surveryDist = Distance.PointToPoint(m_sampleInnerPnts[i], m_sampleOuterPnts[closedIndex]);
                                if (surveryDist > 5 * m_thickness && isInnerContainSlot)
                                {
                                    closedIndex = GetOneClosedPnt(ref m_sampleOuterPnts, m_sampleInnerPnts[i]);
                                }
                            }
                        }
                    }
                 
                    ptsInnerInverted.Add(m_sampleInnerPnts[i]);
                    ptsOuterInverted.Add(m_sampleOuterPnts[closedIndex]);
                }

                // Both lists are rotated by the same startIndex, taken from the inner list's
                // highest-Z point, and are reversed together, so pair i stays matched. The lists
                // are reversed when IsSideHoleCCW rejects the inner winding for this side.
                if (Side == 1)
                {
                    double maxV = 0;
                    int startIndex = GetMaxZPntRPip(ref ptsInnerInverted, ref maxV);
                    if (startIndex != 0)
                    {
                        SetPOLStart(ref ptsInnerInverted, startIndex);
                        SetPOLStart(ref ptsOuterInverted, startIndex);
                    }
                    bool isCCW = IsSideHoleCCW(ref ptsInnerInverted, Side);
                    if (!isCCW)
                    {
                        ptsInnerInverted.Reverse();
                        ptsOuterInverted.Reverse();
                    }
                }
                else if (Side == -1)
                {
                    // Same steps as for Side 1; inside IsSideHoleCCW the opposite sign flips the
                    // reference X direction.
                    double maxV = 0;
                    int startIndex = GetMaxZPntRPip(ref ptsInnerInverted, ref maxV);
                    if (startIndex != 0)
                    {
                        SetPOLStart(ref ptsInnerInverted, startIndex);
                        SetPOLStart(ref ptsOuterInverted, startIndex);
                    }
                    bool isCCW = IsSideHoleCCW(ref ptsInnerInverted, Side);
                    if (!isCCW)
                    {
                        ptsInnerInverted.Reverse();
                        ptsOuterInverted.Reverse();
                    }
                }

                else
                {
                    // Any other Side, 0 included, gets no start rotation and uses the radial
                    // winding check of IsMidHoleCCW.
                    bool isCCW = IsMidHoleCCW(ref ptsInnerInverted);
                    if (!isCCW)
                    {
                        ptsInnerInverted.Reverse();
                        ptsOuterInverted.Reverse();
                    }
                }

                sampleInOutPts = new KeyValuePair<List<Point>, List<Point>>(ptsInnerInverted, ptsOuterInverted);
                
            }
            else if (pipeProfileType == "M")
            {
                // "M" pairs from outer to inner: there is one entry per outer sample, each taking
                // an inner sample, so the lists follow the denser outer sampling. The loop bound
                // comes from the outer slot flags.
                for (int i = 0; i < m_isSlotForSampleOuterPnts.Count; i++)
                {
                    int closedIndex = -1;
                    //槽孔直接用距离法
                    if (m_isSlotForSampleOuterPnts[i] || Side == 0)
                        closedIndex = GetOneClosedPnt(ref m_sampleInnerPnts, m_sampleOuterPnts[i]);
                    else
                    {
                        // A non-slot sample lying between two slot samples is treated as a slot
                        // sample. The bounds on i keep the neighbour lookups inside the list, so
                        // the first and last samples never take this path.
                        bool isSlot = i > 0 && i < m_isSlotForSampleOuterPnts.Count - 1 && m_isSlotForSampleOuterPnts[i - 1] &&
                            m_isSlotForSampleOuterPnts[i + 1];
                        if (isSlot)
                        {
                            closedIndex = GetOneClosedPnt(ref m_sampleInnerPnts, m_sampleOuterPnts[i]);
                        }
                        else
                        {
                            // Samples on the outer rectangle outline (tolerance 0.1) match across
                            // the wall. Where |Y| is within 0.1 of height/2, the inner point with
                            // the nearest Z on the same Y side is taken; otherwise the inner point
                            // with the nearest Y on the same Z side is taken.
                            bool isOnRect = Tekla2Solid.PointOnRectNoR(m_sampleOuterPnts[i], m_rectPara, 0.1);
                            if (isOnRect)
                            {
                                if (Math.Abs(Math.Abs(m_sampleOuterPnts[i].Y) - m_rectPara.height / 2) < 0.1)
                                {
                                    closedIndex = GetOneSameZPnt(ref m_sampleInnerPnts, m_sampleOuterPnts[i]);
                                }
                                else
                                {
                                    closedIndex = GetOneSameYPnt(ref m_sampleInnerPnts, m_sampleOuterPnts[i]);
                                }
                                // A match farther than 5 × plate_thickness is replaced by the
                                // nearest inner point by distance, e.g. plate_thickness 6 allows
                                // up to 30.
                                double surveryDist = Distance.PointToPoint(m_sampleOuterPnts[i], m_sampleInnerPnts[closedIndex]);
                                if (surveryDist > 5 * m_rectPara.plate_thickness)
                                {
                                    closedIndex = GetOneClosedPnt(ref m_sampleInnerPnts, m_sampleOuterPnts[i]);
                                }
                            }
                            else
                            {
                                // Samples off the outline use rectangle angle matching, with the
                                // same distance fallback.
                                closedIndex = GetOneClosedPnt_Angle_Rect(ref m_sampleInnerPnts, m_sampleOuterPnts[i], m_rectPara);
                                double surveryDist = Distance.PointToPoint(m_sampleOuterPnts[i], m_sampleInnerPnts[closedIndex]);
                                if (surveryDist > 5 * m_rectPara.plate_thickness)
                                {
                                    closedIndex = GetOneClosedPnt(ref m_sampleInnerPnts, m_sampleOuterPnts[i]);
                                }
                            }
                        }
                    }
                    
                    ptsOuterInverted.Add(m_sampleOuterPnts[i]);
                    ptsInnerInverted.Add(m_sampleInnerPnts[closedIndex]);

                }

                // Here the start and winding are settled on the outer list, using
                // GetMaxZPntRectPip so that among near-equal top points the one closest to Y = 0
                // is chosen. The inner list gets the identical rotation and reversal.
                if (Side == 1)
                {
                    double maxV = 0;
                    int startIndex = GetMaxZPntRectPip(ref ptsOuterInverted, ref maxV);
                    if (startIndex != 0)
                    {
                        SetPOLStart(ref ptsOuterInverted, startIndex);
                        SetPOLStart(ref ptsInnerInverted, startIndex);
                    }
                    bool isCCW = IsSideHoleCCW(ref ptsOuterInverted, Side);
                    if (!isCCW)
                    {
                        ptsOuterInverted.Reverse();
                        ptsInnerInverted.Reverse();
                    }

                }
                else if (Side == -1)
                {
                    double maxV = 0;
                    int startIndex = GetMaxZPntRectPip(ref ptsOuterInverted, ref maxV);
                    if (startIndex != 0)
                    {
                        SetPOLStart(ref ptsOuterInverted, startIndex);
                        SetPOLStart(ref ptsInnerInverted, startIndex);
                    }
                    bool isCCW = IsSideHoleCCW(ref ptsOuterInverted, Side);
                    if (!isCCW)
                    {
                        ptsOuterInverted.Reverse();
                        ptsInnerInverted.Reverse();
                    }

                }
                else
                {
                    bool isCCW = IsMidHoleCCW(ref ptsOuterInverted);
                    if (!isCCW)
                    {
                        ptsOuterInverted.Reverse();
                        ptsInnerInverted.Reverse();
                    }

                }
                // Key is inner and Value is outer, the same layout as the "RO" result.
                sampleInOutPts = new KeyValuePair<List<Point>, List<Point>>(ptsInnerInverted, ptsOuterInverted);
            }

          

            // HE_OK is returned for every profile type; for types other than "RO" and "M",
            // sampleInOutPts keeps its earlier value.
            return Error.CodePage.HE_OK;

        }

        /// <summary>
        /// Snaps a point onto a rounded rectangle centred on the Y-Z origin, with height along Y,
        /// width along Z and corner radius R; X is not touched. The straight spans reach ±(height/2
        /// - R) in Y and ±(width/2 - R) in Z.
        /// </summary>
        public Point ForcePointToRect(Point pt, RectPipPara rectPara)
        {
            Point newPt = pt;
            double height = rectPara.height;
            double width = rectPara.width;
            double R = rectPara.rounding_radius;

            double tmpY = height / 2 - R;
            double tmpZ = width / 2 - R;
            // A Y inside its straight span puts the point beside a Z face. Z snaps to +width/2
            // when positive and to -width/2 otherwise, so Z of exactly 0 goes to the negative
            // face. For example, height 100, width 60 and R 10 give spans of 40 and 20, and (Y=10,
            // Z=28) becomes Z=30.
            if (pt.Y >= tmpY * -1 && pt.Y <= tmpY)
            {
                if (pt.Z > 0) newPt.Z = width / 2;
                else newPt.Z = -width / 2;
            }
            else if (pt.Z >= tmpZ * -1 && pt.Z <= tmpZ)
            {
                // A Z inside its span snaps Y to ±height/2 in the same way; with the numbers
                // above, (Y=45, Z=5) becomes Y=50.
                if (pt.Y > 0) newPt.Y = height / 2;
                else newPt.Y = -height / 2;
            }
            else
            {
                // Only points strictly inside a corner region reach this branch, since boundary
                // values are caught by the earlier branches. The point is placed at distance R
                // from that corner's arc centre (±tmpY, ±tmpZ), at the angle GetAngle gives for
                // its offset. The angle is converted from degrees to radians, with sine used for Y
                // and cosine for Z.
                if (pt.Y > (tmpY) && pt.Z > (tmpZ))
                {
                    double ang = Tekla2Solid.GetAngle(pt.Y - (tmpY), pt.Z - (tmpZ)) * Math.PI / 180;
                    newPt.Y = (tmpY) + R * Math.Sin(ang);
                    newPt.Z = (tmpZ) + R * Math.Cos(ang);
                }
                else if (pt.Y > (tmpY) && pt.Z < -(tmpZ))
                {
                    double ang = Tekla2Solid.GetAngle(pt.Y - tmpY, pt.Z + tmpZ) * Math.PI / 180;
                    newPt.Y = (tmpY) + R * Math.Sin(ang);
                    newPt.Z = (-tmpZ) + R * Math.Cos(ang);
                }
                else if (pt.Y < -(tmpY) && pt.Z < -(tmpZ))
                {
                    double ang = Tekla2Solid.GetAngle(pt.Y + (tmpY), pt.Z + (tmpZ)) * Math.PI / 180;
                    newPt.Y = (-tmpY) + R * Math.Sin(ang);
                    newPt.Z = (-tmpZ) + R * Math.Cos(ang);

                }
                else if (pt.Y < -(tmpY) && pt.Z > (tmpZ))
                {
                    double ang = Tekla2Solid.GetAngle(pt.Y + (tmpY), pt.Z - (tmpZ)) * Math.PI / 180;
                    newPt.Y = (-tmpY) + R * Math.Sin(ang);
                    newPt.Z = (tmpZ) + R * Math.Cos(ang);
                }
            }
            return newPt;
        }

        /// <summary>
        /// Nearest search in a window around suggestIndex: it checks 2 × searchScope indices from
        /// suggestIndex - searchScope to suggestIndex + searchScope - 1, wrapping past the list
        /// ends. It falls back to the full scan when suggestIndex is negative or past the end, or
        /// when the list has no more than 2 × searchScope points. That last condition also ensures
        /// one wrap step is enough.
        /// </summary>
        public static int GetOneClosedPnt(ref List<Point> pnts, Point pnt, int suggestIndex,int searchScope=500)
        {
            int count = pnts.Count;
            if (!(suggestIndex >= 0 && pnts.Count > searchScope * 2) || suggestIndex > count - 1)
                return GetOneClosedPnt(ref pnts, pnt);
            int index = -1;
            int ss = suggestIndex - searchScope;
            double minDis = double.MaxValue;
            for (int i = 0; i < searchScope*2; i++)
            {
                // For example, with 1200 points, suggestIndex 100 and searchScope 500, ss runs
                // from -400 to 599, and -400 to -1 map to indices 800 to 1199.
                ss = suggestIndex - searchScope + i;
                if (ss > count - 1) ss -= count;
                if (ss < 0) ss = count + ss;
                double dis = Distance.PointToPoint(pnt, pnts[ss]);
                if (dis < minDis)
                {
                    minDis = dis;
                    index = ss;
                }
            }
            return index;
        }

        /// <summary>
        /// Angle version of the windowed search, with the same fallback and wrap rules. The first
        /// equally close angle in window order wins.
        /// </summary>
        public int GetOneClosedPnt_Angle(ref List<Point> pnts, Point pnt, int suggestIndex,int searchScope=500)
        {
            int count = pnts.Count;
            if (!(suggestIndex >= 0 && pnts.Count > searchScope * 2) || suggestIndex > count - 1)
                return GetOneClosedPnt_Angle(ref pnts, pnt);
            int index = -1;         
            double refAngle = Tekla2Solid.GetAngle(pnt.Y, pnt.Z);
               int ss = suggestIndex - searchScope;
               double minAngle = 360;
                for (int i = 0; i < searchScope * 2; i++)
                {
                    ss = suggestIndex - searchScope + i;
                    if (ss > count - 1) ss -= count;
                    if (ss < 0) ss = count + ss;
                    double tmpAngle = Tekla2Solid.GetAngle(pnts[ss].Y, pnts[ss].Z);
                    double dis = Math.Abs(refAngle - tmpAngle);
                    if (dis < minAngle)
                    {
                         minAngle = dis; 
                        index = ss;
                    }
                }
            return index;
        }
    }
}
