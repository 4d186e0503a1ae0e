using System;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Member;

/// <summary>
/// One step of the cross-section member's lifetime: aging from the build up to the end of the stage.
/// Every building block is a named <see cref="CalcExpr"/> ready for multiplication straight into a
/// strain product (<c>ε_cs</c> is the permille shrinkage strain, <c>‰</c>-tagged;
/// <c>φ</c> is dimensionless).
/// </summary>
public sealed record StageAgeing
{
    /// <summary>
    /// Indexed by the stage an action is applied in. A null entry means that action does not act
    /// yet at this stage's end, and the public accessor turns it into an ArgumentException.
    /// </summary>
    private readonly PerStage<CalcExpr?> _phiForActionAppliedIn;

    /// <summary>
    /// Values are stored as given, with no check that Phi is nonnegative or that the table matches
    /// Stage.
    /// </summary>
    internal StageAgeing(Stage stage, AgeingValue phi, AgeingValue epsCs_permille, CalcExpr? typedToComputedRatio,
        PerStage<CalcExpr?> phiForActionAppliedIn)
    {
        Stage = stage;
        Phi = phi;
        EpsCs_permille = epsCs_permille;
        TypedToComputedRatio = typedToComputedRatio;
        _phiForActionAppliedIn = phiForActionAppliedIn;
    }

    public Stage Stage { get; }

    /// <summary>
    /// Creep coefficient over the stage; nonnegative. Composite: the full AN.4.2/AN.4.3 chain; substrate: AN.4.4.
    /// </summary>
    public AgeingValue Phi { get; }

    /// <summary>
    /// Shrinkage strain over the stage — RM.1.7 convention, sign carried by the consumer
    /// (composite: φ+-dependent part and the positive drying addendum are each inserted
    /// positive and summed); permille-tagged.
    /// </summary>
    public AgeingValue EpsCs_permille { get; }

    /// <summary>
    /// RM.1.9 typed-to-computed ratio as a named expression; <see langword="null"/> for the first stage
    /// and the substrate, which are held at standard moisture.
    /// </summary>
    public CalcExpr? TypedToComputedRatio { get; }

    /// <summary>
    /// Recalibration record for the step's end <see cref="Phi"/>.
    /// </summary>
    public PhiCalibration Calibration { get; init; }

    /// <summary>
    /// Folded age the structure reached at transfer, recorded for the audit.
    /// </summary>
    public StepExpr MaturedAgeAtTransfer { get; internal init; }

    /// <summary>
    /// Creep coefficient at the clock age, when recorded.
    /// </summary>
    public double? PhiAtTheClockAge { get; internal init; }

    /// <summary>
    /// Topping composite emerging at this stage's end; <see langword="null"/> when there is none.
    /// </summary>
    public ToppingStageAgeing? Topping { get; internal init; }

    /// <summary>
    /// φ contribution of an action applied in <paramref name="applied"/>; throws an
    /// <see cref="ArgumentException"/> when the action does not act yet at the end of this stage.
    /// </summary>
    public CalcExpr PhiForActionAppliedIn(Stage applied) =>
        _phiForActionAppliedIn[applied] is { } phi ? phi :
        throw new ArgumentException($"An action applied in {Stages.Name(applied)} does not act yet at the end of {Stages.Name(Stage)}.", nameof(applied));

    /// <summary>
    /// The substrate's storage state carried over transport, which has zero duration:
    /// no creep and no shrinkage over transport, entering as zero increments onto the storage end.
    /// </summary>
    internal static StageAgeing InTransport(StageAgeing storage)
    {
        // An action applied in transport has no time to creep before a zero-duration stage ends,
        // so its contribution is the constant zero.
        var noCreep = new CalcExpr(
            Expr.Step(
                symbol: @"\varphi(t_{\mathrm{tr}},t_{\mathrm{tr}})",
                inner: new Const(0, null),
                description: "Creep coefficient of an action applied in transport, which has zero duration",
                UnitConversion.Dimensionless,
                2
            ),
            siConversionFactor: 1
        );
        // Transport keeps storage's cumulative creep, shrinkage, moisture ratio and calibration.
        // Only the increments become zero, so the totals at transport end equal those at storage
        // end. Actions from transfer and storage reuse storage's lookup, which throws if storage
        // has none. Later stages map to null, so asking for them here throws.
        return new StageAgeing(
            Stage.Transport,
            WithZeroIncrement(storage.Phi, @"\Delta\varphi_{\mathrm{tr}}", "Creep coefficient over transport, which has zero duration", UnitConversion.Dimensionless),
            WithZeroIncrement(storage.EpsCs_permille, new SymbolDef(@"\Delta\varepsilon", @"cs,\mathrm{tr}", true), "Shrinkage strain over transport, which has zero duration", UnitConversion.PermilleIdentity),
            storage.TypedToComputedRatio,
            PerStage.Of<CalcExpr?>(applied => applied switch
            {
                Stage.Transfer or Stage.Storage => storage.PhiForActionAppliedIn(applied),
                Stage.Transport => noCreep,
                Stage.Erection or Stage.FinalShort or Stage.FinalLong => null,
            })
        ) { Calibration = storage.Calibration };
    }

    /// <summary>
    /// A zero per-stage increment onto a cumulative value.
    /// </summary>
    internal static AgeingValue WithZeroIncrement(AgeingValue value, SymbolDef increment, string description, UnitConversion conversion) =>
        value with
        {
            Increment = new CalcExpr(
                Expr.Step(
                    symbol: increment,
                    inner: new Const(0, null),
                    description: description,
                    conversion: conversion
                ),
                siConversionFactor: 1
            )
        };
}
