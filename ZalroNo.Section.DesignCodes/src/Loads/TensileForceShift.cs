namespace ZalroNo.Section.DesignCodes.Loads;

using System;
using UnitsNet;
using UnitsNet.Units;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;

/// <summary>The increase of the design moment due to the <b>shifting rule</b> of <b>EN 1992-1-1 §9.2.1.3(2)</b>:
/// the tensile force at a section is taken from the moment a shift length <c>a_l</c> away.</summary>
public abstract record TensileForceShift
{
    /// <summary>
    /// The private constructor keeps the only subtypes to the nested records.
    /// </summary>
    private TensileForceShift(Torque bare, StepExpr shiftLength)
    {
        Bare = bare;
        ShiftLength = shiftLength;
    }

    /// <summary>The applied bending moment at the section, before the shift.</summary>
    public Torque Bare { get; }

    /// <summary>The shift length <c>a_l</c> of §9.2.1.3(2).</summary>
    public StepExpr ShiftLength { get; }

    /// <summary>The moment added by the shift.</summary>
    public abstract Torque Added { get; }

    /// <summary>The shifted design moment as a calculation step.</summary>
    /// <param name="symbol">The moment's natural notation.</param>
    /// <param name="bare">The bare design moment.</param>
    /// <param name="units">The units the step is written in.</param>
    public abstract StepExpr Moment([NaturalNotation] string symbol, Expr bare, PerMetreUnits units);

    /// <summary>The shift taken as the design shear force times the shift length: <c>ΔM_Ed = |V_Ed|·a_l</c>.</summary>
    public sealed record ByShear : TensileForceShift
    {
        public ByShear(Torque bare, Force v, StepExpr shiftLength) : base(bare, shiftLength)
        {
            V = v;
        }

        /// <summary>The design shear force at the section.</summary>
        public Force V { get; }

        /// <summary>
        /// The sign of the shear does not matter, so the shift only ever adds. The evaluated shift
        /// length is in millimetres, so the kN·mm product is divided by 1000. For example, V = −200
        /// kN and a_l = 450 give 200·450/1000 = 90 kNm.
        /// </summary>
        public override Torque Added
            => Torque.FromKilonewtonMeters(Math.Abs(V.Kilonewtons) * ShiftLength.Evaluate() / 1000d);

        public override StepExpr Moment([NaturalNotation] string symbol, Expr bare, PerMetreUnits units)
        {
            // The bare moment enters as a magnitude, so the shifted result is a magnitude
            // whichever way the section bends.
            var bareMagnitude = Expr.Abs(bare);
            var addedSymbol = "Δ M_Ed";
            var addedValue = Expr.Abs(Expr.Var("V_{\\mathrm{Ed}}", V, ForceUnit.Kilonewton) with { Label = "design shear force" })
                * ShiftLength;
            var shifted = bareMagnitude
                + (Expr.Step(addedSymbol, addedValue, "Moment added by the tensile force shift", units.MomentFromKnMm)
                    with { EurocodeRef = ClauseCitation.Reference("9.2.1.3(2)") });
            return Expr.Step(symbol, shifted, "Shifted design moment", units.MomentKnm);
        }
    }

    /// <summary>The shift read off the member's own moment diagram: the largest moment within <c>a_l</c> of the
    /// section, in the sense in which it acts there.</summary>
    public sealed record AlongTheMember : TensileForceShift
    {
        public AlongTheMember(Torque bare, Torque shiftedMagnitude, StepExpr shiftLength) : base(bare, shiftLength)
        {
            ShiftedMagnitude = shiftedMagnitude;
        }

        /// <summary>The largest moment magnitude within the shift length of the section.</summary>
        public Torque ShiftedMagnitude { get; }

        /// <summary>
        /// The shift never lowers the moment. When the bare magnitude already exceeds the shifted
        /// magnitude, nothing is added. For example, 120 against a bare −150 gives 0, and 120
        /// against a bare 100 gives 20 kNm.
        /// </summary>
        public override Torque Added
            => Torque.FromKilonewtonMeters(Math.Max(0d, ShiftedMagnitude.KilonewtonMeters - Math.Abs(Bare.KilonewtonMeters)));

        /// <summary>
        /// The step mirrors Added: the larger of the bare magnitude and the moment read within a_l
        /// is what the section is designed for.
        /// </summary>
        public override StepExpr Moment([NaturalNotation] string symbol, Expr bare, PerMetreUnits units)
            => Expr.Step(
                    symbol,
                    Expr.Max(
                        Expr.Abs(bare),
                        new MeasuredAtExpr(new SymbolDef("M", "\\mathrm{Ed},a_{l}", false), ShiftLength, ShiftedMagnitude.KilonewtonMeters, units.MomentLabel)),
                    "Shifted design moment",
                    units.MomentKnm)
                with
                {
                    EurocodeRef = ClauseCitation.Reference("9.2.1.3(2)"),
                    Explanation = "The largest moment within $a_l$ of the section on the member's moment diagram, in the sense it acts here"
                };
    }
}

/// <summary>Where the moment diagram for a tensile force shift comes from.</summary>
public abstract record TensileShiftSource
{
    /// <summary>
    /// The private constructor keeps the only sources to the two nested records.
    /// </summary>
    private TensileShiftSource() { }

