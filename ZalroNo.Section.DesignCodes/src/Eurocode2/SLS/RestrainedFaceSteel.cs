using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Reinforcing steel on the restrained tension face.
/// </summary>
public sealed record RestrainedFaceSteel (
    double Cover_mm,
    double BarDiameter_mm,
    Expr RhoPEff,
    double? BarSpacing_mm,
    BondCondition Bond,
    CrackControlSteelScope Scope );
