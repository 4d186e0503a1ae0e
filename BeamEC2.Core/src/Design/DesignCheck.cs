using System;
using System.Collections.Generic;
using System.Linq;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;

namespace BeamEC2.Core.Design;

/// <summary>
/// Design Check class for BCC with Utilization Ratio and Status for sorting and display in the BCC DataGrid.
/// </summary>
public record DesignCheck(
    string Paragraph,
    Calculation<double> Check,
    string ShortDescription,
    DesignCheckType DesignCheckType,
    string? ExtraInfo = null,
    bool IsActivated = true,
    CrossSectionReinforcement? UpperEdgeReinforcement = null,
    CrossSectionReinforcement? LowerEdgeReinforcement = null,
    XKey? LocationCoordinate = null,
    bool IsApplicable = true,
    bool UserActivated = true) : IComparable<DesignCheck>
{
    /// <summary>
    /// A deactivated check reads "N/A" whatever its result; an active one passes only when the
    /// calculation succeeded and the ratio is at most 1, so exactly 1.0 passes and 1.01 fails.
    /// </summary>
    public string Status => IsActivated ? Check.WasSuccessful && Check.Result <= 1 ? "PASS" : "FAIL" : "N/A";

    /// <summary>
    /// Captured once at construction from Check.Result, so a `with` copy that swaps Check keeps the
    /// old ratio.
    /// </summary>
    public double UtilizationRatio { get; } = Check.Result;

    // List over the Latex equations for easy single line data-binding in DataGrid.
    public List<string> LatexEquations { get; } = Check.LatexEquationLines.Any() || Check.WasSuccessful
        ? Check.LatexEquationLines.Select(x => x.NormalLatex).ToList()
        : ["\\text{" + Check.ErrorMessage + "}"];

    /// <summary>
    /// Orders by utilisation only; other must not be null, because the null-forgiving operator
    /// leaves a null argument to throw.
    /// </summary>
    public int CompareTo(DesignCheck? other) => UtilizationRatio.CompareTo(other!.UtilizationRatio);

    /// <summary>
    /// When IsActivated is omitted, a check counts as active only if it is both applicable and
    /// switched on by the user.
    /// </summary>
    public static DesignCheck Create(
        string Paragraph,
        Calculation<double> Check,
        string ShortDescription,
        DesignCheckType DesignCheckType,
        string? ExtraInfo = null,
        bool? IsActivated = null,
        CrossSectionReinforcement? UpperEdgeReinforcement = null,
        CrossSectionReinforcement? LowerEdgeReinforcement = null,
        XKey? LocationCoordinate = null,
        bool IsApplicable = true,
        // This parameter is used to determine if the design check is activated in the BCC dashboard.
        // There is a checbox on each design check in the BCC dashboard that can be used to toggle the activation of the design check.
        bool UserActivated = true) =>
        new(Paragraph,
            Check,
            ShortDescription,
            DesignCheckType,
            ExtraInfo,
            IsActivated ?? (IsApplicable && UserActivated),
            UpperEdgeReinforcement,
            LowerEdgeReinforcement,
            LocationCoordinate,
            IsApplicable,
            UserActivated);
}
