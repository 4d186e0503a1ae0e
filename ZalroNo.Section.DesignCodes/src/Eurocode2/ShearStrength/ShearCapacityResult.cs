/*
 * Holds the result of a shear capacity calculation in one of three record shapes: a concrete-only
 * result, a truss result with provided stirrups, or a no-tension-chord result. The base record
 * carries the inputs all three share, and its private constructor lets only the nested records
 * derive from it directly. Each shape works out its own governing mechanism, upper limit, reported
 * resistance and report steps. Callers can therefore read EffectiveCapacity, GoverningMechanism or
 * ToCalculationReport without branching on the shape. ConcreteOnly and Truss both go through
 * Stated, which fixes their reported resistance and report contents.
 */
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

public abstract record ShearCapacityResult {

    /// <summary>
    /// Private, so the shared values can only be set through the nested records' constructors.
    /// </summary>
    private ShearCapacityResult (
        Expr cotTheta,
        CrackedUncrackedRegime regime,
        PretensionedTransferPosition alphaLTransferPosition,
        Expr b_w) {
        this.CotTheta = cotTheta;
        this.Regime = regime;
        this.AlphaLTransferPosition = alphaLTransferPosition;
        this.B_w = b_w;
    }

    public Expr CotTheta { get; init; }

    public CrackedUncrackedRegime Regime { get; init; }

    public PretensionedTransferPosition AlphaLTransferPosition { get; init; }

    public Expr B_w { get; init; }

    public Var D { get; init; }

    /// <summary>
    /// Truss always counts as having stirrups and ConcreteOnly never does, while NoTensionChord
    /// depends on whether ProvidedStirrups was given. A record of any other type reaching this
    /// switch makes it throw.
    /// </summary>
    internal bool HasProvidedStirrups => this switch {
        ConcreteOnly => false,
        Truss => true,
        NoTensionChord x => x.ProvidedStirrups is not null
    };

    public abstract ShearGoverningMechanism GoverningMechanism { get; }

    public abstract CalcValue<Force>? UpperLimit { get; }

    public abstract CalcValue<Force>? ReportedResistance { get; }

    /// <summary>
    /// Falls back to zero when there is no reported resistance. That can happen only for
    /// NoTensionChord, whose UncrackedConcreteOnlyResistance may be null, because Stated always
    /// reports a non-null V_Rd.
    /// </summary>
    public Force EffectiveCapacity => ReportedResistance is { } r ? r.Value : Force.Zero;

    public abstract CalculationReport ToCalculationReport ();

    public abstract record Stated : ShearCapacityResult {

        /// <summary>
        /// Private protected, so only the derived records in this assembly supply the three design
        /// forces alongside the shared values.
        /// </summary>
        private protected Stated (
            CalcValue<Force> v_Rdc,
            CalcValue<Force> v_Rdmax,
            CalcValue<Force> v_Rd,
            Expr cotTheta,
            CrackedUncrackedRegime regime,
            PretensionedTransferPosition alphaLTransferPosition,
            Expr b_w) : base (cotTheta, regime, alphaLTransferPosition, b_w) {
            this.V_Rdc = v_Rdc;
            this.V_Rdmax = v_Rdmax;
            this.V_Rd = v_Rd;
        }

        public CalcValue<Force> V_Rdc { get; init; }

        public CalcValue<Force> V_Rdmax { get; init; }

        public CalcValue<Force> V_Rd { get; init; }

        /// <summary>
        /// Sealed, so ConcreteOnly and Truss both report V_Rd as their resistance and cannot
        /// override it.
        /// </summary>
        public sealed override CalcValue<Force>? ReportedResistance => V_Rd;

        /// <summary>
        /// Lists only V_{Rd,c} and V_{Rd,max}, in that order. V_Rd itself, and V_Rds for a truss,
        /// are not added as steps.
        /// </summary>
        public sealed override CalculationReport ToCalculationReport ()
            => CalculationReport.Empty
                                .WithStep ("V_{Rd,c}", V_Rdc.Expr)
                                .WithStep ("V_{Rd,max}", V_Rdmax.Expr);

    }

    /// <summary>
    /// Unlike the Stated shapes, every resistance here is optional. The stirrups field decides both
    /// the reason text and the mechanism.
    /// </summary>
    public sealed record NoTensionChord : ShearCapacityResult {

        public ProvidedShearReinforcement? ProvidedStirrups { get; init; }

        public CalcValue<Force>? UncrackedResistance { get; init; }

        public CalcValue<Force>? UncrackedConcreteOnlyResistance { get; init; }

        public CalcValue<Force>? UncrackedConcreteOnlyUpperLimit { get; init; }

