using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;


namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// Result of the EC2 torsion links reinforcement calculation.
/// </summary>
/// <param name="T_Ed">Design torsion applied at the outer boundary of the core.</param>
/// <param name="T_Rds">Torsion capacity of the provided closed links.</param>
/// <param name="Shear">Shear verification of the selected closed links.</param>
/// <param name="UtilizationExpr">Residual expression 1 - T_Ed / T_Rds used for validation.</param>
/// <param name="UtilizationRatio">Utilisation ratio T_Ed / T_Rds.</param>
public sealed record TorsionLinksResult(
    Torque T_Ed,
    CalcValue<Torque> T_Rds,
    TorsionLinksShear Shear,
    Expr UtilizationExpr,
    double UtilizationRatio) : IPopupDesignResult;
