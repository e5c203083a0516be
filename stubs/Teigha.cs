// Stand-in for ODA's Teigha drawing SDK: the services scope, 3d points and the fit-point spline that HoleData samples.
// The spline is a cubic through every fit point over a chord-length parameter; MathNet.Numerics does the maths.
using System;
using System.Collections.Generic;
using MathNet.Numerics.Integration;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.RootFinding;

namespace Teigha.Runtime
{
    public class Services : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Teigha.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class Point3dCollection : List<Point3d>
    {
    }
}

namespace Teigha.DatabaseServices
{
    using Teigha.Geometry;

    public class Spline
    {
        private readonly List<double> m_params = new List<double>();    //chord length up to each fit point
        private readonly List<double> m_lengths = new List<double>();   //spline length up to each fit point
        private readonly CubicSpline m_x, m_y, m_z;

        /// order 4 is cubic, and fit tolerance 0 passes through the points: the only kind that is built here
        public Spline(Point3dCollection fitPoints, int order, double fitTolerance)
        {
            // This stub ignores order and fitTolerance, while Teigha builds the spline with the
            // degree and fit tolerance it is given.
            List<double> xs = new List<double>(), ys = new List<double>(), zs = new List<double>();
            foreach (Point3d pnt in fitPoints)
            {
                double chord = 0;
                if (xs.Count > 0)
                {
                    chord = Math.Sqrt(Math.Pow(pnt.X - xs[xs.Count - 1], 2) + Math.Pow(pnt.Y - ys[ys.Count - 1], 2) + Math.Pow(pnt.Z - zs[zs.Count - 1], 2));
                    if (chord < 0.001)    //the same point again
                        continue;
                    chord += m_params[m_params.Count - 1];
                }
                m_params.Add(chord);
                xs.Add(pnt.X);
                ys.Add(pnt.Y);
                zs.Add(pnt.Z);
            }
            m_x = CubicSpline.InterpolateNaturalSorted(m_params.ToArray(), xs.ToArray());
            m_y = CubicSpline.InterpolateNaturalSorted(m_params.ToArray(), ys.ToArray());
            m_z = CubicSpline.InterpolateNaturalSorted(m_params.ToArray(), zs.ToArray());
            m_lengths.Add(0);
            for (int i = 1; i < m_params.Count; i++)
                m_lengths.Add(m_lengths[i - 1] + GetLength(m_params[i - 1], m_params[i]));
        }

        public double EndParam
        {
            get { return m_params[m_params.Count - 1]; }
        }

        public double GetDistanceAtParameter(double param)
        {
            int i = GetPieceIndex(m_params, param);
            return m_lengths[i] + GetLength(m_params[i], param);
        }

        public Point3d GetPointAtDist(double dist)
        {
            int i = GetPieceIndex(m_lengths, dist);
            double param = m_params[i];
            if (dist > m_lengths[i])
                param = Brent.FindRoot(t => m_lengths[i] + GetLength(m_params[i], t) - dist, m_params[i], m_params[i + 1], 1e-9);
            return new Point3d(m_x.Interpolate(param), m_y.Interpolate(param), m_z.Interpolate(param));
        }

        private double GetLength(double fromParam, double toParam)
        {
            return GaussLegendreRule.Integrate(t => Math.Sqrt(Math.Pow(m_x.Differentiate(t), 2) + Math.Pow(m_y.Differentiate(t), 2) + Math.Pow(m_z.Differentiate(t), 2)), fromParam, toParam, 16);
        }

        //the piece [values[i], values[i + 1]] that holds value, the first or last one beyond the ends
        private static int GetPieceIndex(List<double> values, double value)
        {
            int i = values.BinarySearch(value);
            if (i < 0)
                i = ~i - 1;
            return Math.Max(0, Math.Min(values.Count - 2, i));
        }
    }
}
