// Stand-in of the Revit API for building and testing without Revit: points, vectors, transforms,
// boxes and lines with their real maths (lengths in feet, angles in radians).

namespace Autodesk.Revit.DB;

public class XYZ
{
    private const double Tol = 1e-9;

    public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public static XYZ Zero => new(0, 0, 0);
    public static XYZ BasisX => new(1, 0, 0);
    public static XYZ BasisY => new(0, 1, 0);
    public static XYZ BasisZ => new(0, 0, 1);

    public XYZ Add(XYZ p) => new(X + p.X, Y + p.Y, Z + p.Z);
    public XYZ Subtract(XYZ p) => new(X - p.X, Y - p.Y, Z - p.Z);
    public XYZ Multiply(double k) => new(X * k, Y * k, Z * k);
    public XYZ Divide(double k) => k == 0 ? throw Err.Arg("Division by zero.") : new(X / k, Y / k, Z / k);
    public XYZ Negate() => new(-X, -Y, -Z);
    public double DotProduct(XYZ p) => X * p.X + Y * p.Y + Z * p.Z;
    public XYZ CrossProduct(XYZ p) => new(Y * p.Z - Z * p.Y, Z * p.X - X * p.Z, X * p.Y - Y * p.X);
    public double GetLength() => Math.Sqrt(DotProduct(this));
    public double DistanceTo(XYZ p) => Subtract(p).GetLength();
    public bool IsZeroLength() => GetLength() < Tol;
    public XYZ Normalize() => IsZeroLength() ? Zero : Divide(GetLength());
    public bool IsAlmostEqualTo(XYZ p) => IsAlmostEqualTo(p, Tol);
    public bool IsAlmostEqualTo(XYZ p, double tolerance) =>
        Math.Abs(X - p.X) <= tolerance && Math.Abs(Y - p.Y) <= tolerance && Math.Abs(Z - p.Z) <= tolerance;

    public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
    public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
    public static XYZ operator -(XYZ a) => a.Negate();
    public static XYZ operator *(XYZ a, double k) => a.Multiply(k);
    public static XYZ operator *(double k, XYZ a) => a.Multiply(k);
    public static XYZ operator /(XYZ a, double k) => a.Divide(k);

    public override string ToString() =>
        string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F9}, {1:F9}, {2:F9})", X, Y, Z);
}

public class Transform
{
    public Transform(Transform source) : this(source.Origin, source.BasisX, source.BasisY, source.BasisZ) { }
    private Transform(XYZ o, XYZ x, XYZ y, XYZ z) { Origin = o; BasisX = x; BasisY = y; BasisZ = z; }

    public static Transform Identity => new(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);
    public XYZ Origin { get; set; }
    public XYZ BasisX { get; set; }
    public XYZ BasisY { get; set; }
    public XYZ BasisZ { get; set; }
    public double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));

    public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
    public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

    public Transform Inverse
    {
        get
        {
            var det = Determinant;
            if (Math.Abs(det) < 1e-12) throw Err.Op("The transform is not invertible.");
            // Rows of the inverse matrix: cross products of the columns over the determinant.
            XYZ r0 = BasisY.CrossProduct(BasisZ) / det, r1 = BasisZ.CrossProduct(BasisX) / det, r2 = BasisX.CrossProduct(BasisY) / det;
            var inv = new Transform(XYZ.Zero, new XYZ(r0.X, r1.X, r2.X), new XYZ(r0.Y, r1.Y, r2.Y), new XYZ(r0.Z, r1.Z, r2.Z));
            inv.Origin = -inv.OfVector(Origin);
            return inv;
        }
    }

    public Transform Multiply(Transform right) =>
        new(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

    public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
    {
        if (axis.IsZeroLength()) throw Err.Arg("The axis is a zero length vector.");
        var u = axis.Normalize();
        double c = Math.Cos(angle), s = Math.Sin(angle);
        XYZ Rot(XYZ v) => v * c + u.CrossProduct(v) * s + u * (u.DotProduct(v) * (1 - c)); // Rodrigues
        var t = new Transform(XYZ.Zero, Rot(XYZ.BasisX), Rot(XYZ.BasisY), Rot(XYZ.BasisZ));
        t.Origin = origin - t.OfVector(origin);
        return t;
    }
}

public class BoundingBoxXYZ
{
    public XYZ Min { get; set; } = XYZ.Zero;
    public XYZ Max { get; set; } = XYZ.Zero;
    public Transform Transform { get; set; } = Transform.Identity;
    /// <summary>
    /// Copy is an internal helper of this stub and not a member of Revit's public BoundingBoxXYZ.
    /// It gives the copy its own Transform, so changing one box's Transform properties leaves the
    /// other unchanged, while Min and Max still point to the same unchangeable points.
    /// </summary>
    internal BoundingBoxXYZ Copy() => new() { Min = Min, Max = Max, Transform = new Transform(Transform) };
}

public class Outline
{
    public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
    public XYZ MinimumPoint { get; set; }
    public XYZ MaximumPoint { get; set; }
}

public abstract class Curve
{
    public abstract XYZ GetEndPoint(int index);
}

public class Line : Curve
{
    private readonly XYZ _p0, _p1;
    private Line(XYZ p0, XYZ p1) { _p0 = p0; _p1 = p1; }

    // Revit refuses lines shorter than its short-curve tolerance (1/256 ft).
    public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) =>
        endpoint1.DistanceTo(endpoint2) < 1.0 / 256 ? throw Err.Arg("Curve length is too small for Revit's tolerance.") : new(endpoint1, endpoint2);

    public XYZ Origin => _p0;
    public XYZ Direction => (_p1 - _p0).Normalize();
    public override XYZ GetEndPoint(int index) => index switch { 0 => _p0, 1 => _p1, _ => throw Err.Range("index must be 0 or 1.") };
}
