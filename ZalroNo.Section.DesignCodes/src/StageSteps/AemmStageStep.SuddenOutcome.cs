/*
 * Holds the private record types that carry intermediate results of a stage step: a closed set of
 * surplus-mix cases, the outcome of a sudden load step, and crack bookkeeping records.
 * SuddenOutcome bundles age, modulus, trial, strain and curvature expressions and stress fields.
 * It can turn a creep pair into a concrete stress increment, or unpack into positional values
 * through Deconstruct.
 */
using System.Collections.Immutable;
using ZalroNo.DesignCodes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Section;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.StageSteps;

public sealed partial class AemmStageStep
{
    private abstract record SurplusMix
    {
        /// <summary>
        /// The private constructor keeps the set of cases closed, because only the three records
        /// nested inside SurplusMix can derive from it.
        /// </summary>
        private SurplusMix()
        {
        }

        public sealed record Alone(string Note) : SurplusMix;

        public sealed record WholeState(string Note) : SurplusMix;

        public sealed record OpensTheFirstCrack() : SurplusMix;
    }

    private sealed partial record SuddenOutcome
    {
        /// <summary>
        /// Each property wraps its backing field with init only, so values are fixed once the
        /// object initializer finishes.
        /// </summary>
        public double Age_days
        {
            get => cxn;
            init => cxn = value;
        }

        public double Modulus
        {
            get => cxo;
            init => cxo = value;
        }

        public Trial Trial
        {
            get => cxp;
            init => cxp = value;
        }

        public StepExpr Strain
        {
            get => cxq;
            init => cxq = value;
        }

        public StepExpr Curvature
        {
            get => cxr;
            init => cxr = value;
        }

        public StressField Field
        {
            get => cxs;
            init => cxs = value;
        }

        public ImmutableArray<CalcExpr> NoLaterCreep
        {
            get => cxt;
            init => cxt = value;
        }

        public StressField Differential
        {
            get => cxu;
            init => cxu = value;
        }

        /// <summary>
        /// The creep Delta goes into the Sudden kind, LiPlus is passed as its own argument, and a
        /// zero expression fills the slot before LiPlus. The differential field is attached through
        /// the initializer. For example, creep (L, 0.2) yields IncrementKind.Sudden(0.2) with L
        /// passed as LiPlus.
        /// </summary>
        public ConcreteStressIncrement Increment((CalcExpr LiPlus, CalcExpr Delta) creep) =>
            new(Stage, Age_days, new IncrementKind.Sudden(creep.Delta), Modulus, CalcExpr.FromValue(0), creep.LiPlus, Field, NoLaterCreep)
            {
                DifferentialField = Differential
            };

        /// <summary>
        /// Unpacks all nine values in positional order, with Stage read from the instance like the
        /// other values.
        /// </summary>
        public void Deconstruct(
            out int Stage,
            out double Age_days,
            out double Modulus,
            out Trial Trial,
            out StepExpr Strain,
            out StepExpr Curvature,
            out StressField Field,
            out ImmutableArray<CalcExpr> NoLaterCreep,
            out StressField Differential)
        {
            Stage = this.Stage;
            Age_days = this.Age_days;
            Modulus = this.Modulus;
            Trial = this.Trial;
            Strain = this.Strain;
            Curvature = this.Curvature;
            Field = this.Field;
            NoLaterCreep = this.NoLaterCreep;
            Differential = this.Differential;
        }
    }

    private sealed record Cracking(CrackedFace Face, CalcExpr Ratio);

    /// <summary>
    /// Unlike Cracking, also keeps the number of the stage in which the crack was set.
    /// </summary>
    private sealed record CrackRecord(int SetInStage, CrackedFace Face, CalcExpr Ratio);

    private sealed record CrackExisted(bool AtStart, bool BeforeNewLoads);

    private sealed partial record CrackCheckPoint(string? Tag, string Description);
}