    /// <summary>The shift is taken at the section; a member's moment diagram may be given.</summary>
    /// <param name="OfTheMember">The member's moment diagram, when one is given.</param>
    public sealed record AtTheSection(MomentWindow? OfTheMember = null) : TensileShiftSource
    {
        /// <summary>
        /// This is a shared source with no diagram, so the shift is worked out at the section
        /// alone.
        /// </summary>
        internal static AtTheSection Instance { get; } = new AtTheSection();

        public MomentWindow? OfTheMember { get; init; } = OfTheMember;

        public override MomentWindow? Diagram => OfTheMember;

        /// <summary>
        /// Without a diagram there is nothing to scale, so the same source is returned.
        /// </summary>
        internal override TensileShiftSource ScaledBy(double scale) => OfTheMember is null ? this : new AtTheSection(OfTheMember.ScaledBy(scale));
    }

    /// <summary>The shift is read off the member's own moment diagram.</summary>
    /// <param name="Window">The member's moment diagram.</param>
    public sealed record AlongTheMember(MomentWindow Window) : TensileShiftSource
    {
        public override MomentWindow? Diagram => Window;

        internal override TensileShiftSource ScaledBy(double scale) => new AlongTheMember(Window.ScaledBy(scale));
    }

    /// <summary>The diagram this source reads; <c>null</c> when none is given.</summary>
    public abstract MomentWindow? Diagram { get; }

    /// <summary>This source with its diagram scaled.</summary>
    internal abstract TensileShiftSource ScaledBy(double scale);
}

/// <summary>A member's moment diagram, read as extremes over an interval and as peaks over the whole member.</summary>
public abstract class MomentWindow
{
    /// <summary>The extremes of the moment over <c>[x − reach, x + reach]</c>.</summary>
    public abstract MomentExtremes ExtremesWithin(Length reach);

    /// <summary>The sagging and hogging peaks over the whole member.</summary>
    public abstract MemberPeaks Peaks { get; }

    /// <summary>This window with every moment it gives multiplied by <paramref name="scale"/>.</summary>
    internal MomentWindow ScaledBy(double scale) => new Scaled(this, scale);

    /// <summary>The peak in the sense of <paramref name="chordMoment"/>, or the larger peak when that moment does not
    /// bend; <c>null</c> when the peak does not bend or acts in the opposite sense.</summary>
    public MomentPeak? PeakTensioning(Torque chordMoment)
    {
        // A chord moment that does not bend has no governing sense; the larger peak is taken then.
        var peaks = Peaks;
        // A positive chord moment selects the sagging peak and a negative one the hogging peak.
        bool signedChord = ForceRegime.Bends(chordMoment.KilonewtonMeters);
        var reported = signedChord ? (chordMoment > Torque.Zero ? peaks.Sagging : peaks.Hogging) : peaks.Larger;
        // && binds tighter than ||. A peak that does not bend is always rejected, and a peak of
        // the opposite sign is rejected only when the chord moment itself bends.
        return (!ForceRegime.Bends(reported.Moment.KilonewtonMeters) || signedChord && Math.Sign(reported.Moment.NewtonMeters) != Math.Sign(chordMoment.NewtonMeters))
            ? null : reported;
    }

    /// <summary>The largest moment within <paramref name="reach"/> of the section, in the sense in which it acts
    /// there.</summary>
    public Torque LargestMagnitudeWithin(Length reach) => ExtremesWithin(reach).InTheSenseAtTheSection;

    /// <summary>
    /// The scaled window reads the wrapped window again on every call, so any change to that window
    /// shows through.
    /// </summary>
    private sealed class Scaled : MomentWindow
    {
        private MomentWindow window;
        private double scale;

        public Scaled(MomentWindow window, double scale)
        {
            this.window = window;
            this.scale = scale;
        }

        public override MomentExtremes ExtremesWithin(Length reach)
        {
            var extremes = window.ExtremesWithin(reach);
            // The moment at the section and both extremes are scaled alike, so their order is kept
            // for positive scales.
            return new MomentExtremes(extremes.Here * scale, extremes.Sagging * scale, extremes.Hogging * scale);
        }

        /// <summary>
        /// Only the moments are scaled; the positions of the peaks stay where they are.
        /// </summary>
        public override MemberPeaks Peaks
            => new MemberPeaks(
                window.Peaks.Sagging with { Moment = window.Peaks.Sagging.Moment * scale },
                window.Peaks.Hogging with { Moment = window.Peaks.Hogging.Moment * scale });
    }
}

/// <summary>One side of a member's moment diagram: the value and where it is.</summary>
/// <param name="Moment">The moment at that side's <see cref="At"/>.</param>
/// <param name="At">Which point of the diagram it is at.</param>
public sealed record MomentPeak(Torque Moment, Length At);

/// <summary>Both sides of a member's moment diagram.</summary>
public sealed record MemberPeaks(MomentPeak Sagging, MomentPeak Hogging)
{
    /// <summary>The member's larger moment, in the sense in which it acts.</summary>
    public MomentPeak Larger =>
        Math.Abs(Hogging.Moment.NewtonMeters) > Math.Abs(Sagging.Moment.NewtonMeters) ? Hogging : Sagging;
}