        public NoTensionChord (
            Expr CotTheta,
            CrackedUncrackedRegime Regime,
            PretensionedTransferPosition AlphaLTransferPosition,
            Expr B_w,
            ProvidedShearReinforcement? ProvidedStirrups,
            CalcValue<Force>? UncrackedResistance,
            CalcValue<Force>? UncrackedConcreteOnlyResistance,
            CalcValue<Force>? UncrackedConcreteOnlyUpperLimit) : base (CotTheta, Regime, AlphaLTransferPosition, B_w) {
            this.ProvidedStirrups = ProvidedStirrups;
            this.UncrackedResistance = UncrackedResistance;
            this.UncrackedConcreteOnlyResistance = UncrackedConcreteOnlyResistance;
            this.UncrackedConcreteOnlyUpperLimit = UncrackedConcreteOnlyUpperLimit;
        }

        /// <summary>
        /// Chooses between the two copy strings only by whether stirrups were provided.
        /// </summary>
        public string Reason {
            get {
                return this.ProvidedStirrups is null
                    ? ShearCheckCopy.NoSteelOnTensionFace
                    : ShearCheckCopy.TrussNoSteelOnTensionFace;
            }
        }

        /// <summary>
        /// With stirrups the result is always NoTensionChord. Without them, the upper limit governs
        /// only when both values are present and the limit does not exceed UncrackedResistance. For
        /// example, a limit of 80 kN against 95 kN gives UpperLimitWithoutShearReinforcement. A
        /// limit of 100 kN, or a missing value, gives ConcreteOnly.
        /// </summary>
        public override ShearGoverningMechanism GoverningMechanism {
            get {
                return this.ProvidedStirrups is null
                    ? this.UpperLimit is { } upper && this.UncrackedResistance is { } unCracked && upper.Value <= unCracked.Value
                        ? ShearGoverningMechanism.UpperLimitWithoutShearReinforcement
                        : ShearGoverningMechanism.ConcreteOnly
                    : ShearGoverningMechanism.NoTensionChord;
            }
        }

        public override CalcValue<Force>? UpperLimit => this.UncrackedConcreteOnlyUpperLimit;

        /// <summary>
        /// The reported value is UncrackedConcreteOnlyResistance, not the UncrackedResistance that
        /// the mechanism check compares against.
        /// </summary>
        public override CalcValue<Force>? ReportedResistance => this.UncrackedConcreteOnlyResistance;

        /// <summary>
        /// Adds a single V_{Rd,c} step from UncrackedResistance, or gives an empty report when that
        /// value is null.
        /// </summary>
        public override CalculationReport ToCalculationReport()
            => this.UncrackedResistance is { } r
                ? CalculationReport.Empty.WithStep ("V_{Rd,c}", r.Expr)
                : CalculationReport.Empty;

        /// <summary>
        /// Returns the values in the same order as the constructor parameters, so positional
        /// patterns line up with construction.
        /// </summary>
        public void Deconstruct (
            out Expr CotTheta,
            out CrackedUncrackedRegime Regime,
            out PretensionedTransferPosition AlphaLTransferPosition,
            out Expr B_w,
            out ProvidedShearReinforcement? ProvidedStirrups,
            out CalcValue<Force>? UncrackedResistance,
            out CalcValue<Force>? UncrackedConcreteOnlyResistance,
            out CalcValue<Force>? UncrackedConcreteOnlyUpperLimit) {
            CotTheta = this.CotTheta;
            Regime = this.Regime;
            AlphaLTransferPosition = this.AlphaLTransferPosition;
            B_w = this.B_w;
            ProvidedStirrups = this.ProvidedStirrups;
            UncrackedResistance = this.UncrackedResistance;
            UncrackedConcreteOnlyResistance = this.UncrackedConcreteOnlyResistance;
            UncrackedConcreteOnlyUpperLimit = this.UncrackedConcreteOnlyUpperLimit;
        }

    }

    /// <summary>
    /// Result without stirrups. It adds an optional upper limit that applies when no shear
    /// reinforcement is present.
    /// </summary>
    public sealed record ConcreteOnly : Stated {

        public CalcValue<Force>? V_RdmaxWithoutShearReinforcement { get; init; }

        public ConcreteOnly (
            CalcValue<Force> V_Rdc,
            CalcValue<Force> V_Rdmax,
            CalcValue<Force> V_Rd,
            Expr CotTheta,
            CrackedUncrackedRegime Regime,
            PretensionedTransferPosition AlphaLTransferPosition,
            Expr B_w,
            CalcValue<Force>? V_RdmaxWithoutShearReinforcement) : base (V_Rdc, V_Rdmax, V_Rd, CotTheta, Regime, AlphaLTransferPosition, B_w) {

            this.V_RdmaxWithoutShearReinforcement = V_RdmaxWithoutShearReinforcement;

        }

