/*
 * Two minimum-reinforcement arms: one takes its minimum area from a computed step and reads the
 * total provided area, and the other pairs a compression arm with a flexural arm. The pair defers
 * every answer to whichever arm has the higher utilization ratio.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

public sealed record CompressionMemberMinReinforcement(StepExpr AsMinStep, Expr UtilizationExpr, double UtilizationRatio, CalcValue<Area> As_provided, string Clause) : MinReinforcementArm(UtilizationExpr, UtilizationRatio, As_provided)
{
    public override MinimumArea.Known Minimum { get; } = new MinimumArea.Known(AsMinStep.AsCalcValue<Area>());
    public override bool ReadsTotal => true;
    public override string Clause { get; } = Clause;
}

/// <summary>
/// The governing arm is re-selected for each base argument because the base constructor call cannot
/// reach the Governing property.
/// </summary>
public sealed record LargerOfTwoMinReinforcement(CompressionMemberMinReinforcement Compression, MinReinforcementArm Flexural)
    : MinReinforcementArm(GoverningOf(Compression, Flexural).UtilizationExpr, GoverningOf(Compression, Flexural).UtilizationRatio, GoverningOf(Compression, Flexural).As_provided)
{
    public MinReinforcementArm Governing => GoverningOf(Compression, Flexural);
    public override MinimumArea Minimum => Governing.Minimum;
    public override bool ReadsTotal => Governing.ReadsTotal;
    public override string Clause => Governing.Clause;

    /// <summary>
    /// Ties go to the compression arm, so ratios of 0.8 and 0.8 pick compression, while 0.7 against
    /// 0.9 picks flexural.
    /// </summary>
    private static MinReinforcementArm GoverningOf(CompressionMemberMinReinforcement compression, MinReinforcementArm flexural) => compression.UtilizationRatio >= flexural.UtilizationRatio
            ? compression
            : flexural;
}
