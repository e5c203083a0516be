/*
 * Turns a beam's boundary geometry, given as faces of vertex loops, into a .solid file of end cuts
 * for a round ("RO") or rectangular ("M") pipe section. Tekla2PIP drives the pipeline: it reads
 * the section sizes, drops loops that lie wholly on the pipe skin, groups the remaining loops into
 * clusters by shared vertices, orders the clusters along X, and extracts ordered inner and outer
 * key points for each cluster. It then samples those points through HoleData and passes the point
 * pairs to the clrJH solid writers. Tolerances come from the static m_rpipParm, which every
 * instance shares. When debug.txt exists in the working directory, each stage also writes its
 * points as 3DPoly blocks to a .scr file through Write.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using ErrorCode;
using Tekla.Structures.Geometry3d;
using Tekla.Structures;
using Tekla.Structures.Model;
using System.IO;
using ClrJHCom;

namespace TeklaPlugin
{
	/// <summary>
	/// The geometry helpers treat Y and Z as the section plane, so a radius is sqrt(Y²+Z²), and
	/// treat X as the length direction. The instance methods share m_streamWriter for debug output.
	/// </summary>
	class Tekla2Solid
	{
		/// <summary>
		/// Static, so every instance reads the same m_yuanDu, m_secTol, m_minDistFromHoleToEnd,
		/// m_maxSlot and m_segLen. Tekla2PIP uses whatever values it holds at the moment it runs.
		/// </summary>
		public static CRPipUIParm m_rpipParm = new CRPipUIParm();

		public Tekla2Solid(string solidName)
		{
			// The debug stream is opened only here. m_streamWriter stays null unless debug.txt
			// already exists when the object is built, and FileMode.Create overwrites an earlier
			// solidName.scr.
			if (File.Exists("debug.txt"))
			{
				m_fileStream = new FileStream(solidName + ".scr", FileMode.Create);
				m_streamWriter = new StreamWriter(m_fileStream);
			}
		}

		/// <summary>
		/// Swaps two entries in place. Both sort helpers below use it.
		/// </summary>
		public static void Swap<T>(IList<T> list, int indexA, int indexB)
		{
			T tmp = list[indexA];
			list[indexA] = list[indexB];
			list[indexB] = tmp;
		}
		/// <summary>
		/// Values within ±0.001 become 0, and everything else is truncated toward zero to three
		/// decimals. For example, 1.23456 → (Int64)1234.56 = 1234 → 1.234, and -1.23456 → -1.234.
		/// This lets the sign tests in GetAngle ignore numeric noise.
		/// </summary>
		public static double Omit(double invalue)
		{
			if (invalue < 0.001 && invalue > -0.001) return 0;
			return (Int64)(invalue * 1000) / 1000.0; 
		}
		/// <summary>
		/// Gives the polar angle of (Y, Z) in degrees, measured from +Z and running negative
		/// through -Y. The inverse is Y = r·sin(a), Z = r·cos(a), as ProjectPointToR uses.
		/// Examples: (0,1) → 0; (-1,1) → -45; (-1,0) → -90; (-1,-1) → 45-180 = -135; (1,-1) →
		/// -45-180 = -225; (1,0) → -270; (1,1) → 45-360 = -315. Results therefore fall near the
		/// range 0 to -360. A tiny positive Y that Omit rounds to 0 is not shifted and gives a tiny
		/// positive angle.
		/// </summary>
		public static double GetAngle(double Y, double Z)
		{
			double a = 0;
			double Angle = 0;
			if (Omit(Z) > 0)
			{ 
				a = Math.Atan(Y / Z);
				Angle = (a * 180) / Math.PI;
				// Quadrant Y>0, Z>0 is moved below -270 so the angle keeps decreasing continuously
				// past -270 instead of jumping back to +45.
				if (Omit(Y) > 0) Angle = Angle - 360;
			}
			else if (Omit(Z) == 0) 
			{
				if (Omit(Y) > 0) Angle = -270;
				else if (Omit(Y) < 0) Angle = -90;
				else { Angle = 0; }
			}
			else
			{
				a = Math.Atan(Y / Z);
		        Angle = ((a * 180) / Math.PI) - 180;
			}
			return Angle;
		}
		/// <summary>
		/// Same angle, but measured about offsetPnt instead of the section origin, which places a
		/// point on a rounded corner arc.
		/// </summary>
		public static double GetAngleRect(double Y, double Z,Point offsetPnt)
		{
			return GetAngle(Y - offsetPnt.Y, Z - offsetPnt.Z);
		}
		/// <summary>
		/// Finds the corner-arc centre for the point's quadrant and measures the point's angle
		/// around it.
		/// </summary>
		public static double GetAngleRect(Point pnt, RectPipPara paraOut)
		{
			Point offsetPnt = GetOffsetPnt(pnt.Y, pnt.Z, paraOut);
			return GetAngleRect(pnt.Y, pnt.Z, offsetPnt);
		}
		/// <summary>
		/// Returns the centre of the corner arc in the quadrant of (Y, Z), at (±(height/2 -
		/// rounding_radius), ±(width/2 - rounding_radius)). Example: height 200, width 100, radius
		/// 10, with Y&gt;0 and Z&gt;0, gives (0, 90, 40). If Y or Z is exactly 0, no branch matches
		/// and the origin is returned.
		/// </summary>
		public static Point GetOffsetPnt(double Y, double Z, RectPipPara paraOut)
		{
			Point pnt = new Point(0, 0, 0);
			if (Y > 0 && Z > 0)
			{
				pnt.X = 0;
				pnt.Y = paraOut.height / 2 - paraOut.rounding_radius;
				pnt.Z = paraOut.width / 2 - paraOut.rounding_radius;
			}
			else if (Y > 0 && Z < 0)
			{
				pnt.X = 0;
				pnt.Y = paraOut.height / 2 - paraOut.rounding_radius;
				pnt.Z = -(paraOut.width / 2 - paraOut.rounding_radius);
			}
			else if (Y < 0 && Z < 0)
			{
				pnt.X = 0;
				pnt.Y = -(paraOut.height / 2 - paraOut.rounding_radius);
				pnt.Z = -(paraOut.width / 2 - paraOut.rounding_radius);
			}
			else if (Y < 0 && Z > 0)
			{
				pnt.X = 0;
				pnt.Y = -(paraOut.height / 2 - paraOut.rounding_radius);
				pnt.Z = (paraOut.width / 2 - paraOut.rounding_radius);
			}
			return pnt;
		}
		/// <summary>
		/// Sorts the inclusive range begin..end by X with an exchange sort. The direction is chosen
		/// from the X values just outside the range. left is the point before begin, or points[0]
		/// when begin is 0. right is the point after end, or the last point when end is the last
		/// index. The range needs at least two points, because points[begin+1] is read.
		/// </summary>
		public static void SortPointsByX(ref List<Point> points, int begin, int end)
		{
			double left;
			double right;
			if (begin == 0)
				left = points[0].X;
			else
				left = points[begin - 1].X;
			if (end == points.Count - 1)
				right = points[points.Count-1].X;
			else
				right = points[end + 1].X;
			for (int i = begin; i <= end; ++i)
				for (int j = i + 1; j <= end; ++j)
				{
					// Sorts descending when left > right, so the run continues from a larger
					// neighbour toward a smaller one. When left == right, it also sorts descending
					// if the first point of the run is farther from left than the second. In every
					// other case it sorts ascending.
					if (left>right || (left==right && Math.Abs(left-points[begin].X)>Math.Abs(left-points[begin+1].X)))
					{
						if (points[j].X > points[i].X)
							Swap(points, i, j);
					}
					else
					{
						if (points[j].X < points[i].X)
							Swap(points, i, j);
					}
				}
		}
		//Test what the segment is ( line Or not). returns 0 if tests fail.
		public int GotXLine(List<Point> VertexArray, double dis)
		{
			// Finds the first edge that is nearly parallel to X: Y and Z each change by less than
			// 1 and the edge is longer than dis. dis is never below 10, so short edges never
			// count. Only consecutive vertices are checked, and the closing edge from the last
			// vertex back to the first is not. Index 0 cannot mark a hit, so 0 means that none was
			// found.
			if (dis < 10) dis = 10.0;
			for (int vertIndex = 1; vertIndex < VertexArray.Count; ++vertIndex)
			{
				double disy = Math.Abs(VertexArray[vertIndex].Y - VertexArray[vertIndex - 1].Y);
				double disz = Math.Abs(VertexArray[vertIndex].Z - VertexArray[vertIndex - 1].Z);
				double dist = Distance.PointToPoint(VertexArray[vertIndex], VertexArray[vertIndex - 1]);
				if (disy < 1 && disz < 1 && dist > dis)
				{
					return vertIndex;
		    	}
			}
			return 0;
		}
		/// <summary>
		/// True when the radii sqrt(Y²+Z²) of all vertices differ by less than TOL, which is raised
		/// to at least 1. For example, radii 99.6, 100.2 and 100.4 span 0.8 and pass. An empty list
		/// throws on VertexArray[0].
		/// </summary>
		private bool AllPointsOnSameR(List<Point> VertexArray, double TOL)
		{
			
			if (TOL < 1) TOL = 1;
			double r =  Math.Sqrt(VertexArray[0].Y * VertexArray[0].Y + VertexArray[0].Z * VertexArray[0].Z);
			double rMin = r, rMax = r;
			for (int vertIndex = 1; vertIndex < VertexArray.Count; ++vertIndex)
			{
				r = Math.Sqrt(VertexArray[vertIndex].Y * VertexArray[vertIndex].Y + VertexArray[vertIndex].Z * VertexArray[vertIndex].Z);
				if (r > rMax) rMax = r; else if (r < rMin) rMin = r;
			}
			if (Math.Abs(rMax - rMin) < TOL) return true;
			return false;
		}
		/// <summary>
		/// Detects a round-pipe skin loop. All points must share one radius within 1.2, and at
		/// least one consecutive edge must run along X (Y and Z change by less than 1.2) for longer
		/// than dis.
		/// </summary>
		private bool LongBoxOnSameR(List<Point> VertexArray, double dis)
		{
			double TOL = 1.2;
			if (AllPointsOnSameR(VertexArray, TOL))
			{
				for (int vertIndex = 1; vertIndex < VertexArray.Count; ++vertIndex)
				{
					if (Math.Abs(VertexArray[vertIndex].Y - VertexArray[vertIndex - 1].Y) < TOL
						&& Math.Abs(VertexArray[vertIndex].Z - VertexArray[vertIndex - 1].Z) < TOL
						&& Distance.PointToPoint(VertexArray[vertIndex], VertexArray[vertIndex - 1]) > dis)
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Collects into PV the loops that are not pipe skin. pntArray is created once per face, so
		/// the vertices of a face's later loops are appended after those of its earlier loops. The
		/// test after each loop checks the whole list accumulated so far. This method always
		/// returns OK.
		/// </summary>
		public ErrorCode.Error.CodePage get_pv_from_TB(ref TeklaBeam TB,ref List<List<Point>> PV, ProfileAttributes pa, double len)
		{
			for (int i = 0; i < TB.faceVec.Count; ++i)
			{
				TeklaFace tf = TB.faceVec[i];
				List<Point> pntArray = new List<Point>();
				for (int j = 0; j < tf.loopVec.Count; ++j)
				{
					TeklaLoop tloop = tf.loopVec[j];
					for (int k = 0; k < tloop.vertexVec.Count; ++k)
					{
						TeklaVertex tv = tloop.vertexVec[k];
						Point point = new Point(tv.point.X, tv.point.Y, tv.point.Z);
						pntArray.Add(point);
					}
					// For "M", a loop with a long X-parallel edge whose points all lie on the
					// outer or inner rectangle is skin and is skipped. For "RO", LongBoxOnSameR
					// decides. Any other profile type adds nothing, so Tekla2PIP then returns
					// 1007.
					if (pa.ProfileType == "M")
					{
						if (GotXLine(pntArray, len) > 0 && AllPointsOnRectSurface(pntArray, pa.rect, len)) continue;
						PV.Add(pntArray);
					}
					else if (pa.ProfileType == "RO")
					{
						if (LongBoxOnSameR(pntArray, len)) continue;
						PV.Add(pntArray);
					}
				}
			}
			return ErrorCode.Error.CodePage.OK;
		}
		/// <summary>
		/// True if pt lies within Tol of any vertex of pol. Edges are not tested, so the match is
		/// by shared vertex only.
		/// </summary>
		public bool GetPointInPOL(Point pt, List<Point> pol, double Tol = 0.1)
		{
			for (int iPnt = 0; iPnt < pol.Count; ++iPnt)
			{
				if (Distance.PointToPoint(pt, pol[iPnt]) < Tol) return true;
			}
			return false;
		}
		/// <summary>
		/// Returns -1 when test touches the first polyline of v, 1 when it touches the last, and 0
		/// otherwise. The caller uses these to prepend or append.
		/// </summary>
		public int IsConnected(ref List<List<Point>> v, List<Point> test,bool Next)
		{
			int res = 0;
			for (int i = 0; i < test.Count; ++i)
			{
				// Chain mode checks only the two ends of v with a 0.1 tolerance. With several
				// polylines the first one is checked before the last, so a loop touching both ends
				// returns -1. With exactly one polyline only 1 can be returned.
				if (Next)  //for connected segments.
				{
					double t = 0.1;
					if (v.Count > 1)
					{
						bool a = GetPointInPOL(test[i], v[0], t);
						if (a) return -1;
						bool b = GetPointInPOL(test[i], v[v.Count - 1], t);
						if (b) return 1;
					}
					else if (v.Count == 1)
					{
						bool b = GetPointInPOL(test[i], v[v.Count - 1], t);
						if (b) return 1;
					}
				}
				else//for holes
				{
					// Hole mode counts contact with any polyline in v. It uses the wider
					// m_minDistFromHoleToEnd tolerance, so loops that are near each other but
					// share no exact vertex still join one cluster.
					for (int j = 0; j < v.Count; ++j)
						if (GetPointInPOL(test[i], v[j],m_rpipParm.m_minDistFromHoleToEnd)) return 1;
				}
			}
			return res;
		}
		/// <summary>
		/// Greedily splits In into clusters. It takes the first remaining loop, then repeatedly
		/// moves in any loop that IsConnected links to the cluster, until a full pass finds none.
		/// In is emptied as a side effect. The return value is vec.Count, so any entries that vec
		/// held before the call are included.
		/// </summary>
		public int SeperateHoles(List<List<Point>> In, ref List<List<List<Point>>> vec,bool MustNextToIt)
		{
			while 	(In.Count > 0)
			{
				List<List<Point>> OutThis = new List<List<Point>>();
				OutThis.Clear();
				OutThis.Add(In[0]);
				In.RemoveAt(0);
				while (In.Count > 0)
				{
					bool f = false;
					for (int i = 0; i < In.Count; ++i)
					{
						if (IsConnected(ref OutThis, In[i],MustNextToIt) == 1)
						{
							f = true;
							OutThis.Add(In[i]);
							In.RemoveAt(i);
							break;
						}
						// Only reachable in chain mode, because hole mode never returns -1. A loop
						// linked at the front of the cluster is inserted at position 0 to keep the
						// chain ordered.
						if (IsConnected(ref OutThis, In[i],MustNextToIt) == -1)
						{
							f = true;
							OutThis.Insert(0,In[i]);
							In.RemoveAt(i);
							break;
						}
					}
					// Ends the cluster when a pass added nothing or no loops are left. Otherwise
					// scanning restarts from index 0, because removing an entry shifted the
					// indices.
					if (!(f && In.Count > 0))
						break;
				}
				vec.Add(OutThis);
			}
			return vec.Count;
		}
		/// <summary>
		/// Returns the largest or smallest X over every point of every polyline. Both In and In[0]
		/// must be non-empty, because In[0][0] seeds the search.
		/// </summary>
		public double GetPolLimit(List<List<Point>> In, bool Max)
		{
			double xLimit = In[0][0].X;
			for (int i = 0; i < In.Count;++i )
			{
				List<Point> tempP = In[i];
				for (int j = 0; j < tempP.Count; ++j)
				{
					if (Max)
					{
						if (tempP[j].X > xLimit) xLimit = tempP[j].X;
					}
					else
					{
						if (tempP[j].X < xLimit) xLimit = tempP[j].X;
					}
				}
			}
			return xLimit;
		}
		/// <summary>
		/// Orders clusters in place and returns the same list. First it sorts by maximum X, largest
		/// first. Then it moves the cluster with the smallest minimum X to the end, and reverses
		/// the list when FromRightToLeft is false. Example with (minX, maxX) values A(0,40),
		/// B(1000,1100), C(1960,2000): after sorting the order is C, B, A. A has the smallest
		/// minimum and is already last. Reversing gives A, B, C. An empty list throws at In[0].
		/// </summary>
		public List<List<List<Point>>> SortPolVecByX(List<List<List<Point>>> In, bool FromRightToLeft)
		{
			//firse sort by max x, from bigger to smaller
			for (int i = 0; i < In.Count; ++i)
			{
				for (int j = i+1; j < In.Count; ++j)
				{
					if (GetPolLimit(In[i], true) < GetPolLimit(In[j], true))
					{
						List<List<Point>> temp = In[i];
						In[i] = In[j];
						In[j] = temp;
					}
				}
			}

			//now, choose the pol with the smallest x.
			int nMostPriorPol = 0;
			// The cluster reaching lowest in X becomes the end cluster, even if its maximum X
			// would have placed it elsewhere.
			double min = GetPolLimit(In[0], false);
			for (int i = 1; i < In.Count; ++i)
			{
				if (GetPolLimit(In[i], false) < min)
				{
					min = GetPolLimit(In[i], false);
					nMostPriorPol = i;
				}
			}
			//move the nMostPriorPol to the end.
			List<List<Point>> temp1 = In[nMostPriorPol];
			In.RemoveAt(nMostPriorPol);
			In.Add(temp1);
			if (!FromRightToLeft)
			{
				In.Reverse();
			}
			return In;
		}
		/// <summary>
		/// Keeps the point's angle about the X axis and sets its radius to r. X is left unchanged.
		/// </summary>
		public static void ProjectPointToR(ref Point pnt,double r)
		{
			double ang = GetAngle(pnt.Y, pnt.Z);
			ang = ang * Math.PI / 180;
			pnt.Y = r * Math.Sin(ang);
			pnt.Z = r * Math.Cos(ang);
		}
		/// <summary>
		/// Appends to segments each loop edge, including the closing edge from the last vertex to
		/// the first, whose two endpoints lie within Tol of radius r. The edge's midpoint must also
		/// lie within Tol of r. The return value is always 0.
		/// </summary>
		public uint get_segments_on_r(ref List<List<Point>> segments, List<Point> inputLoop, double r, double segLen, double Tol = 1.0)
		{
			if (inputLoop.Count == 0)
				return 0;
			bool bLastIn = false;
			for (int i = 0; i < inputLoop.Count; ++i)
			{
				Point pnt = inputLoop[i];
				double dis = Math.Sqrt(pnt.Y * pnt.Y + pnt.Z * pnt.Z);
				if (Math.Abs(dis - r) < Tol)
				{
					if (i >= 1)
					{
						if (bLastIn)
						{
							Point pnt2 = new Point();
							pnt2.X = (inputLoop[i - 1].X + inputLoop[i].X) / 2;
							pnt2.Y = (inputLoop[i - 1].Y + inputLoop[i].Y) / 2;
							pnt2.Z = (inputLoop[i - 1].Z + inputLoop[i].Z) / 2;
							double dis2 = Math.Sqrt(pnt2.Y * pnt2.Y + pnt2.Z * pnt2.Z);
							// The midpoint test rejects chords that cut across the circle. With r
							// = 100, endpoints at (0,100) and (100,0) have their midpoint at a
							// radius of about 70.7 and are dropped. Endpoints 2° apart have their
							// midpoint at about 99.985 and are kept.
							if (Math.Abs(dis2 - r) < Tol)
							{
								List<Point> seg = new List<Point>();
								seg.Add(inputLoop[i - 1]);
								seg.Add(inputLoop[i]);
								segments.Add(seg);
							}
						}
						bLastIn = true;
					}
					else
						bLastIn = true;
				}
				else
					bLastIn = false;
			}
			// Handles the closing edge. It is tested only when the last vertex was on r. With a
			// single vertex on r, this adds a zero-length segment from that point to itself.
			if (bLastIn)
			{
				Point pnt2 = inputLoop[0];
				double dis2 = Math.Sqrt(pnt2.Y * pnt2.Y + pnt2.Z * pnt2.Z);
				if (Math.Abs(dis2 - r) < Tol)
				{
					Point pnt = new Point();
					pnt.X = (inputLoop[inputLoop.Count - 1].X + inputLoop[0].X) / 2;
					pnt.Y = (inputLoop[inputLoop.Count - 1].Y + inputLoop[0].Y) / 2;
					pnt.Z = (inputLoop[inputLoop.Count - 1].Z + inputLoop[0].Z) / 2;
					double dis = Math.Sqrt(pnt.Y * pnt.Y + pnt.Z * pnt.Z);
					if (Math.Abs(dis - r) < Tol)
					{
						List<Point> seg = new List<Point>();
						seg.Add(inputLoop[inputLoop.Count-1]);
						seg.Add(inputLoop[0]);
						segments.Add(seg);
					}
				}
			}
			return 0;
		}
		/// <summary>
		/// Counts the segments that have an end at pnt2 (within 0.1) and whose other end is not
		/// pnt1. This is the number of ways the path can continue past pnt2 without turning back to
		/// pnt1.
		/// </summary>
		public int GetConnectedSegmentsCount(Point pnt2, Point pnt1,ref List<List<Point>> segments)
		{
			int resut = 0;
			for (int i = 0; i < segments.Count; ++i)
			{
				if (Distance.PointToPoint(pnt2, segments[i][0]) < 0.1)
				{
					if (Distance.PointToPoint(pnt1, segments[i][1]) > 0.1)
					{
						++resut;
						continue;
					}
				}
				if (Distance.PointToPoint(pnt2, segments[i][1]) < 0.1)
				{
					if (Distance.PointToPoint(pnt1, segments[i][0]) > 0.1)
					{
						++resut;
					}
				}
			}
			return resut;
		}
		/// <summary>
		/// True when the two two-point segments have matching endpoints within 0.01, in either
		/// order.
		/// </summary>
		public bool IsSameSegment(List<Point> a,List<Point> b)
		{
			if (Distance.PointToPoint(a[0], b[0]) < 0.01 && 
				Distance.PointToPoint(a[1], b[1]) < 0.01)
				return true;
			else if (Distance.PointToPoint(a[0], b[1]) < 0.01 && 
				Distance.PointToPoint(a[1], b[0]) < 0.01) 
				return true;
			else 
				return false;
		}
		/// <summary>
		/// Finds a seed for chaining: the first segment whose start touches exactly one other
		/// segment and whose end touches exactly one other segment, so it sits inside a simple
		/// chain. If no segment qualifies, index 0 is returned.
		/// </summary>
		public int GetSeedIndex(ref List<List<Point>> segments)
		{
			int res = 0;
			for (int i = 0; i < segments.Count;++i)
			{
				int ib = 0;
				int ie = 0;
				for (int j = 0; j < segments.Count;++j)
				{
					if(i==j)
						continue;
					// Duplicate copies of the same segment are ignored so they do not raise the
					// neighbour counts.
					if(IsSameSegment(segments[i], segments[j]))
						continue;
					if (Distance.PointToPoint(segments[i][0], segments[j][0]) < 0.01 ||
						Distance.PointToPoint(segments[i][0], segments[j][1]) < 0.01 )
					{
						++ib;
					}
					if (Distance.PointToPoint(segments[i][1], segments[j][0]) < 0.01  ||
						Distance.PointToPoint(segments[i][1], segments[j][1]) < 0.01)
					{
						++ie;
					}
				}
				if (ib == 1 && ie == 1)
				{
					res = i;
					break;
				}
			}
			return res;
		}
		/// <summary>
		/// For one cluster of a round pipe, builds the ordered key points on the inner radius R-T
		/// and the outer radius R. outValue.Key holds the inner points and outValue.Value the outer
		/// points. On an early error return, outValue keeps its default with a null Key, which
		/// Tekla2PIP checks.
		/// </summary>
		public ErrorCode.Error.CodePage get_in_out_pair_segments(List<List<Point>> inValue, ref KeyValuePair<List<Point>, List<Point>> outValue, double R, double T, int Side)
		{
			List<Point> loopIn = new List<Point>();
			List<Point> loopOut = new List<Point>();
			List<List<Point>> inVector = new List<List<Point>>();
			List<List<Point>> outVector = new List<List<Point>>();
			for (int i = 0; i < inValue.Count; ++i)
			{
				List<Point> p = inValue[i];
				// Every loop of the cluster adds its on-circle edges to both lists. The match
				// tolerance is T·m_yuanDu.
				get_segments_on_r(ref inVector, p, R - T, 2.0, T * m_rpipParm.m_yuanDu); 
				get_segments_on_r(ref outVector, p, R, 2.0, T * m_rpipParm.m_yuanDu); 
			}
			// At least three edges per surface are needed to form a cut contour. Fewer returns
			// code 1010 for the inner surface or 1011 for the outer one.
			if (inVector.Count < 3) return (ErrorCode.Error.CodePage)1010;
			if (outVector.Count < 3) return (ErrorCode.Error.CodePage)1011;
			if (File.Exists("debug.txt"))
			{
				for (int j = 0; j < inVector.Count; ++j)
				{
					List<Point> pp = inVector[j];
					Write(ref m_streamWriter, "4_chouke_inner", ref pp, j + 1);
				}
				for (int j = 0; j < outVector.Count; ++j)
				{
					List<Point> pp = outVector[j];
					Write(ref m_streamWriter, "4_chouke_outer", ref pp, j + 1);
				}
			}
			// The seed is removed before chaining so that JHCOM_FindLoopsFromCurve does not find
			// it again among the candidates.
			int index = GetSeedIndex(ref inVector);
			List<Point> seedInner = inVector[index];
			inVector.RemoveAt(index);
			List<List<Point>> resInner = new List<List<Point>>();
			List<bool> dirsInner = new List<bool>();
			JHCOM_FindLoopsFromCurve(ref seedInner, ref inVector, ref resInner, ref dirsInner);
			index = GetSeedIndex(ref outVector);
			List<Point> seedOut = outVector[index];
			outVector.RemoveAt(index);
			List<List<Point>> resouter = new List<List<Point>>();
			List<bool> dirsOut = new List<bool>();
			JHCOM_FindLoopsFromCurve(ref seedOut, ref outVector, ref resouter, ref dirsOut);
			///set resault key point 
			if (File.Exists("debug.txt"))
			{
				for (int j = 0; j < resInner.Count;++j )
				{
					List<Point> pp = resInner[j];
					Write(ref m_streamWriter, "5_sort_inner", ref pp, j+1);
				}

				for (int j = 0; j < resouter.Count;++j )
				{
					List<Point> pp = resouter[j];
					Write(ref m_streamWriter, "5_sort_outer", ref pp, j + 1);
				}
			}

			loopIn.Clear();
			loopOut.Clear();
			// The key points are the first point of each chained segment, plus the last point of
			// the final segment. For example, chained segments [a,b], [b,c], [c,d] give the key
			// points a, b, c, d.
			for (int j = 0; j < resInner.Count;++j )
			{
				loopIn.Add(resInner[j][0]);
				if (j == resInner.Count - 1)
				{
					loopIn.Add(resInner[j][1]);
				}
			}
			for (int j = 0; j < resouter.Count;++j )
			{
				loopOut.Add(resouter[j][0]);
				if (j == resouter.Count - 1)
				{
					loopOut.Add(resouter[j][1]);
				}
			}

			// Orients the key points by end. Side -1 makes the angle decrease from the first point
			// to the second. Side 1 makes it increase. Side 0 keeps the chain order. The inner and
			// outer lists are oriented separately.
			if (Side == -1)
			{
				if (GetAngle(loopIn[0].Y, loopIn[0].Z) > GetAngle(loopIn[1].Y, loopIn[1].Z)) loopIn.Reverse();
				if (GetAngle(loopOut[0].Y, loopOut[0].Z) > GetAngle(loopOut[1].Y, loopOut[1].Z)) loopOut.Reverse();
			}
			else if (Side == 1)
			{
				if (GetAngle(loopIn[0].Y, loopIn[0].Z) < GetAngle(loopIn[1].Y, loopIn[1].Z)) loopIn.Reverse();
				if (GetAngle(loopOut[0].Y, loopOut[0].Z) < GetAngle(loopOut[1].Y, loopOut[1].Z)) loopOut.Reverse();
			}
			outValue = new KeyValuePair<List<Point>, List<Point>>(loopIn, loopOut);

			if (File.Exists("debug.txt"))
			{
				Write(ref m_streamWriter, "6_sort_key_point_outer", ref loopOut, 1);
				Write(ref m_streamWriter, "6_sort_key_point_inner", ref loopIn, 1);
			}
			return ErrorCode.Error.CodePage.OK;
		}
		/// <summary>
		/// Reads the section sizes. For "RO", the profile's diameter and thickness must agree with
		/// Dimension1 and Dimension2 within 2 and 1; if they do, the profile values replace them,
		/// and otherwise code 1012 is returned. For "M", T becomes the plate thickness and D stays
		/// Dimension1. Other types return OK unchanged.
		/// </summary>
		public ErrorCode.Error.CodePage load_beam_info(ref TeklaBeam TB, ref double D, ref double T
			, ref ProfileAttributes pa,ref string NewType)
		{
			D = TB.Dimension1; 
			T = TB.Dimension2; 
			pa = TB.ProfileAttributes;
			
			NewType = pa.ProfileType;
			if (NewType == "RO")
			{
				Double tD = pa.pipe.diameter;
				Double tT = pa.pipe.plate_thickness;
				if (Math.Abs(tD - D) > 2 || Math.Abs(tT - T) > 1)
				{
					return (ErrorCode.Error.CodePage)1012;
				}
				D = tD;
				T = tT;
			}
			else if(NewType=="M")
			{
				T = pa.rect.plate_thickness;
				// A rectangular section with no rounding gets a radius of twice the plate
				// thickness. For example, T = 5 gives a radius of 10, which the corner tests then
				// use.
				if(pa.rect.rounding_radius == 0)
					pa.rect.rounding_radius = 2 * T;
			}
			return ErrorCode.Error.CodePage.OK;
		}
		/// <summary>
		/// Runs the whole conversion for one beam and returns OK or the first error code met. The
		/// stages run in a fixed order because each one consumes the previous one's output: section
		/// info, skin removal, clustering, ordering, key-point extraction, sampling, file write.
		/// </summary>
		public ErrorCode.Error.CodePage Tekla2PIP(ref TeklaBeam TB, CRPipUIParm inputInfo,CMachineParm machineParm)
		{
			ErrorCode.Error.CodePage iRes = ErrorCode.Error.CodePage.OK;
			List<List<List<Point>>> Connected_points_vector_vector = new List<List<List<Point>>>();
			double beamOuterDiameter = 0;
			double beamOuterThickness = 0;
			string NewType = "";
			ProfileAttributes pa = new ProfileAttributes();
			iRes = load_beam_info(ref TB, ref beamOuterDiameter, ref beamOuterThickness, ref pa, ref NewType);
			if (iRes != ErrorCode.Error.CodePage.OK) return  iRes;
			if (File.Exists("debug.txt"))
			{
				for (int faceIndex = 0; faceIndex < TB.faceVec.Count; ++faceIndex)
				{
					List<Point> pp = new List<Point>();
					for (int loopIndex = 0; loopIndex < TB.faceVec[faceIndex].loopVec.Count; ++loopIndex)
						for (int vertIndex = 0; vertIndex < TB.faceVec[faceIndex].loopVec[loopIndex].vertexVec.Count; ++vertIndex)
							pp.Add(TB.faceVec[faceIndex].loopVec[loopIndex].vertexVec[vertIndex].point);
					Write(ref m_streamWriter, "1_original", ref pp, faceIndex + 1);
				}
			}
			double maxsegLenth = m_rpipParm.m_maxSlot;

			List<List<Point>> onrPolVec = new List<List<Point>>();
			// The length threshold for skin edges is m_maxSlot. Shorter X-parallel edges are
			// treated as part of a cut, not as skin.
			iRes = get_pv_from_TB(ref TB, ref onrPolVec, TB.ProfileAttributes, maxsegLenth);
			if (iRes != ErrorCode.Error.CodePage.OK) return iRes;

			if (File.Exists("debug.txt"))
			{
				for (int j = 0; j < onrPolVec.Count; ++j)
				{
					List<Point> pp = onrPolVec[j];
					Write(ref m_streamWriter, "2_remove_skin", ref pp, j + 1);
				}
			}

			// If no loops survive skin removal, 1007 is returned.
			if (onrPolVec.Count == 0)
				return (ErrorCode.Error.CodePage)1007;
			/////seperate holes
			int sHoles = SeperateHoles(onrPolVec, ref Connected_points_vector_vector, false);
			
			// A beam needs cuts at both ends, so fewer than two clusters returns 1008.
			if (sHoles < 2)
				return (ErrorCode.Error.CodePage)1008;
			////sort holes
			List<List<List<Point>>> connectLoops = SortPolVecByX(Connected_points_vector_vector, false);
			//////seg to solid data
			List<HoleData> holes = new List<HoleData>();
			for (int i = 0; i < connectLoops.Count; ++i)
			{
				HoleData hData = new HoleData();
				// The first cluster in X order gets Side 1, the last gets -1, and any between get
				// 0. The writers pass Side to SetPos, and the key-point orientation uses it too.
				if (i == 0)
				{
					hData.Side = 1;
				}
				else if (i == connectLoops.Count - 1)
				{
					hData.Side = -1;
				}
				else
				{
					hData.Side = 0;
				}
				KeyValuePair<List<Point>, List<Point>> inOutPts = new KeyValuePair<List<Point>, List<Point>>();
				if (NewType == "RO")
				{
					if (File.Exists("debug.txt"))
					{
						for (int j = 0; j < connectLoops[i].Count; ++j)
						{
							List<Point> toBeWrite = connectLoops[i][j];
							Write(ref m_streamWriter, "3_after_separater_hole", ref toBeWrite, j + 1);
						}
					}
					iRes = get_in_out_pair_segments(connectLoops[i], ref inOutPts, beamOuterDiameter / 2.0, beamOuterThickness, hData.Side);
					
				}
				else if (NewType == "M")
				{
					if (File.Exists("debug.txt"))
					{
						for (int j = 0; j < connectLoops[i].Count; ++j)
						{
							List<Point> toBeWrite = connectLoops[i][j];
							Write(ref m_streamWriter, "3_after_separater_hole", ref toBeWrite, j + 1);
						}
					}
					iRes = get_in_out_pair_segments_rect(connectLoops[i], ref inOutPts, pa.rect, hData.Side);
				}
				hData.InOutPts = inOutPts;
				// The return code of the pair extraction is not checked here. A failed extraction
				// leaves Key null, and a contour with fewer than three points on either surface is
				// also rejected with 1013.
				if (hData.InOutPts.Key == null || hData.InOutPts.Key.Count < 3 || hData.InOutPts.Value.Count < 3)
					return (ErrorCode.Error.CodePage)1013;
				holes.Add(hData);
			}
			if (holes.Count < 2)
				return (ErrorCode.Error.CodePage)1009; 
			/////sample to points
			for (int i = 0; i < holes.Count; ++i)
			{
				if (NewType == "RO")
				{
					// Round pipes sample the inner contour at m_segLen and the outer at 0.1.
					// Rectangular pipes do the opposite.
					holes[i].innerSeg = m_rpipParm.m_segLen;
					holes[i].outerSeg = 0.1;
					holes[i].m_rad = beamOuterDiameter / 2.0;
					holes[i].m_thickness = beamOuterThickness;
					holes[i].pipeProfileType = NewType;
				}
				else if (NewType == "M")
				{
					holes[i].innerSeg = 0.1;
					holes[i].outerSeg = m_rpipParm.m_segLen;
					holes[i].m_rectPara = pa.rect;
					holes[i].m_thickness = pa.rect.plate_thickness;
					holes[i].pipeProfileType = NewType;
				}
			}
			// The sampling method fills each hole's sampled points before the writer reads them.
			if (inputInfo.m_bUseSplineAlgrithom)
			{
				for (int i = 0; i < holes.Count; ++i)
					holes[i].CreatePointPairs_Spline();
			}
			else
			{
				for (int i = 0; i < holes.Count; ++i)
					holes[i].CreatePointPairs();
			}
			if (File.Exists("debug.txt"))
			{
				for (int i = 0; i < holes.Count; ++i)
				{
					Write(ref m_streamWriter, "7_inner_sample_result", ref holes[i].m_sampleInnerPnts, 1);
					Write(ref m_streamWriter, "7_outer_sample_result", ref holes[i].m_sampleOuterPnts, 1);
				}
			}
			////write to file
			string SolidFileName = Path.Combine(inputInfo.m_savedPath, inputInfo.m_solidName) + ".solid";
			// A '?' is replaced with '_' because it cannot appear in a file name.
			SolidFileName = SolidFileName.Replace("?","_");
			// Any exception from the clrJH writers is shown in a message box and turned into code
			// -1.
			try
			{
				if (NewType=="RO")
					iRes = HoleVecToSolidFileRPip(ref holes, ref TB, TB.Dimension1 / 2.0, TB.Dimension2, SolidFileName, machineParm);
				else if(NewType=="M")
					iRes =HoleVecToSolidFileRectPip(ref holes, ref TB, pa.rect, SolidFileName, machineParm);
				if (iRes != ErrorCode.Error.CodePage.OK)
				{
					return iRes;
				}
			}
			catch (System.Exception k)
			{
				MessageBox.Show(k.ToString());
				return (ErrorCode.Error.CodePage)(-1);
			}
			// The debug stream is flushed and closed only when the run reaches this point.
			if (File.Exists("debug.txt"))
			{
				m_streamWriter.Flush();
				m_streamWriter.Close();
				m_fileStream.Close();
			}
			return ErrorCode.Error.CodePage.OK;
		}
		/// <summary>
		/// Builds a round-pipe solid of type 0 with its section, assembly number and start and end
		/// points. It then adds one profile holding one cut per hole and writes the file. The
		/// writer's integer result is returned as the error code.
		/// </summary>
		public ErrorCode.Error.CodePage HoleVecToSolidFileRPip(ref List<HoleData> HoleVec,ref TeklaBeam teklaBeam,double r, double thickness, string fileName, CMachineParm machineParm)
		{
			clrJHSolidRPip solidRPip = new clrJHSolidRPip();
			solidRPip.SetType(0);
			solidRPip.SetSectionForRPip(r, thickness);
			solidRPip.SetNumber(teklaBeam.assemblypos);
			solidRPip.SetStart(teklaBeam.startpoint.X, teklaBeam.startpoint.Y, teklaBeam.startpoint.Z);
			solidRPip.SetEnd(teklaBeam.endpoint.X, teklaBeam.endpoint.Y, teklaBeam.endpoint.Z);
#region cutpara
			// Both writers build the bevel parameters from the machine settings. This writer also
			// uses a clrMachineXYAB limited by limitB.
			clrJHCutParaRPip cutPara = new clrJHCutParaRPip(machineParm.bevel, machineParm.bevelType, true, true, 2.0);
			clrMachineXYAB machine = new clrMachineXYAB();
			machine.SetLimitB(machineParm.limitB);
#endregion

			for (int j = 0; j < HoleVec.Count; ++j)
			{
				clrJHProfile profile = new clrJHProfile();
				clrJHCut cut = new clrJHCut();
	
				// The pairs are added up to the shorter of the two sample lists.
				for (int i = 0; i < HoleVec[j].sampleInOutPts.Key.Count && i < HoleVec[j].sampleInOutPts.Value.Count; ++i)//add samples
				{
					clrJHPoint3DPair pointPair = new clrJHPoint3DPair();
					clrJHPoint3D inner = new clrJHPoint3D(HoleVec[j].sampleInOutPts.Key[i].X, HoleVec[j].sampleInOutPts.Key[i].Y, HoleVec[j].sampleInOutPts.Key[i].Z);
					clrJHPoint3D outer = new clrJHPoint3D(HoleVec[j].sampleInOutPts.Value[i].X, HoleVec[j].sampleInOutPts.Value[i].Y, HoleVec[j].sampleInOutPts.Value[i].Z);
					pointPair.SetInnerPnt(inner);
					pointPair.SetOuterPnt(outer);
					cut.Add(pointPair);
				}
				// The first pair is repeated at the end so that the cut contour closes on its
				// start point.
				if (HoleVec[j].sampleInOutPts.Key.Count > 0)
				{
					clrJHPoint3DPair pointPair = new clrJHPoint3DPair();
					clrJHPoint3D inner = new clrJHPoint3D(HoleVec[j].sampleInOutPts.Key[0].X, HoleVec[j].sampleInOutPts.Key[0].Y, HoleVec[j].sampleInOutPts.Key[0].Z);
					clrJHPoint3D outer = new clrJHPoint3D(HoleVec[j].sampleInOutPts.Value[0].X, HoleVec[j].sampleInOutPts.Value[0].Y, HoleVec[j].sampleInOutPts.Value[0].Z);
					pointPair.SetInnerPnt(inner);
					pointPair.SetOuterPnt(outer);
					cut.Add(pointPair);
				}
				cut.SetPos(HoleVec[j].Side);
				cut.AddBevel(cutPara, solidRPip, machine);
				profile.Add(cut);
				solidRPip.Add(profile);
			}
			// WriteFile's return value is cast directly to CodePage, so the caller sees the
			// writer's own numeric result.
			int val = solidRPip.WriteFile(fileName);

			return (ErrorCode.Error.CodePage)val;
		}
		/// <summary>
		/// Same as HoleVecToSolidFileRPip, but with solid type 2, the width, height, rounding
		/// radius and plate thickness as the section, and a clrMachineXYZUABC machine.
		/// </summary>
		public ErrorCode.Error.CodePage HoleVecToSolidFileRectPip(ref List<HoleData> HoleVec, ref TeklaBeam teklaBeam, RectPipPara secPara, string fileName, CMachineParm machineParm)
		{
			clrJHSolidRectPip solidRectPip = new clrJHSolidRectPip();
			solidRectPip.SetType(2);
			solidRectPip.SetSectionForRectPip(secPara.width, secPara.height, secPara.rounding_radius,secPara.plate_thickness);
			solidRectPip.SetNumber(teklaBeam.assemblypos);
			solidRectPip.SetStart(teklaBeam.startpoint.X, teklaBeam.startpoint.Y, teklaBeam.startpoint.Z);
			solidRectPip.SetEnd(teklaBeam.endpoint.X, teklaBeam.endpoint.Y, teklaBeam.endpoint.Z);
#region cutpara
			clrJHCutParaRPip cutPara = new clrJHCutParaRPip(machineParm.bevel, machineParm.bevelType, true, true, 2.0);
			clrMachineXYZUABC machine = new clrMachineXYZUABC();
			machine.SetLimitB(machineParm.limitB);
#endregion
			for (int j = 0; j < HoleVec.Count; ++j)
			{
				clrJHProfile profile = new clrJHProfile();
				clrJHCut cut = new clrJHCut();
	
				for (int i = 0; i < HoleVec[j].sampleInOutPts.Key.Count && i < HoleVec[j].sampleInOutPts.Value.Count; ++i)//add samples
				{
					clrJHPoint3DPair pointPair = new clrJHPoint3DPair();
					clrJHPoint3D inner = new clrJHPoint3D(HoleVec[j].sampleInOutPts.Key[i].X, HoleVec[j].sampleInOutPts.Key[i].Y, HoleVec[j].sampleInOutPts.Key[i].Z);
					clrJHPoint3D outer = new clrJHPoint3D(HoleVec[j].sampleInOutPts.Value[i].X, HoleVec[j].sampleInOutPts.Value[i].Y, HoleVec[j].sampleInOutPts.Value[i].Z);
					pointPair.SetInnerPnt(inner);
					pointPair.SetOuterPnt(outer);
					cut.Add(pointPair);
				}
				if (HoleVec[j].sampleInOutPts.Key.Count > 0)
				{
					clrJHPoint3DPair pointPair = new clrJHPoint3DPair();
					clrJHPoint3D inner = new clrJHPoint3D(HoleVec[j].sampleInOutPts.Key[0].X, HoleVec[j].sampleInOutPts.Key[0].Y, HoleVec[j].sampleInOutPts.Key[0].Z);
					clrJHPoint3D outer = new clrJHPoint3D(HoleVec[j].sampleInOutPts.Value[0].X, HoleVec[j].sampleInOutPts.Value[0].Y, HoleVec[j].sampleInOutPts.Value[0].Z);
					pointPair.SetInnerPnt(inner);
					pointPair.SetOuterPnt(outer);
					cut.Add(pointPair);
				}
				cut.SetPos(HoleVec[j].Side);
				cut.AddBevel(cutPara, solidRectPip, machine);
				profile.Add(cut);
				solidRectPip.Add(profile);
			}
			int val = solidRectPip.WriteFile(fileName);
			
			return (ErrorCode.Error.CodePage) val;
		}
		/// <summary>
		/// Writes one debug block: the line "3DPoly", then the colour index and the layer name on
		/// their own lines, then one "X,Y,Z" line per point, then a blank line. An empty list
		/// writes nothing.
		/// </summary>
		public static void Write(ref StreamWriter sw,string layerName,ref List<Point> pnts,int colorIndex)
		{
			if (pnts.Count == 0) return;
			sw.Write("3DPoly\n");//print start
			sw.Write(colorIndex.ToString());
			sw.Write("\n");
			sw.Write(layerName);
			sw.Write("\n");
			for (int i = 0; i < pnts.Count; ++i)
				sw.Write(pnts[i].X.ToString() + "," + pnts[i].Y.ToString() + "," + pnts[i].Z.ToString() + "\n");
			sw.Write("\n");
		}
		/// <summary>
		/// Picks the next segment where the path pnt0→pnt1 branches. A candidate whose far end
		/// returns to firstStartPnt, and is more than 1.0 from pnt0, is taken at once because it
		/// closes the contour. Otherwise the code keeps the candidate whose angle pnt0-pnt1-end is
		/// closest to π, so the straightest continuation wins, provided its far end leads on. If no
		/// candidate qualifies, it returns -1.
		/// </summary>
		public int GetNextIndex(Point pnt0, Point pnt1, ref List<int> allOkSegIndexs, ref List<bool> allOkSegReverss, ref List<List<Point>> segments, ref bool isReverse, Point firstStartPnt)
		{
			int index = -1;
			double dif = 180.0;
			for (int i = 0; i < allOkSegIndexs.Count; ++i)
			{
				Point endPnt = new Point();
				// The stored direction decides which end is the far one. A reversed candidate was
				// reached through its second point, so its far end is point 0.
				if (allOkSegReverss[i])
					endPnt = segments[allOkSegIndexs[i]][0];
				else
					endPnt = segments[allOkSegIndexs[i]][1];
				double angle = HoleData.GetAngleByThreePoints2(pnt0, pnt1, endPnt);
				double angleDif = Math.Abs(angle - Math.PI);
				int res = GetConnectedSegmentsCount(endPnt, pnt1, ref segments);
				if (Distance.PointToPoint(endPnt, firstStartPnt) < 0.1)
				{
					if (Distance.PointToPoint(endPnt, pnt0) > 1.0)
					{
						index = allOkSegIndexs[i];
						isReverse = allOkSegReverss[i];
						dif = angleDif;
						return index;
					}
				}
				// res > 0 skips dead-end branches whose far end touches no other segment except
				// the way back to pnt1.
				if (angleDif < dif && res > 0)
				{
					index = allOkSegIndexs[i];
					isReverse = allOkSegReverss[i];
					dif = angleDif;
				}
			}
			return index;
		}
		/// <summary>
		/// Finds the segments with an end at seedPnt (within 0.01) and returns the index of the
		/// chosen one. nextPoint is set to its far end and isReverse is set when seedPnt was its
		/// second point. prePnt is overwritten with seedPnt, so on the caller's next step it holds
		/// the previous position. If nothing matches, -1 is returned.
		/// </summary>
		public int JHCOM_FindNextCurve(ref Point prePnt, Point seedPnt, ref List<List<Point>> segments, ref Point nextPoint, ref bool isReverse, Point firstStartPnt)
		{
			Point pre = prePnt;
			prePnt = seedPnt;
			List<int> allOkSegIndexs = new List<int>();
			List<bool> allOkSegReverss = new List<bool>();
			for (int i = 0; i < segments.Count; ++i)
			{
				Point end = segments[i][1];
				Point begin = segments[i][0];
				if (Distance.PointToPoint(seedPnt, end) < 0.01)
				{
					nextPoint = begin;
					isReverse = true;
					allOkSegIndexs.Add(i);
					allOkSegReverss.Add(true);
				}
				else if (Distance.PointToPoint(seedPnt, begin) < 0.01)
				{
					nextPoint = end;
					isReverse = false;
					allOkSegIndexs.Add(i);
					allOkSegReverss.Add(false);
				}
			}
			if (allOkSegIndexs.Count == 0)
				return -1;
			else if (allOkSegIndexs.Count == 1)
			{
				return allOkSegIndexs[0];
			}
			// On a branch, the choice uses the old previous point, so the turn angle is measured
			// across the junction. If no candidate is chosen, the first one is used.
			int insertPos = GetNextIndex(pre, seedPnt, ref allOkSegIndexs, ref allOkSegReverss, ref segments, ref isReverse, firstStartPnt);
			if (insertPos == -1)
				insertPos = allOkSegIndexs[0];
			// Every other candidate at the junction is deleted from segments, from the highest
			// index down so that lower indices stay valid. insertPos drops by one for each deleted
			// index below it. Example: candidates 2, 5 and 7 with 5 chosen. Deleting 7 leaves it
			// at 5, and deleting 2 moves it to 4.
			allOkSegIndexs.Sort();
			allOkSegIndexs.Reverse();
			for (int i = 0; i < allOkSegIndexs.Count; ++i)
			{
				if (allOkSegIndexs[i] == insertPos)
					continue;
				else if (allOkSegIndexs[i] < insertPos)
					--insertPos;
				segments.RemoveAt(allOkSegIndexs[i]);
			}
			// nextPoint is recomputed from the chosen segment, because the loop above may have
			// left it at another candidate's end.
			if (Distance.PointToPoint(seedPnt, segments[insertPos][0]) < 0.01)
				nextPoint = segments[insertPos][1];
			else
				nextPoint = segments[insertPos][0];
			return insertPos;
		}
		/// chain the segments connected to curve into a loop, dirs[i] is the point order,
		private bool JHCOM_FindLoopsFromCurve(ref List<Point> curve, ref List<List<Point>> allCurve, ref List<List<Point>> loopCurves, ref List<bool> dirs)
		{
			// Grows a chain from the seed curve. It first walks forward from curve[1], appending
			// the segments it finds. At a dead end it walks once backward from curve[0], inserting
			// the segments at the front. Each segment found is removed from allCurve, and its
			// points are swapped when reverse is set. The result is true only when the forward end
			// comes back to curve[0] within 0.001.
			Point pnt0 = curve[0];
			Point pnt1 = curve[1];
			Point prePnt = pnt0;
			Point nextPoint = curve[1];
			Point firstStartPnt = pnt0;
			bool reverseFirst = false;
			loopCurves.Add(curve);
			dirs.Add(true);

			int pShape = 0;
			bool closedShape = false;
			while (pShape >= 0)
			{
				bool reverse = false;
				pShape = JHCOM_FindNextCurve(ref prePnt, pnt1, ref allCurve, ref pnt1, ref reverse, firstStartPnt);
				if (pShape == -1)
				{
					// Switching direction happens once. The forward end becomes firstStartPnt so
					// the backward walk can recognise closure. curve[1] is the previous point, so
					// the first backward turn angle is measured correctly.
					if (!reverseFirst)
					{
						reverseFirst = true;
						firstStartPnt = pnt1;
						pShape = JHCOM_FindNextCurve(ref nextPoint, pnt0, ref allCurve, ref pnt1, ref reverse, firstStartPnt);
						prePnt = pnt0;
						if (pShape == -1)
						{
							break;
						}
					}
					else
					{
						break;
					}
				}
				// In forward mode the segments are appended and dirs records !reverse. In backward
				// mode both are inserted at position 0.
				if (!reverseFirst)
				{
					dirs.Add(!reverse);
					if (reverse)
					{
						Point tempPnt = allCurve[pShape][0];
						allCurve[pShape][0] = allCurve[pShape][1];
						allCurve[pShape][1] = tempPnt;
					}
					loopCurves.Add(allCurve[pShape]);
				}
				else
				{
					dirs.Insert(0, reverse);
					if (reverse)
					{
						Point tempPnt = allCurve[pShape][0];
						allCurve[pShape][0] = allCurve[pShape][1];
						allCurve[pShape][1] = tempPnt;
					}
					loopCurves.Insert(0, allCurve[pShape]);
				}
				allCurve.RemoveAt(pShape);
				// The chain is closed when the moving end reaches the start point. This prevents
				// walking around the loop a second time.
				if (Distance.PointToPoint(pnt0, pnt1) < 0.001)
				{
					closedShape = true;
					break;
				}
			}
			return closedShape;
		}
#region rect pipe functions
		/// <summary>
		/// Returns y² + z² - r². Called with r = 0, its square root is the distance from (y, z) to
		/// the origin.
		/// </summary>
		public static double Y2PlusZ2MinusR2(double y, double z, double r)
		{
			return y * y + z * z - r * r;
		}
		/// <summary>
		/// Tests a point against the rectangle with sharp corners. It is true when |Y| is within
		/// Tol of height/2 and |Z| does not exceed width/2 + Tol, or the same with Y and Z swapped.
		/// Example with height 200, width 100 and Tol 1: (Y 100.5, Z 30) is on the rectangle.
		/// </summary>
		public static bool PointOnRectNoR(Point pt, RectPipPara para, double Tol)
		{
			double height = para.height;
			double width = para.width;
			double absY = Math.Abs(Math.Abs(pt.Y) - height / 2);
			double absZ = Math.Abs(Math.Abs(pt.Z) - width / 2);
			if (absY < Tol && (Math.Abs(pt.Z) < width / 2 + Tol))
				return true;
			if (absZ < Tol && (Math.Abs(pt.Y) < height / 2 + Tol))
				return true;
			return false;
		}
		/// <summary>
		/// Tests a point against the rounded rectangle. In a corner zone (|Y| &gt; height/2-R and
		/// |Z| &gt; width/2-R), the point's distance to the arc centre must be within Tol of R.
		/// Past only the Y limit, |Y| must be near height/2. Past only the Z limit, |Z| must be
		/// near width/2. Points in the inner core are never on the rectangle.
		/// </summary>
		public static bool  PointOnRect(Point pt, RectPipPara para, double Tol)
		{
			double height = para.height;
			double width = para.width; 
			double R = para.rounding_radius;
			double hei = height / 2 - R; 
			double wid = width / 2 - R;
			double absY = Math.Abs(Math.Abs(pt.Y)-height/2);   
			double absZ = Math.Abs(Math.Abs(pt.Z) - width/2);
			// Distance from the corner-arc centre, minus R. Example with height 200, width 100, R
			// 10: the point (97.07, 47.07) is offset (7.07, 7.07) from the centre (90, 40), so the
			// distance is 10 and resRound is 0.
			double resRound = Math.Abs(Math.Sqrt(Math.Abs(Y2PlusZ2MinusR2(Math.Abs(pt.Y)-(height/2 - R), Math.Abs(pt.Z)-(width/2-R), 0))) - R  );
			if (Math.Abs(pt.Y) > hei && Math.Abs(pt.Z) > wid)
			{
				if (resRound < Tol) 
					return true;
			}
			else if (Math.Abs(pt.Y) > hei)
			{
				if (absY < Tol) return true;
			}
			else if (Math.Abs(pt.Z) > wid)
			{
				if (absZ < Tol) return true;
			}
			else
				return false;
			return false;
		}
		/// <summary>
		/// True when every vertex lies on one surface of the tube, either the outer rectangle or
		/// the inner one built from the plate thickness. The first vertex picks the surface, and
		/// the outer surface wins if it matches both. Each vertex may pass either the rounded or
		/// the sharp-corner test.
		/// </summary>
		private bool AllPointsOnRectSurface(List<Point> VertexArray, RectPipPara para,double max_X_range)
		{
			double TOL = m_rpipParm.m_secTol;
			// A tolerance outside (0.001, 10] falls back to 1.0.
			if (TOL <= 0.001 || TOL >10) TOL = 1.0;
			// The inner rectangle is 2·plate_thickness smaller in width and height, and its corner
			// radius is smaller by one plate thickness.
			RectPipPara paraIn = new RectPipPara(); 
			paraIn.width = para.width - 2 * para.plate_thickness;
			paraIn.height = para.height - 2 * para.plate_thickness;
			paraIn.rounding_radius = para.rounding_radius - para.plate_thickness;
			paraIn.plate_thickness = para.plate_thickness;

			//     judge pipe profile.  OUT  IN  
			bool OneOnOut = PointOnRect(VertexArray[0], para,TOL) || PointOnRectNoR(VertexArray[0],para,TOL);
			bool OneOnIn =PointOnRect(VertexArray[0], paraIn, TOL) || PointOnRectNoR(VertexArray[0], paraIn, TOL);
			RectPipPara paraThis = new RectPipPara();
			if (!OneOnOut && !OneOnIn)
				return false;
			if (OneOnOut)
				paraThis = para;
			else if (OneOnIn)
				paraThis = paraIn;

			for (int i = 0; i < VertexArray.Count; ++i)
			{
				Point pt = VertexArray[i];
				if (!PointOnRect(pt, paraThis, TOL) && !PointOnRectNoR(pt,paraThis,TOL))
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// The rectangular counterpart of get_segments_on_r. An edge is kept when both endpoints
		/// and its midpoint pass PointOnRect or PointOnRectNoR for rectPara, including the closing
		/// edge from the last vertex to the first. The return value is always 0.
		/// </summary>
		public uint get_segments_on_rect(ref List<List<Point>> segments, List<Point> inputLoop,  RectPipPara rectPara, double Tol= 1.0)
		{
			if (inputLoop.Count == 0)
				return 0;
			bool bLastIn = false;
			for (int i = 0; i < inputLoop.Count; ++i)
			{
				Point pnt = inputLoop[i];
				if (PointOnRect(pnt, rectPara, Tol) || PointOnRectNoR(pnt, rectPara, Tol))
				{
					if (i >= 1)
					{
						if (bLastIn)
						{
							Point pnt2 = new Point();
							pnt2.X = (inputLoop[i - 1].X + inputLoop[i].X) / 2;
							pnt2.Y = (inputLoop[i - 1].Y + inputLoop[i].Y) / 2;
							pnt2.Z = (inputLoop[i - 1].Z + inputLoop[i].Z) / 2;
							// A chord across the tube interior has its midpoint off the surface
							// and is dropped. An edge along a flat side keeps its midpoint on that
							// side and passes.
							if (PointOnRect(pnt2, rectPara, Tol) || PointOnRectNoR(pnt2, rectPara, Tol))
							{
								List<Point> seg = new List<Point>();
								seg.Add(inputLoop[i - 1]);
								seg.Add(inputLoop[i]);
								segments.Add(seg);
							}
						}
						bLastIn = true;
					}
					else
						bLastIn = true;
				}
				else
					bLastIn = false;
			}
			if (bLastIn)
			{
				Point pnt = inputLoop[0];
				if (PointOnRect(pnt,rectPara,Tol ) || PointOnRectNoR(pnt,rectPara,Tol))
				{
					Point pnt2 = new Point();
					pnt2.X = (inputLoop[inputLoop.Count-1].X + inputLoop[0].X) / 2;
					pnt2.Y = (inputLoop[inputLoop.Count-1].Y + inputLoop[0].Y) / 2;
					pnt2.Z = (inputLoop[inputLoop.Count-1].Z + inputLoop[0].Z) / 2;
					if (PointOnRect(pnt2, rectPara, Tol) || PointOnRectNoR(pnt2, rectPara, Tol))
					{
						List<Point> seg = new List<Point>();
						seg.Add(inputLoop[inputLoop.Count-1]);
						seg.Add(inputLoop[0]);
						segments.Add(seg);
					}
				}
			}
			return 0;
		}
		/// <summary>
		/// The rectangular counterpart of get_in_out_pair_segments. The segments are matched to
		/// rectangles instead of circles; the seed selection, chaining, key-point extraction and
		/// orientation by Side are the same.
		/// </summary>
		public ErrorCode.Error.CodePage get_in_out_pair_segments_rect(List<List<Point>> inValue, ref KeyValuePair<List<Point>, List<Point>> outValue,   RectPipPara rectParaOut, int Side)
		{
			List<Point> loopIn = new List<Point>();
			List<Point> loopOut = new List<Point>();
			List<List<Point>> inVector = new List<List<Point>>();
			List<List<Point>> outVector = new List<List<Point>>();
			
			for (int i = 0; i < inValue.Count; ++i)
			{
				List<Point> p = inValue[i];
				RectPipPara rectParaIn = rectParaOut.GetParaIn();
				// The inner surface uses rectParaOut's plate thickness times m_yuanDu as its
				// tolerance, and the outer surface uses rectParaIn's.
				get_segments_on_rect(ref inVector, p, rectParaIn, rectParaOut.plate_thickness * m_rpipParm.m_yuanDu); 
				get_segments_on_rect(ref outVector, p, rectParaOut, rectParaIn.plate_thickness * m_rpipParm.m_yuanDu); 
			}
			if (File.Exists("debug.txt"))
			{
				for (int j = 0; j < inVector.Count; ++j)
				{
					List<Point> pp = inVector[j];
					Write(ref m_streamWriter, "4_chouke_inner", ref pp, j + 1);
				}
				for (int j = 0; j < outVector.Count; ++j)
				{
					List<Point> pp = outVector[j];
					Write(ref m_streamWriter, "4_chouke_outer", ref pp, j + 1);
				}
			}
			// Fewer than three edges on either surface returns code 1010 or 1011, as in the round
			// version. Here the debug dump above runs before this check.
			if (inVector.Count < 3) return (ErrorCode.Error.CodePage)1010;
			if (outVector.Count < 3) return (ErrorCode.Error.CodePage)1011;
			int index = GetSeedIndex(ref inVector);
			List<Point> seedInner = inVector[index];
			inVector.RemoveAt(index);
			List<List<Point>> resInner = new List<List<Point>>();
			List<bool> dirsInner = new List<bool>();
			
			JHCOM_FindLoopsFromCurve(ref seedInner, ref inVector, ref resInner, ref dirsInner);
			index = GetSeedIndex(ref outVector);
			List<Point> seedOut = outVector[index];
			outVector.RemoveAt(index);
			List<List<Point>> resouter = new List<List<Point>>();
			List<bool> dirsOut = new List<bool>();
			
			JHCOM_FindLoopsFromCurve(ref seedOut, ref outVector, ref resouter, ref dirsOut);
			if (File.Exists("debug.txt"))
			{
				for (int j = 0; j < resInner.Count; ++j)
				{
					List<Point> pp = resInner[j];
					Write(ref m_streamWriter, "5_sort_inner", ref pp, j + 1);
				}

				for (int j = 0; j < resouter.Count; ++j)
				{
					List<Point> pp = resouter[j];
					Write(ref m_streamWriter, "5_sort_outer", ref pp, j + 1);
				}
			}
			
		 	///set resault key point 
			loopIn.Clear();
			loopOut.Clear();
			for (int j = 0; j < resInner.Count; ++j)
			{
				loopIn.Add(resInner[j][0]);
				if (j == resInner.Count - 1)
				{
					loopIn.Add(resInner[j][1]);
				}
			}
			for (int j = 0; j < resouter.Count; ++j)
			{
				loopOut.Add(resouter[j][0]);
				if (j == resouter.Count - 1)
				{
					loopOut.Add(resouter[j][1]);
				}
			}

			// Orientation by Side works as in the round version, using GetAngle about the section
			// origin.
			if (Side == -1)
			{
				if (GetAngle(loopIn[0].Y, loopIn[0].Z) > GetAngle(loopIn[1].Y, loopIn[1].Z)) loopIn.Reverse();
				if (GetAngle(loopOut[0].Y, loopOut[0].Z) > GetAngle(loopOut[1].Y, loopOut[1].Z)) loopOut.Reverse();
			}
			else if (Side == 1)
			{
				if (GetAngle(loopIn[0].Y, loopIn[0].Z) < GetAngle(loopIn[1].Y, loopIn[1].Z)) loopIn.Reverse();
				if (GetAngle(loopOut[0].Y, loopOut[0].Z) < GetAngle(loopOut[1].Y, loopOut[1].Z)) loopOut.Reverse();
			}
			outValue = new KeyValuePair<List<Point>, List<Point>>(loopIn, loopOut);

			if (File.Exists("debug.txt"))
			{
				Write(ref m_streamWriter, "6_sort_key_point_outer", ref loopOut, 1);
				Write(ref m_streamWriter, "6_sort_key_point_inner", ref loopIn, 1);
			}
			return ErrorCode.Error.CodePage.OK;
		}
#endregion

		//////////////////////////////////////////////////////basic utilities 
		public static void SortPointsByAngle(ref List<Point> points, bool Descending, double DEG_TOL)
		{
			// An empty list returns at once, because points[0] is read below.
			if (points.Count == 0) return;
			// An exchange sort by GetAngle, descending or ascending.
			for (int i = 0; i < points.Count; i++)
				for (int j = i + 1; j < points.Count; j++)
				{
					Point point0 = points[i];
					Point point1 = points[j];
					if (Descending)
					{
						if (GetAngle(point1.Y, point1.Z) > GetAngle(point0.Y, point0.Z))
						{
							Swap(points, i, j);
						}
					}
					else
					{
						if (GetAngle(point1.Y, point1.Z) < GetAngle(point0.Y, point0.Z))
							Swap(points, i, j);
					}

				}
			// Finds runs of neighbouring points whose angle is within DEG_TOL of the angle of the
			// run's first point, because ang only advances when a point falls outside. Each run of
			// at least two points is then ordered by X through SortPointsByX. Example with DEG_TOL
			// 0.01: angles -10, -10.005 and -50 form the run 0..1 followed by a single point.
			int begin = -1;
			int end = -1;
			double ang = GetAngle(points[0].Y, points[0].Z);
			for (int i = 1; i < points.Count; ++i)
			{
				Point pt = points[i];
				if (Math.Abs(GetAngle(pt.Y, pt.Z) - ang) < DEG_TOL)
				{
					if (begin == -1)
						begin = i - 1;
					end = i;
				}
				else
				{
					ang = GetAngle(pt.Y, pt.Z);
					if (begin != -1)
					{
						SortPointsByX(ref points, begin, end);
						end = -1;
					}
					begin = -1;
				}
			}
			// A run that reaches the end of the list is sorted up to the last index.
			if (begin != -1)
				SortPointsByX(ref points, begin, points.Count - 1);
		}

		/// <summary>
		/// Maps a point on the outer surface of a rounded rectangular tube to the inner surface and
		/// returns the result as a new point. X is kept and pnt itself is not changed. Example with
		/// height 200, width 100, R 10 and plate thickness 4: (Y 50, Z 50) lies on a straight Z
		/// side and maps to Z = 46.
		/// </summary>
		public static Point ProjectPointToRect(ref Point pnt, RectPipPara pa)
		{
			Point orig = new Point(pnt.X,pnt.Y,pnt.Z);
			Point proj = new Point(pnt.X,pnt.Y,pnt.Z);
			//judge pipe profile
			double height = pa.height;
			double width = pa.width; 
			double R = pa.rounding_radius;
			double PT = pa.plate_thickness;
			double R1 = R - PT;
			double hei = height / 2 - R; 
			double wid = width / 2 - R;
			//point on rect surface, proj to inner
			if (orig.Y >= -hei && orig.Y <= hei)
			{
				// |Y| is within the straight part, so the point is on a Z side and only Z moves
				// inward by the plate thickness.
				if (orig.Z > 0)
					proj.Z = width / 2 - PT;
				else
					proj.Z = -width / 2 + PT;
			}
			else if (orig.Z >= -wid && orig.Z <= wid)
			{
				if (orig.Y > 0)
					proj.Y = height / 2 - PT;
				else
					proj.Y = -height / 2 + PT;
			}
			//corner max = y-hei; z -wid
			else
			{
				// Corner case: the point keeps its angle about that corner's arc centre and is
				// placed at the inner arc radius R - plate_thickness.
				if (orig.Y > hei && orig.Z > wid)
				{
					double angInRad = GetAngle(orig.Y - hei, orig.Z - wid)*Math.PI / 180;
					proj.Y = hei + R1 * Math.Sin(angInRad);
					proj.Z = wid + R1 * Math.Cos(angInRad);
				}
				else if (orig.Y > hei && orig.Z < -wid)
				{
					double angInRad = GetAngle(orig.Y - hei, orig.Z + wid) * Math.PI / 180;
					proj.Y = hei + R1 * Math.Sin(angInRad);
					proj.Z = -wid + R1 * Math.Cos(angInRad);
				}
				else if (orig.Y < -hei && orig.Z < -wid)
				{
					double angInRad = GetAngle(orig.Y + hei, orig.Z + wid) * Math.PI / 180;
					proj.Y = -hei + R1 * Math.Sin(angInRad);
					proj.Z = -wid + R1 * Math.Cos(angInRad);
				}
				else if (orig.Y < -hei && orig.Z > wid)
				{
					double angInRad = GetAngle(orig.Y + hei, orig.Z - wid) * Math.PI / 180;
					proj.Y = -hei + R1 * Math.Sin(angInRad);
					proj.Z = wid + R1 * Math.Cos(angInRad);
				}
			}
			return proj;
		}
		/// <summary>
		/// Fills connect_polvec, cleared first, with each other polyline that shares at least one
		/// vertex (within 0.1) with input[index]. Each polyline is added at most once.
		/// </summary>
		public void GetConnectedPol(int index, ref List<List<Point>> input, ref List<List<Point>> connect_polvec)
		{
			connect_polvec.Clear();
			for (int i = 0; i < input.Count; ++i)
			{
				if (i == index)
					continue;
				List<Point> pthis = input[index];
				for (int j = 0; j < pthis.Count; ++j)
				{
					if (GetPointInPOL(pthis[j], input[i], 0.1))
					{
						connect_polvec.Add(input[i]);
						break;
					}
				}
			}
		}

		/// <summary>
		/// True when no vertex has a radius within TOL of Rad, with TOL raised to at least 1. An
		/// empty list gives true.
		/// </summary>
		public bool NoPointsOnR(List<Point> VertexArray, double Rad, double TOL)
		{

			if (TOL < 1) TOL = 1;
			double r;
			for (int vertIndex = 0; vertIndex < VertexArray.Count; ++vertIndex)
			{
				r = Math.Sqrt(VertexArray[vertIndex].Y * VertexArray[vertIndex].Y + VertexArray[vertIndex].Z * VertexArray[vertIndex].Z);
				if (Math.Abs(Rad - r) < TOL) return false;
			}
			return true;
		}

		//////////////////////final
		public System.IO.FileStream m_fileStream= null;  
		/// <summary>
		/// Both streams stay null unless debug.txt existed when the constructor ran. Every call to
		/// Write writes through m_streamWriter.
		/// </summary>
		public System.IO.StreamWriter m_streamWriter = null;
	}
}
