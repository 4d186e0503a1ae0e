using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Models.DesignChecks;

/// <summary>
/// Design result bundle for a section.
/// Bundles the axial force, shear, torsion, and the bending capacities
/// <c>M_Rd</c> alongside the verification banners.
/// </summary>
public sealed record CapacityReport
{
    /// <summary>
    /// The axial action applied alongside the bending.
    /// </summary>
    public required UnitsNet.Force AxialForce { get; init; }

    /// <summary>The shear capacity.</summary>
    public required ShearCapacityResult Shear { get; init; }

    /// <summary>The torsion result and clauses.</summary>
    public required TorsionCapacityReport Torsion { get; init; }

    /// <summary>
    /// The bending resistance <c>M_Rd</c> about the x axis (<c>M_x</c>).
    /// </summary>
    public required CalcValue<UnitsNet.Torque>? Mx_Rd { get; init; }

    /// <summary>
    /// The bending resistance <c>M_Rd</c> about the y axis (<c>M_y</c>).
    /// </summary>
    public required CalcValue<UnitsNet.Torque>? My_Rd { get; init; }

    /// <summary>The verification popup banner for x-axis moments.</summary>
    public required PopupVerification MxVerification { get; init; }

    /// <summary>The verification popup banner for y-axis moments.</summary>
    public required PopupVerification MyVerification { get; init; }

    /// <summary>The pure compression capacity projection.</summary>
    public required PureAxialCapacityProjection Compression { get; init; }

    /// <summary>The pure tension capacity projection.</summary>
    public required PureAxialCapacityProjection Tension { get; init; }

    /// <summary>
    /// The comparison against published resistance values. Unlike Mx_Rd and My_Rd, it is not
    /// declared nullable, and because it is required, every object initializer that builds a report
    /// must set it.
    /// </summary>
    public required PublishedResistanceComparison PublishedMoment { get; init; }
}
