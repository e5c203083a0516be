/*
 * Builds a table of running distances along a polyline of Tekla points and closes it back to the
 * first point when the two ends are more than 0.1 apart. Segments at least 50 long that lie within
 * 5 degrees of the X axis count as slot segments, and both of their end items are flagged.
 * SamplePnts steps along the loop at a fixed interval. It finds each sample's segment with
 * GetStartIndexForADistance, places the sample with GetInterpolationPnt, hands it to
 * Tekla2Solid.ProjectPointToR when m_rad is positive, and records whether the sample lies on a
 * slot segment.
 */
using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;

namespace TeklaPlugin
{
    class CJHLoop
    {
        public List<LoopItem> m_loopItems = new List<LoopItem>(); 
        /// <summary>
        /// pnts needs at least one point, because the closing check reads its last element.
        /// </summary>
        public CJHLoop(List<Point> pnts)
        {
            double distAll = 0;
            for (int i=0;i<pnts.Count;i++)
            {
                LoopItem _loopItem = new LoopItem();
                _loopItem.index = i;
                
                if (i > 0)
                    distAll += Distance.PointToPoint(pnts[i], pnts[i - 1]);
                _loopItem.distanceToStartPoint = distAll;
                _loopItem.pnt = pnts[i];
                if(i>0)
                {
                    // Both ends of a qualifying segment are flagged, so a point is marked if
                    // either neighbouring segment qualifies.
                    if(IsSlotPnt(pnts[i-1],pnts[i]))
                    {
                        _loopItem.isSlotPnt = true;
                        if(i>0)
                        {
                            m_loopItems[i - 1].isSlotPnt = true;
                        }
                    }
                }
                m_loopItems.Add(_loopItem);
            }
            // The closing item repeats pnts[0] with index pnts.Count, so GetLoopLength includes
            // the closing edge. For a 100 by 100 square the distances are 0, 100, 200, 300 and
            // then 400.
            if(Distance.PointToPoint(pnts[pnts.Count-1],pnts[0])> 0.1)
            {
                distAll += Distance.PointToPoint(pnts[pnts.Count - 1], pnts[0]);
                LoopItem _loopItem = new LoopItem();
                _loopItem.index = pnts.Count;
                _loopItem.distanceToStartPoint = distAll;
                _loopItem.pnt = pnts[0];
                if(IsSlotPnt(pnts[pnts.Count-1],pnts[0]))
                {
                    m_loopItems[m_loopItems.Count - 1].isSlotPnt = true;
                    _loopItem.isSlotPnt = true;
                }
                m_loopItems.Add(_loopItem);
            }
        }
        public class LoopItem
        {
            public int index;
            public double distanceToStartPoint;
            public Point pnt;
            public bool isSlotPnt;
        }
        public double GetLoopLength()
        {
            return m_loopItems[m_loopItems.Count - 1].distanceToStartPoint;
        }
        public static Point GetInterpolationPnt(Point start,Point end,double distToStart)
        {
            Point pnt = new Point();
            double dist = Distance.PointToPoint(start, end);
            // Moves the fraction distToStart/dist of the way from start toward end, one axis per
            // line.
            pnt.X = start.X + (end.X - start.X) * distToStart / dist;
            pnt.Y = start.Y + (end.Y - start.Y) * distToStart / dist;
            pnt.Z = start.Z + (end.Z - start.Z) * distToStart / dist;
            return pnt;
        }
        /// <summary>
        /// Returns the last segment whose half-open range [start, next) holds distance, or -1 if
        /// none does. A distance equal to the full loop length therefore returns -1.
        /// </summary>
        public Int32 GetStartIndexForADistance(double distance)
        {
            int index = -1;
            for(int i=0;i<m_loopItems.Count-1;i++)
            {
                if (distance >= m_loopItems[i].distanceToStartPoint && distance < m_loopItems[i + 1].distanceToStartPoint)
                    index = i;
            }
            return index;
        }
        public Int32 SamplePnts(double stepDistance,ref List<Point> outPnts,ref List<bool> sampleIsSlot)
        {
            // With a length of 400 and a step of 100 this gives 5 samples. The one at 400 gets
            // index -1 and is skipped.
            int count = (int)(GetLoopLength() / stepDistance) + 1;
            for(int i=0;i<count;i++)
            {
                int sPntIndex = GetStartIndexForADistance(stepDistance * i);
                if (sPntIndex < 0)
                    continue;
                double distToStart = stepDistance * i;
                // Converts the loop distance into a distance along the segment. Item 0 sits at
                // distance 0, so it needs no offset.
                if (sPntIndex > 0)
                    distToStart -= m_loopItems[sPntIndex].distanceToStartPoint;
                Point pnt = GetInterpolationPnt(m_loopItems[sPntIndex].pnt, m_loopItems[sPntIndex + 1].pnt, distToStart);
                if(m_rad>0)
                {
                    Tekla2Solid.ProjectPointToR(ref pnt, m_rad);
                }
                outPnts.Add(pnt);
                // A short segment lying between two slot segments is also reported as a slot here,
                // since both of its ends are flagged.
                if (m_loopItems[sPntIndex].isSlotPnt && m_loopItems[sPntIndex + 1].isSlotPnt)
                    sampleIsSlot.Add(true);
                else
                    sampleIsSlot.Add(false);
            }
            // Results are appended to the ref lists, which are not cleared first.
            return 0;
        }
        public static bool IsSlotPnt(Point prePnt,Point thisPnt)
        {
            double dist= Distance.PointToPoint(prePnt, thisPnt);
            if (dist < 50)
                return false;
            Vector vec = new Vector(thisPnt.X - prePnt.X, thisPnt.Y - prePnt.Y, thisPnt.Z - prePnt.Z);
            double dAngle = vec.GetAngleBetween(new Vector(1,0,0));
            // Both the +X and -X directions qualify.
            if (Math.Abs(dAngle) < 5 * Math.PI / 180 || Math.Abs(Math.PI - dAngle) < 5 * Math.PI / 180)
                return true;
            else
                return false;
        }
        public RectPipPara m_rectPara = new RectPipPara();
        public double m_rad = 0;
    }
}