        /// <summary>
        /// The limit governs when it is present and at most V_Rdc. For example, a limit of 120 kN
        /// against a V_Rdc of 120 kN picks UpperLimitWithoutShearReinforcement. A null limit always
        /// gives ConcreteOnly.
        /// </summary>
        public override ShearGoverningMechanism GoverningMechanism
            => this.V_RdmaxWithoutShearReinforcement is { } upper && upper.Value <= this.V_Rdc.Value
                ? ShearGoverningMechanism.UpperLimitWithoutShearReinforcement
                : ShearGoverningMechanism.ConcreteOnly;

        public override CalcValue<Force>? UpperLimit => this.V_RdmaxWithoutShearReinforcement;

        /// <summary>
        /// Follows the constructor order, with the optional limit last.
        /// </summary>
        public void Deconstruct (
            out CalcValue<Force> V_Rdc,
            out CalcValue<Force> V_Rdmax,
            out CalcValue<Force> V_Rd,
            out Expr CotTheta,
            out CrackedUncrackedRegime Regime,
            out PretensionedTransferPosition AlphaLTransferPosition,
            out Expr B_w,
            out CalcValue<Force>? V_RdmaxWithoutShearReinforcement) {
            V_Rdc = this.V_Rdc;
            V_Rdmax = this.V_Rdmax;
            V_Rd = this.V_Rd;
            CotTheta = this.CotTheta;
            Regime = this.Regime;
            AlphaLTransferPosition = this.AlphaLTransferPosition;
            B_w = this.B_w;
            V_RdmaxWithoutShearReinforcement = this.V_RdmaxWithoutShearReinforcement;
        }

    }

    /// <summary>
    /// Result where provided stirrups carry shear. V_Rds is kept next to V_Rdmax so the governing
    /// failure can be chosen between them.
    /// </summary>
    public sealed record Truss : Stated {

        public CalcValue<Force> V_Rds { get; init; }

        public ProvidedShearReinforcement ProvidedStirrups { get; init; }

        /// <summary>
        /// Not set by the constructor or returned by Deconstruct. It must be given in an object
        /// initializer or a with-expression, otherwise it keeps its default value.
        /// </summary>
        public ShearBranch DemandBranch {get;init; }

        public Truss (CalcValue<Force> V_Rdc,
            CalcValue<Force> V_Rdmax,
            CalcValue<Force> V_Rd,
            Expr CotTheta,
            CrackedUncrackedRegime Regime,
            CalcValue<Force> V_Rds,
            ProvidedShearReinforcement ProvidedStirrups,
            PretensionedTransferPosition AlphaLTransferPosition,
            Expr B_w)
            : base (V_Rdc, V_Rdmax, V_Rd, CotTheta, Regime, AlphaLTransferPosition, B_w) {

            this.V_Rds = V_Rds;
            this.ProvidedStirrups = ProvidedStirrups;

        }

        /// <summary>
        /// A demand branch where concrete carries the shear reports ConcreteOnly, even though
        /// stirrups are present. Otherwise V_Rds is compared with V_Rdmax.
        /// </summary>
        public override ShearGoverningMechanism GoverningMechanism {
            get {
                if (this.DemandBranch is ShearBranch.ConcreteCarries) {
                    return ShearGoverningMechanism.ConcreteOnly;
                }

                // A tie counts as strut crushing. For example, a V_Rds of 300 kN against a V_Rdmax
                // of 250 kN gives StrutCrushing, and 200 kN against 250 kN gives StirrupYield.
                return this.V_Rds.Value >= this.V_Rdmax.Value
                    ? ShearGoverningMechanism.StrutCrushing
                    : ShearGoverningMechanism.StirrupYield;
            }
        }

        public override CalcValue<Force>? UpperLimit => this.V_Rdmax;

        /// <summary>
        /// Matches the constructor order, where V_Rds and ProvidedStirrups come before
        /// AlphaLTransferPosition. DemandBranch is left out.
        /// </summary>
        public void Deconstruct (
            out CalcValue<Force> V_Rdc,
            out CalcValue<Force> V_Rdmax,
            out CalcValue<Force> V_Rd,
            out Expr CotTheta,
            out CrackedUncrackedRegime Regime,
            out CalcValue<Force> V_Rds,
            out ProvidedShearReinforcement ProvidedStirrups,
            out PretensionedTransferPosition AlphaLTransferPosition,
            out Expr B_w) {
            V_Rdc = this.V_Rdc;
            V_Rdmax = this.V_Rdmax;
            V_Rd = this.V_Rd;
            CotTheta = this.CotTheta;
            Regime = this.Regime;
            V_Rds = this.V_Rds;
            ProvidedStirrups = this.ProvidedStirrups;
            AlphaLTransferPosition = this.AlphaLTransferPosition;
            B_w = this.B_w;
        }

    }

}
