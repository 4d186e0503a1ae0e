using System.Runtime.CompilerServices;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Models.DesignChecks;

/// <summary>
///     One load case's utilization (demand / capacity).
/// </summary>
/// <remarks>
///     The row type of the load-case list: one row per load case. Rows compare by reference,
///     not by value.
/// </remarks>
public sealed record LoadCaseUtilization
{
    /// <param name="LoadCaseName">The load case's name.</param>
    /// <param name="LoadCaseId">The load case's id.</param>
    /// <param name="UtilizationRatio">The row's utilization (demand / capacity).</param>
    /// <param name="IsGoverning">This row's case is the member's governing case.</param>
    /// <param name="DerivationCaseId">The id of the case the row's utilization derives from, if any.</param>
    public LoadCaseUtilization(string LoadCaseName,
                               Guid LoadCaseId,
                               double UtilizationRatio,
                               bool IsGoverning,
                               Guid? DerivationCaseId)
    {
        this.LoadCaseName = LoadCaseName;
        this.LoadCaseId = LoadCaseId;
        this.UtilizationRatio = UtilizationRatio;
        this.IsGoverning = IsGoverning;
        this.DerivationCaseId = DerivationCaseId;
    }

    public string LoadCaseName { get; init; }

    public Guid LoadCaseId { get; init; }

    public double UtilizationRatio { get; init; }

    public bool IsGoverning { get; init; }

    public Guid? DerivationCaseId { get; init; }

    /// <summary>
    ///     Percentage label of <see cref="UtilizationRatio"/>, produced by
    ///     <see cref="Expr.FormatPercentText"/>.
    /// </summary>
    public string UtilizationPercentage => Expr.FormatPercentText(UtilizationRatio);

    /// <summary>
    ///     The row's utilization is over 100% (> 1.0 exactly, no rounding applied).
    /// </summary>
    public bool IsFail => UtilizationRatio > 1.0;

    /// <summary>
    ///     The row is marked as open.
    /// </summary>
    public bool IsOpen { get; init; }

    /// <summary>
    /// Rows are equal only when they are the same instance. A copy made with a with expression, or
    /// a row built from identical values, is not equal to the original, and == and != follow the
    /// same rule.
    /// </summary>
    public bool Equals(LoadCaseUtilization? other) => ReferenceEquals(this, other);

    /// <summary>
    /// Identity hash, consistent with the reference Equals; no property value affects it.
    /// </summary>
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

    /// <summary>
    /// Yields only the five constructor values. IsOpen is left out, so positional deconstruction
    /// cannot read it.
    /// </summary>
    public void Deconstruct(out string LoadCaseName,
                            out Guid LoadCaseId,
                            out double UtilizationRatio,
                            out bool IsGoverning,
                            out Guid? DerivationCaseId)
    {
        LoadCaseName = this.LoadCaseName;
        LoadCaseId = this.LoadCaseId;
        UtilizationRatio = this.UtilizationRatio;
        IsGoverning = this.IsGoverning;
        DerivationCaseId = this.DerivationCaseId;
    }
}
