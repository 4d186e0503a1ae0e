using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Result of the SLS concrete stress check (EN 1992-1-1 §7.2(2)): σ_c ≤ k₁·f_ck using the characteristic combination, under the linear-elastic assumption.
/// </summary>
public sealed record SlsConcreteStressResult(Pressure        MaxCompression,
                                             Pressure        AllowableStress,
                                             RatioCheck      Utilization,
                                             string          CalculationNotes,
                                             StressReading   Reading,
                                             Expr   Strength) : IPopupDesignResult
{
    // ---- IPopupDesignResult — convenience accessors -------------------------------------

    public Expr UtilizationExpr => Utilization.Eta;

    /// <summary>
    /// The ratio and pass state come from the held RatioCheck. MaxCompression and AllowableStress
    /// are not compared here, so the verdict always matches Utilization.
    /// </summary>
    public double UtilizationRatio => Utilization.Ratio;

    public bool IsPassing => Utilization.IsPassing;
}

/// <summary>
/// Result of the SLS steel stress check (EN 1992-1-1 §7.2(5)): σ_s ≤ k₃·f_yk using the characteristic combination, under the linear-elastic assumption.
/// </summary>
public sealed record SlsSteelStressResult(Pressure      MaxTension,
                                          Pressure      AllowableStress,
                                          RatioCheck    Utilization,
                                          string        CalculationNotes,
                                          StressReading Reading) : IPopupDesignResult
{
    // ---- IPopupDesignResult — convenience accessors -------------------------------------

    public Expr UtilizationExpr => Utilization.Eta;

    /// <summary>
    /// As in the concrete result, the steel verdict is read from Utilization. MaxTension and
    /// AllowableStress are not consulted by these accessors.
    /// </summary>
    public double UtilizationRatio => Utilization.Ratio;

    public bool IsPassing => Utilization.IsPassing;
}
