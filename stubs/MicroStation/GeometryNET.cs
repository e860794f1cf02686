// Stand-in for Bentley.GeometryNET (no package is served): the called members only,
// computing for real. Angles in radians inside, lengths in whatever unit the caller uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Bentley.GeometryNET
{
    public struct Angle
    {
        public double Radians { get; set; }
        public double Degrees { get { return Radians * 180.0 / Math.PI; } set { Radians = value * Math.PI / 180.0; } }
        public static Angle FromRadians(double r) { return new Angle { Radians = r }; }
        public static Angle FromDegrees(double d) { return new Angle { Degrees = d }; }
        public static double DegreesToRadians(double d) { return d * Math.PI / 180.0; }
        public static double RadiansToDegrees(double r) { return r * 180.0 / Math.PI; }
        public static Angle operator -(Angle a) { return FromRadians(-a.Radians); }
    }

    public struct DPoint3d
    {
        public double X, Y, Z;
        public DPoint3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public DPoint3d(double x, double y) : this(x, y, 0) { }
        public DPoint3d(DPoint3d p) : this(p.X, p.Y, p.Z) { }
        public static DPoint3d Zero { get { return new DPoint3d(); } }
        public static DPoint3d FromXYZ(double x, double y, double z) { return new DPoint3d(x, y, z); }
        public static DVector3d Subtract(DPoint3d a, DPoint3d b) { return new DVector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public double Distance(DPoint3d p) { return Subtract(p, this).Magnitude; }
        public double DistanceXY(DPoint3d p) { return Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y)); }
        public double Magnitude { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }
        public static implicit operator DPoint3d(DVector3d v) { return new DPoint3d(v.X, v.Y, v.Z); }
        internal DPoint3d Plus(DVector3d v, double s = 1) { return new DPoint3d(X + v.X * s, Y + v.Y * s, Z + v.Z * s); }
        public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z); }
    }

    public struct DVector3d
    {
        public double X, Y, Z;
        public DVector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public DVector3d(DPoint3d p) : this(p.X, p.Y, p.Z) { }
        public static DVector3d Zero { get { return new DVector3d(); } }
        public static DVector3d UnitX { get { return new DVector3d(1, 0, 0); } }
        public static DVector3d UnitY { get { return new DVector3d(0, 1, 0); } }
        public static DVector3d UnitZ { get { return new DVector3d(0, 0, 1); } }
        public static DVector3d Add(DVector3d a, DVector3d b) { return new DVector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public double Magnitude { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }
        public Angle AngleXY { get { return Angle.FromRadians(Math.Atan2(Y, X)); } }
        public double DotProduct(DVector3d v) { return X * v.X + Y * v.Y + Z * v.Z; }
        public DVector3d CrossProduct(DVector3d v) { return new DVector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }
        public Angle AngleTo(DVector3d v) { return Angle.FromRadians(Math.Atan2(CrossProduct(v).Magnitude, DotProduct(v))); }
        public bool NormalizeInPlace() { double m = Magnitude; if (m == 0) return false; ScaleInPlace(1 / m); return true; }
        public void ScaleInPlace(double s) { X *= s; Y *= s; Z *= s; }
        public DVector3d Rotate90CCWXY() { return new DVector3d(-Y, X, Z); }
    }

    public struct DSegment3d
    {
        public DPoint3d StartPoint, EndPoint;
        public DSegment3d(DPoint3d a, DPoint3d b) { StartPoint = a; EndPoint = b; }
        public DSegment3d(double x0, double y0, double x1, double y1) : this(new DPoint3d(x0, y0), new DPoint3d(x1, y1)) { }
        public double Length { get { return StartPoint.Distance(EndPoint); } }
        public DVector3d UnitTangent { get { var v = DPoint3d.Subtract(EndPoint, StartPoint); v.NormalizeInPlace(); return v; } }
    }

    /// <summary>Row-major 3x3 matrix; columns are the rotated axes.</summary>
    public struct DMatrix3d
    {
        internal double[] m;
        /// <summary>
        /// A default DMatrix3d, whose m is null, reads as the identity in this stub; in GeometryNET
        /// a default matrix is all zeros.
        /// </summary>
        internal double this[int r, int c] { get { return m == null ? (r == c ? 1 : 0) : m[r * 3 + c]; } }
        public DMatrix3d(double xx, double xy, double xz, double yx, double yy, double yz, double zx, double zy, double zz)
        { m = new[] { xx, xy, xz, yx, yy, yz, zx, zy, zz }; }
        public static DMatrix3d Identity { get { return Scale(1); } }
        public static DMatrix3d Scale(double s) { return new DMatrix3d(s, 0, 0, 0, s, 0, 0, 0, s); }
        public static DMatrix3d Rotation(int axis, Angle a)
        {
            var u = axis == 0 ? DVector3d.UnitX : axis == 1 ? DVector3d.UnitY : DVector3d.UnitZ;
            return Rotation(u, a);
        }
        public static DMatrix3d Rotation(DVector3d axis, Angle a)
        {
            axis.NormalizeInPlace();
            double c = Math.Cos(a.Radians), s = Math.Sin(a.Radians), t = 1 - c, x = axis.X, y = axis.Y, z = axis.Z;
            return new DMatrix3d(t * x * x + c, t * x * y - s * z, t * x * z + s * y,
                                 t * x * y + s * z, t * y * y + c, t * y * z - s * x,
                                 t * x * z - s * y, t * y * z + s * x, t * z * z + c);
        }
        public static DMatrix3d operator *(DMatrix3d a, DMatrix3d b)
        {
            var r = new double[9];
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) for (int k = 0; k < 3; k++) r[i * 3 + j] += a[i, k] * b[k, j];
            return new DMatrix3d { m = r };
        }
        public DVector3d Multiply(DVector3d v)
        {
            return new DVector3d(this[0, 0] * v.X + this[0, 1] * v.Y + this[0, 2] * v.Z,
                                 this[1, 0] * v.X + this[1, 1] * v.Y + this[1, 2] * v.Z,
                                 this[2, 0] * v.X + this[2, 1] * v.Y + this[2, 2] * v.Z);
        }
        public DVector3d GetColumn(int c) { return new DVector3d(this[0, c], this[1, c], this[2, c]); }
        internal double Determinant
        {
            get { return this[0, 0] * (this[1, 1] * this[2, 2] - this[1, 2] * this[2, 1]) - this[0, 1] * (this[1, 0] * this[2, 2] - this[1, 2] * this[2, 0]) + this[0, 2] * (this[1, 0] * this[2, 1] - this[1, 1] * this[2, 0]); }
        }
        public bool TryInvert(out DMatrix3d inverse)
        {
            double d = Determinant;
            inverse = Identity;
            if (Math.Abs(d) < 1e-300) return false;
            var r = new double[9];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    int r0 = (j + 1) % 3, r1 = (j + 2) % 3, c0 = (i + 1) % 3, c1 = (i + 2) % 3;
                    r[i * 3 + j] = (this[r0, c0] * this[r1, c1] - this[r0, c1] * this[r1, c0]) / d;
                }
            inverse = new DMatrix3d { m = r };
            return true;
        }
        public void ScaleInPlace(double s) { var r = new double[9]; for (int i = 0; i < 9; i++) r[i] = this[i / 3, i % 3] * s; m = r; }
        public bool ToAxisAndAngleOfRotation(out DVector3d axis, out Angle angle)
        {
            axis = new DVector3d(this[2, 1] - this[1, 2], this[0, 2] - this[2, 0], this[1, 0] - this[0, 1]);
            double s = axis.Magnitude / 2, c = (this[0, 0] + this[1, 1] + this[2, 2] - 1) / 2;
            angle = Angle.FromRadians(Math.Atan2(s, c));
            if (!axis.NormalizeInPlace()) axis = DVector3d.UnitZ;
            return true;
        }
    }

    public struct DTransform3d
    {
        public DMatrix3d Matrix;
        public DPoint3d Translation { get; set; }
        public DTransform3d(DMatrix3d m) { Matrix = m; Translation = DPoint3d.Zero; }
        public DTransform3d(double qxx, double qxy, double qxz, double tx, double qyx, double qyy, double qyz, double ty, double qzx, double qzy, double qzz, double tz)
        {
            Matrix = new DMatrix3d(qxx, qxy, qxz, qyx, qyy, qyz, qzx, qzy, qzz);
            Translation = new DPoint3d(tx, ty, tz);
        }
        public static DTransform3d Identity { get { return new DTransform3d(DMatrix3d.Identity); } }
        public DPoint3d Multiply(DPoint3d p) { return Translation.Plus(Matrix.Multiply(new DVector3d(p))); }
        public static DTransform3d operator *(DTransform3d a, DTransform3d b)
        {
            return new DTransform3d(a.Matrix * b.Matrix) { Translation = a.Multiply(b.Translation) };
        }
        public static DTransform3d FromTranslation(DVector3d v) { return new DTransform3d(DMatrix3d.Identity) { Translation = v }; }
        public static DTransform3d FromTranslation(DPoint3d p) { return FromTranslation(new DVector3d(p)); }
        public static DTransform3d FromMatrixAndFixedPoint(DMatrix3d m, DPoint3d fixedPoint)
        {
            return new DTransform3d(m) { Translation = fixedPoint.Plus(m.Multiply(new DVector3d(fixedPoint)), -1) };
        }
        public static DTransform3d FromRotationAroundLine(DPoint3d p, DVector3d axis, Angle a)
        {
            return FromMatrixAndFixedPoint(DMatrix3d.Rotation(axis, a), p);
        }
        public bool TryInvert(out DTransform3d inverse)
        {
            DMatrix3d mi;
            bool ok = Matrix.TryInvert(out mi);
            inverse = new DTransform3d(mi) { Translation = DPoint3d.Zero.Plus(mi.Multiply(new DVector3d(Translation)), -1) };
            return ok;
        }
        /// <summary>Local frame at origin with x along xVector, y along yVector (z = their cross product).</summary>
        public static bool TryZProjectionWithInverse(DPoint3d origin, DVector3d xVector, DVector3d yVector, out DTransform3d localToWorld, out DTransform3d worldToLocal, out double error)
        {
            var z = xVector.CrossProduct(yVector);
            localToWorld = new DTransform3d(xVector.X, yVector.X, z.X, origin.X, xVector.Y, yVector.Y, z.Y, origin.Y, xVector.Z, yVector.Z, z.Z, origin.Z);
            error = 0;
            return localToWorld.TryInvert(out worldToLocal);
        }
    }

    public struct DRange3d
    {
        public DPoint3d Low, High;
        public static DRange3d FromPoints(IEnumerable<DPoint3d> points)
        {
            var p = points.ToList();
            return new DRange3d
            {
                Low = new DPoint3d(p.Min(q => q.X), p.Min(q => q.Y), p.Min(q => q.Z)),
                High = new DPoint3d(p.Max(q => q.X), p.Max(q => q.Y), p.Max(q => q.Z))
            };
        }
    }

    /// <summary>An elliptic arc: center + cos(t) * Vector0 + sin(t) * Vector90, t from Start over Sweep.</summary>
    public struct DEllipse3d
    {
        public DPoint3d Center;
        public DVector3d Vector0, Vector90;
        public Angle Start, Sweep;
        public DPoint3d PointAt(double t) { return Center.Plus(Vector0, Math.Cos(t)).Plus(Vector90, Math.Sin(t)); }
    }

    public class FacetOptions
    {
        public double ChordTolerance { get; set; }
    }

    public class CurveLocationDetail
    {
        public DPoint3d Point { get; internal set; }
        public double Fraction { get; internal set; }
        /// <summary>Index of the segment of a line string.</summary>
        public int ComponentIndex { get; internal set; }
        internal double Distance;
    }

    /// <summary>A line string (Points) or an arc (Arc).</summary>
    public class CurvePrimitive
    {
        internal List<DPoint3d> Points;
        internal DEllipse3d? Arc;

        public static CurvePrimitive CreateLineString(IEnumerable<DPoint3d> points) { return new CurvePrimitive { Points = points.ToList() }; }
        public static CurvePrimitive CreateArc(DEllipse3d arc) { return new CurvePrimitive { Arc = arc }; }

        public bool TryGetLineString(IList<DPoint3d> points)
        {
            if (Points == null) return false;
            foreach (var p in Points) points.Add(p);
            return true;
        }

        internal List<DPoint3d> Stroke(double tolerance)
        {
            if (Points != null) return Points.ToList();
            var a = Arc.Value;
            double r = Math.Max(a.Vector0.Magnitude, a.Vector90.Magnitude);
            double step = tolerance > 0 && tolerance < r ? 2 * Math.Acos(1 - tolerance / r) : Math.PI / 8;
            int n = Math.Max(1, Math.Min(2000, (int)Math.Ceiling(Math.Abs(a.Sweep.Radians) / step)));
            var pts = new List<DPoint3d>();
            for (int i = 0; i <= n; i++) pts.Add(a.PointAt(a.Start.Radians + a.Sweep.Radians * i / n));
            return pts;
        }

        double Length(List<DPoint3d> pts, int upTo) { double s = 0; for (int i = 0; i < upTo; i++) s += pts[i].Distance(pts[i + 1]); return s; }

        internal CurveLocationDetail Closest(DPoint3d p, bool xy)
        {
            // Arcs are stroked into chords first, so the closest point on an arc is only
            // approximate, unlike GeometryNET, which solves on the true arc.
            var pts = Stroke(0.0001 * Math.Max(1, Arc.HasValue ? Arc.Value.Vector0.Magnitude : 1));
            CurveLocationDetail best = null;
            double total = Length(pts, pts.Count - 1);
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                var d = DPoint3d.Subtract(pts[i + 1], pts[i]);
                var w = DPoint3d.Subtract(p, pts[i]);
                double dd = xy ? d.X * d.X + d.Y * d.Y : d.DotProduct(d);
                double t = dd == 0 ? 0 : Math.Max(0, Math.Min(1, (xy ? d.X * w.X + d.Y * w.Y : d.DotProduct(w)) / dd));
                var q = pts[i].Plus(d, t);
                double dist = xy ? q.DistanceXY(p) : q.Distance(p);
                if (best == null || dist < best.Distance - 1e-12)
                {
                    double along = Length(pts, i) + t * Math.Sqrt(d.DotProduct(d));
                    best = new CurveLocationDetail { Point = q, ComponentIndex = i, Distance = dist, Fraction = total == 0 ? 0 : along / total };
                }
            }
            return best ?? new CurveLocationDetail { Point = pts[0], Distance = xy ? pts[0].DistanceXY(p) : pts[0].Distance(p) };
        }

        public CurveLocationDetail PointAtSignedDistanceFromFraction(double fraction, double distance, bool allowExtension)
        {
            // Length is measured along chords stroked at 0.0001, so on an arc the point lies near,
            // but not exactly at, the requested distance; GeometryNET measures along the exact
            // arc.
            var pts = Stroke(0.0001);
            double total = Length(pts, pts.Count - 1);
            double target = fraction * total + distance;
            if (!allowExtension) target = Math.Max(0, Math.Min(total, target));
            double s = 0;
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                double len = pts[i].Distance(pts[i + 1]);
                if (target <= s + len || i + 2 == pts.Count)
                {
                    double t = len == 0 ? 0 : (target - s) / len;
                    return new CurveLocationDetail { Point = pts[i].Plus(DPoint3d.Subtract(pts[i + 1], pts[i]), t), ComponentIndex = i, Fraction = total == 0 ? 0 : target / total };
                }
                s += len;
            }
            return new CurveLocationDetail { Point = pts[0] };
        }
    }

    public class CurveVector : IEnumerable<CurvePrimitive>
    {
        readonly List<CurvePrimitive> primitives = new List<CurvePrimitive>();
        public CurveVector(IEnumerable<CurvePrimitive> items) { primitives.AddRange(items); }
        public CurvePrimitive GetPrimitive(int i) { return primitives[i]; }
        public CurvePrimitive GetAt(int i) { return primitives[i]; }
        public IEnumerator<CurvePrimitive> GetEnumerator() { return primitives.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        CurveLocationDetail Closest(DPoint3d p, bool xy)
        {
            return primitives.Select(c => c.Closest(p, xy)).OrderBy(c => c.Distance).First();
        }
        public CurveLocationDetail ClosestPointBounded(DPoint3d p) { return Closest(p, false); }
        public CurveLocationDetail ClosestPointBoundedXY(DPoint3d p) { return Closest(p, true); }

        /// <summary>All primitives joined into one line string, chords within the tolerance.</summary>
        public CurveVector Stroke(FacetOptions options)
        {
            var pts = new List<DPoint3d>();
            foreach (var c in primitives)
                foreach (var p in c.Stroke(options.ChordTolerance))
                    if (pts.Count == 0 || pts[pts.Count - 1].Distance(p) > 1e-9) pts.Add(p);
            return new CurveVector(new[] { CurvePrimitive.CreateLineString(pts) });
        }

        /// <summary>Offset in XY: a positive distance to the left of the direction, corners mitred.</summary>
        public CurveVector CloneOffsetCurvesXY(double distance, int joinOption, int unused)
        {
            // joinOption and the last argument are ignored. Every input, arcs included, is stroked
            // with a chord tolerance of 1 and offset as a single line string with mitred corners,
            // where GeometryNET offsets arcs as arcs and honours the join option.
            var pts = Stroke(new FacetOptions { ChordTolerance = 1 }).GetPrimitive(0).Points;
            Func<int, DVector3d> normal = i =>
            {
                var d = DPoint3d.Subtract(pts[i + 1], pts[i]); d.Z = 0; d.NormalizeInPlace();
                return d.Rotate90CCWXY();
            };
            var result = new List<DPoint3d>();
            for (int i = 0; i < pts.Count; i++)
            {
                DVector3d n;
                if (i == 0) n = normal(0);
                else if (i == pts.Count - 1) n = normal(i - 1);
                else
                {
                    var a = normal(i - 1); var b = normal(i);
                    var bis = DVector3d.Add(a, b);
                    double c = bis.X * a.X + bis.Y * a.Y;
                    n = c < 1e-9 ? a : new DVector3d(bis.X / c, bis.Y / c, 0);
                }
                n.Z = 0;
                result.Add(pts[i].Plus(n, distance));
            }
            return new CurveVector(new[] { CurvePrimitive.CreateLineString(result) });
        }
    }
}
