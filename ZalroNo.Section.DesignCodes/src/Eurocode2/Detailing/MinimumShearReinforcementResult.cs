using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>The outcome of the EN 1992-1-1 §9.2.2 minimum-shear-reinforcement check, shown in a design popup.</summary>
public abstract record MinimumShearReinforcementResult(
    Expr UtilizationExpr, double UtilizationRatio, bool Passes, string Notes, StirrupDetailingLimit GoverningLimit) : IPopupDesignResult;

/// <summary>A minimum-shear-reinforcement result for provided stirrups, keeping the shear requirements, the provided stirrups and the link directions that drove the check.</summary>
public sealed record StirrupsProvidedResult(
    ShearRequirements Requirements,
    ProvidedShearReinforcement ProvidedStirrups,
    LinkDirections Directions,
    Expr UtilizationExpr,
    double UtilizationRatio,
    bool Passes,
    string Notes,
    StirrupDetailingLimit GoverningLimit)
    : MinimumShearReinforcementResult(UtilizationExpr, UtilizationRatio, Passes, Notes, GoverningLimit);
