using System.Collections.Immutable;

using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;

using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Steel with an elastic modulus.
/// </summary>
public abstract record ElasticSteel {
    /// <summary>
    /// Private so that only the nested records can derive from it, which keeps the set of steel
    /// kinds closed.
    /// </summary>
    private ElasticSteel(Pressure modulus, Area area) {
        Modulus = modulus;
        Area = area;
    }

    public Pressure Modulus { get; }

    public Area Area { get; }

    /// <summary>
    /// Reinforcing bars.
    /// </summary>
    public sealed record Bars : ElasticSteel {
        internal Bars(Pressure modulus, Area area) : base(modulus, area) { }
    }

    /// <summary>
    /// Prestressing strands bonded to the concrete.
    /// </summary>
    public sealed record BondedStrands : ElasticSteel {
        internal BondedStrands(Pressure modulus, Area area) : base(modulus, area) { }
    }
}

public sealed record SteelAboutTheLine(
    ElasticSteel Steel,
    AreaMomentOfInertia SecondMoment);

public sealed record SteelOnOneSide(
    ElasticSteel Steel,
    Area Area,
    Length CentroidDepth);

/// <summary>
/// Prestressing tendon crossing the section.
/// </summary>
public abstract record TendonOnTheSection {
    /// <summary>
    /// Private for the same reason: Bonded and Unbonded are the only tendon kinds.
    /// </summary>
    private TendonOnTheSection(TendonAction action) {
        Action = action;
    }

    public TendonAction Action { get; }

    /// <summary>
    /// Cannot slip against the grout that holds it.
    /// </summary>
    public sealed record Bonded : TendonOnTheSection {
        internal Bonded(TendonAction action) : base(action) { }
    }

    /// <summary>
    /// Free to slip against its surroundings.
    /// </summary>
    public sealed record Unbonded : TendonOnTheSection {
        internal Unbonded(TendonAction action) : base(action) { }
    }
}

/// <summary>
/// Orientation of the neutral axis and the side of the section in compression.
/// </summary>
public sealed record CompressionFrame {
    private const double SidewaysToleranceOfASymmetricSolve = 1e-9;

    private readonly Length _compressionFaceLocalY;
    private readonly bool _compressionFaceIsTop;

    internal CompressionFrame(Angle inclination, Length zeroLineDepth, Length sectionDepth, TensionFace tensionFace) {
        NeutralAxisInclination = inclination;
        ZeroLineDepth = zeroLineDepth;
        _compressionFaceLocalY = tensionFace.At(sectionDepth);
        _compressionFaceIsTop = !tensionFace.IsTopLocalFibre;
    }

    public Angle NeutralAxisInclination { get; }

    public Length ZeroLineDepth { get; }

    /// <summary>
    /// Unit normal to the neutral axis. Its sign flips with the compressed side, so it keeps the
    /// same sense relative to that side.
    /// </summary>
    public double NormalX => (_compressionFaceIsTop ? -1 : 1) * Math.Sin(NeutralAxisInclination.Radians);

    public double NormalY => (_compressionFaceIsTop ? 1 : -1) * Math.Cos(NeutralAxisInclination.Radians);

    /// <summary>
    /// A normal whose X is within 1e-9 of zero means the inclination is near 0° or 180°, which is
    /// treated as plain bending about the horizontal axis.
    /// </summary>
    public bool BendsAboutTheHorizontalAxis => Math.Abs(NormalX) < SidewaysToleranceOfASymmetricSolve;

    /// <summary>
    /// Depth of a point below the compression face, measured across the neutral axis.
    /// </summary>
    public Length DepthOf(Point point) {
        var localY = point.ToLocal(NeutralAxisInclination).Y;
        // The sign is chosen so that depth grows from zero at the compression face into the
        // section, whichever face is compressed.
        return _compressionFaceIsTop ? _compressionFaceLocalY - localY : localY - _compressionFaceLocalY;
    }
}

/// <summary>
/// Linear strain distribution of an elastic section under an axial force and moments about both axes.
/// </summary>
public readonly struct ElasticStrainPlane {
    private readonly double _ε_N;
    private readonly double _c1;
    private readonly double _c2;
    private readonly double _c3;
    private readonly double _c4;
    private readonly double _cx_Meters;
    private readonly double _cy_Meters;

    public ElasticStrainPlane(Force N, Torque M_x, Torque M_y, Force EA, Point centroid, double EI_xx, double EI_yy, double EI_xy) {
        _cx_Meters = centroid.X.Meters;
        _cy_Meters = centroid.Y.Meters;
        // With no axial stiffness, the axial strain is taken as zero rather than dividing by zero.
        _ε_N = EA.Newtons == 0d ? 0d : N / EA;

        var determinant = EI_xx * EI_yy - EI_xy * EI_xy;
        // A near-singular bending stiffness matrix cannot be inverted, so all bending terms are
        // zero and only the axial strain remains.
        if (Math.Abs(determinant) < 1e-12) {
            _c1 = _c2 = _c3 = _c4 = 0d;
            return;
        }

        // These are the inverse of the 2x2 bending stiffness matrix applied to the moments, taken
        // about the centroid.
        _c1 = EI_xy * M_x.NewtonMeters / determinant;
        _c2 = EI_yy * M_x.NewtonMeters / determinant;
        _c3 = EI_xx * M_y.NewtonMeters / determinant;
        _c4 = EI_xy * M_y.NewtonMeters / determinant;
    }

    public double StrainAt(double x_meters, double y_meters) {
        var dx = x_meters - _cx_Meters;
        var dy = y_meters - _cy_Meters;
        var fromMx = _c1 * dx - _c2 * dy;
        var fromMy = -(_c3 * dx) + _c4 * dy;
        // The total is negated, so the result has the opposite sign convention to N/EA.
        return -(_ε_N + (fromMx + fromMy));
    }

    internal double CompressionPositiveCurvatureAlong(Angle bendingAxis) =>
        -(_c3 - _c1) * Math.Sin(bendingAxis.Radians) + (_c2 - _c4) * Math.Cos(bendingAxis.Radians);

    public (double, double)? TensionDirection() {
        var x = _c1 - _c3;
        var y = _c4 - _c2;
        var length = Math.Sqrt(x * x + y * y);
        // Returns null when the bending terms cancel, leaving no curvature and so no direction.
        if (length != 0d) {
            return (x / length, y / length);
        }

        return null;
    }
}
