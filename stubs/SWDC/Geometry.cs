// Stand-in for the SWDC library: only the members that Formats uses.
// Azimuths are plan bearings in radians, clockwise from north (+Y), in [0, 2π).
using System;
using System.Collections.Generic;

namespace SWDC.Geometry
{
    /// <summary>
    /// A point; X is the easting and Y the northing.
    /// </summary>
    public class Point3D
    {
        #region Private Members
        private double _X, _Y, _Z;
        #endregion

        #region Public Properties
        public double X { get { return _X; } }
        public double Y { get { return _Y; } }
        public double Z { get { return _Z; } }
        #endregion

        #region Constructors
        public Point3D(double x, double y, double z)
        {
            _X = x;
            _Y = y;
            _Z = z;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The plan bearing from this point to <paramref name="p" />.
        /// </summary>
        public double AzimutTo(Point3D p)
        {
            return Normalize(Math.Atan2(p.X - _X, p.Y - _Y));
        }

        /// <summary>
        /// The distance to <paramref name="p" />, in plan when <paramref name="inPlan" /> is true.
        /// </summary>
        public double ClosestDistance(Point3D p, bool inPlan)
        {
            double dz = inPlan ? 0.0 : p.Z - _Z;
            return Math.Sqrt((p.X - _X) * (p.X - _X) + (p.Y - _Y) * (p.Y - _Y) + dz * dz);
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// The point at <paramref name="distance" /> from this one along <paramref name="azimuth" />.
        /// </summary>
        internal Point3D Along(double azimuth, double distance)
        {
            return new Point3D(_X + distance * Math.Sin(azimuth), _Y + distance * Math.Cos(azimuth), _Z);
        }

        /// <summary>
        /// Brings an angle into [0, 2π).
        /// </summary>
        internal static double Normalize(double angle)
        {
            angle %= 2 * Math.PI;
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }
        #endregion
    }

    /// <summary>
    /// A plan element with a start, an end and a length.
    /// </summary>
    public interface ISegment
    {
        Point3D PointStart { get; }
        Point3D PointEnd { get; }
        double Length { get; }
    }

    /// <summary>
    /// A straight between two points.
    /// </summary>
    public class Line : ISegment
    {
        private Point3D _PointStart, _PointEnd;

        public Point3D PointStart { get { return _PointStart; } }
        public Point3D PointEnd { get { return _PointEnd; } }
        public double Length { get { return _PointStart.ClosestDistance(_PointEnd, true); } }

        public Line(Point3D start, Point3D end)
        {
            _PointStart = start;
            _PointEnd = end;
        }
    }

    /// <summary>
    /// A circular arc from a start point and start azimuth; a clockwise arc turns right, its
    /// azimuth growing along it.
    /// </summary>
    public class CircularArc : ISegment
    {
        private Point3D _PointStart, _PointEnd;
        private double _AzimuthStart, _Radius, _Length;
        private bool _IsClockwise;

        public Point3D PointStart { get { return _PointStart; } }
        public Point3D PointEnd { get { return _PointEnd; } }
        public double Length { get { return _Length; } }
        public double Radius { get { return _Radius; } }
        public bool IsClockwise { get { return _IsClockwise; } }

        /// <summary>
        /// The angle the arc turns through, in radians.
        /// </summary>
        public double AngleCentral { get { return _Length / _Radius; } }

        public CircularArc(Point3D start, double azimuthStart, double radius, double length, bool isClockwise)
        {
            _PointStart = start;
            _AzimuthStart = azimuthStart;
            _Radius = radius;
            _Length = length;
            _IsClockwise = isClockwise;
            _PointEnd = ComputePointAlong(length);
        }

        /// <summary>
        /// The point at <paramref name="dist" /> along the arc, reached along its chord.
        /// </summary>
        public Point3D ComputePointAlong(double dist)
        {
            double turn = dist / _Radius;
            double chord = 2 * _Radius * Math.Sin(turn / 2);
            return _PointStart.Along(_AzimuthStart + (_IsClockwise ? 1 : -1) * turn / 2, chord);
        }

        /// <summary>
        /// The azimuth of the tangent at <paramref name="dist" /> along the arc.
        /// </summary>
        public double CalcDirectionAtDist(double dist)
        {
            return Point3D.Normalize(_AzimuthStart + (_IsClockwise ? 1 : -1) * dist / _Radius);
        }
    }

    /// <summary>
    /// A clothoid: its curvature runs linearly from 1 / RadiusStart to 1 / RadiusEnd
    /// (double.PositiveInfinity at a straight).
    /// </summary>
    public class Clothoid : ISegment
    {
        /// <summary>
        /// Simpson steps used to integrate the end point.
        /// </summary>
        private const int Steps = 200;

        private Point3D _PointStart, _PointEnd;
        private double _AzimuthStart, _Length, _RadiusStart, _RadiusEnd;
        private bool _IsClockwise;

        public Point3D PointStart { get { return _PointStart; } }
        public Point3D PointEnd { get { return _PointEnd; } }
        public double Length { get { return _Length; } }
        public double RadiusStart { get { return _RadiusStart; } }
        public double RadiusEnd { get { return _RadiusEnd; } }
        public bool IsClockwise { get { return _IsClockwise; } }

        /// <summary>
        /// The clothoid parameter A, with A² = Length / |1 / RadiusStart − 1 / RadiusEnd|.
        /// </summary>
        public double Parameter
        {
            get { return Math.Sqrt(_Length / Math.Abs(1 / _RadiusStart - 1 / _RadiusEnd)); }
        }

        public Clothoid(Point3D start, double azimuthStart, double length, double radiusStart, double radiusEnd, bool isClockwise)
        {
            _PointStart = start;
            _AzimuthStart = azimuthStart;
            _Length = length;
            _RadiusStart = radiusStart;
            _RadiusEnd = radiusEnd;
            _IsClockwise = isClockwise;

            // Simpson's rule over sin and cos of the direction gives the easting and northing.
            double h = length / Steps, dx = 0, dy = 0;
            for (int i = 0; i <= Steps; i++)
            {
                double weight = (i == 0 || i == Steps) ? 1 : (i % 2 == 1 ? 4 : 2);
                double direction = CalcDirectionAtDist(i * h);
                dx += weight * Math.Sin(direction);
                dy += weight * Math.Cos(direction);
            }
            _PointEnd = new Point3D(start.X + dx * h / 3, start.Y + dy * h / 3, start.Z);
        }

        /// <summary>
        /// The azimuth of the tangent at <paramref name="dist" /> along the clothoid.
        /// </summary>
        public double CalcDirectionAtDist(double dist)
        {
            double curvatureStart = 1 / _RadiusStart, curvatureEnd = 1 / _RadiusEnd;
            double turn = curvatureStart * dist + (curvatureEnd - curvatureStart) * dist * dist / (2 * _Length);
            return Point3D.Normalize(_AzimuthStart + (_IsClockwise ? 1 : -1) * turn);
        }
    }

    /// <summary>
    /// A polyline through its points.
    /// </summary>
    public class MultipointLine : ISegment
    {
        private List<Point3D> _List;

        public Point3D this[int index] { get { return _List[index]; } }
        public List<Point3D> List { get { return _List; } }
        public Point3D PointStart { get { return _List[0]; } }
        public Point3D PointEnd { get { return _List[_List.Count - 1]; } }

        /// <summary>
        /// The sum of the plan distances between consecutive points.
        /// </summary>
        public double Length
        {
            get
            {
                double length = 0;
                for (int i = 1; i < _List.Count; i++)
                    length += _List[i - 1].ClosestDistance(_List[i], true);
                return length;
            }
        }

        public MultipointLine(params Point3D[] points)
        {
            _List = new List<Point3D>(points);
        }
    }
}
