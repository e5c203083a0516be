// Stand-in for Tekla Open API's Tekla.Structures.Geometry3d (Tekla Structures' geometry library): the points,
// vectors and distances that the plug-in calls, doing the real maths.
using System;

namespace Tekla.Structures.Geometry3d
{
    public class Point
    {
        public double X;
        public double Y;
        public double Z;

        public Point()
        {
        }

        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point(Point point) : this(point.X, point.Y, point.Z)
        {
        }
    }

    public class Vector : Point
    {
        public Vector(double x, double y, double z) : base(x, y, z)
        {
        }

        public double Dot(Vector vector)
        {
            return X * vector.X + Y * vector.Y + Z * vector.Z;
        }

        public Vector Cross(Vector vector)
        {
            return new Vector(Y * vector.Z - Z * vector.Y, Z * vector.X - X * vector.Z, X * vector.Y - Y * vector.X);
        }

        /// scales the vector to length 1 and returns its old length; a zero vector stays as it is
        public double Normalize()
        {
            double length = Math.Sqrt(Dot(this));
            if (length > 0)
            {
                X /= length;
                Y /= length;
                Z /= length;
            }
            return length;
        }

        /// the angle to the other vector in radians, 0 when either one has no length
        public double GetAngleBetween(Vector vector)
        {
            double lengths = Math.Sqrt(Dot(this) * vector.Dot(vector));
            if (lengths == 0)
                return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, Dot(vector) / lengths)));
        }
    }

    public static class Distance
    {
        public static double PointToPoint(Point point1, Point point2)
        {
            Vector vector = new Vector(point2.X - point1.X, point2.Y - point1.Y, point2.Z - point1.Z);
            return Math.Sqrt(vector.Dot(vector));
        }
    }
}
