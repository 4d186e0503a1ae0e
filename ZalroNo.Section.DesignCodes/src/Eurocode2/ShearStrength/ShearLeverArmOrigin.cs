using System;
using System.Collections.Generic;
using System.Threading;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// Provenance of the lever arm <c>z</c> used in the shear checks: the plain <c>0.9d</c> shortcut
/// (possibly annotated or flagged), a shortcut pinned to its own clause and annotation, the
/// separation of the resultants floored at <c>0.9d</c>, the separation between the chords, or the
/// separation solved under biaxial bending.
/// </summary>
public abstract record ShearLeverArmOrigin
{
    private const double ShortcutFactor = 0.9;

    private const string FloorUnderAxialForceClause = "EN 1992-1-1:2023 §8.2.1(3)";

    /// <summary>
    /// The private constructor limits subclasses to the nested records, so the set of origins is
    /// closed.
    /// </summary>
    private ShearLeverArmOrigin()
    {
    }

    /// <summary>EC2 §6.2.3(1): z = 0.9d.</summary>
    public static ShearLeverArmOrigin Shortcut { get; } = new ShortcutOrigin();

    /// <summary>The 0.9d shortcut where the combination carries neither axial force nor bending moment.</summary>
    internal static ShearLeverArmOrigin NoBendingShortcut { get; } =
        new AnnotatedShortcut("No axial force or bending moment under this combination.");

    /// <summary>The 0.9d shortcut, stated as the floor for shear resistance.</summary>
    private static ShearLeverArmOrigin FlooredShortcut { get; } =
        new AnnotatedShortcut("Not taken below $0.9d$ for shear resistance.");

    /// <summary>The floored shortcut under axial force, cited at EN 1992-1-1:2023 §8.2.1(3).</summary>
    private static ShearLeverArmOrigin FlooredShortcutUnderAxialForce { get; } =
        new DefinedOrigin(
            FloorUnderAxialForceClause,
            "Not taken below $0.9d$ for shear resistance, also under axial force.");

    internal abstract StepExpr Node(Length d);

    internal abstract ShearLeverArmOrigin Floored(bool underAxialForce);

    /// <summary>The plain 0.9d shortcut.</summary>
    private sealed record ShortcutOrigin : ShearLeverArmOrigin
    {
        internal override StepExpr Node(Length d) => Expr.Step("z", ShortcutLever(d), "Lever arm", UnitConversion.Millimeters) with { EurocodeRef = "EC2 6.2.3(1)" };

        /// <summary>
        /// Already the 0.9d value, so flooring leaves it unchanged.
        /// </summary>
        internal override ShearLeverArmOrigin Floored(bool underAxialForce) => this;
    }

    /// <summary>A shortcut point whose <see cref="StepExpr.Annotation"/> names its EC2 flag verbatim.</summary>
    private sealed record AnnotatedShortcut(string Annotation) : ShearLeverArmOrigin
    {
        /// <summary>
        /// Built from Shortcut.Node so the formula and clause stay in one place. Only the
        /// annotation is replaced.
        /// </summary>
        internal override StepExpr Node(Length d) => Shortcut.Node(d) with { Annotation = Annotation };

        internal override ShearLeverArmOrigin Floored(bool underAxialForce) => this;
    }

    /// <summary>The shortcut taken on a flag verbatim — the text travels with the object.</summary>
    public sealed record FlaggedShortcut : ShearLeverArmOrigin
    {
        internal FlaggedShortcut(string flag)
        {
            Flag = flag;
        }

        public string Flag { get; }

        internal override StepExpr Node(Length d) => Shortcut.Node(d) with { Annotation = Flag };

        /// <summary>
        /// Flooring replaces the flag text with one of the shared floored annotations, chosen by
        /// whether axial force is present.
        /// </summary>
        internal override ShearLeverArmOrigin Floored(bool underAxialForce) =>
            underAxialForce ? FlooredShortcutUnderAxialForce : FlooredShortcut;
    }

    /// <summary>The shortcut with its own clause and annotation.</summary>
    internal sealed record DefinedOrigin(string Clause, string Annotation) : ShearLeverArmOrigin
    {
        /// <summary>
        /// Replaces both the clause and the annotation of the shortcut step while keeping its 0.9d
        /// formula.
        /// </summary>
        internal override StepExpr Node(Length d) =>
            Shortcut.Node(d) with { EurocodeRef = Clause, Annotation = Annotation };

        internal override ShearLeverArmOrigin Floored(bool underAxialForce) => this;
    }

    /// <summary>EC2 §6.2.3(1): <c>z = max(Δ, 0.9d)</c>. Built either from the separation
    /// <c>Δ</c> itself (<see cref="Separation"/>) or from the two resultant depths from which
    /// <c>Δ</c> is evaluated.</summary>
    internal sealed record FlooredOrigin : ShearLeverArmOrigin
    {
        /// <summary>
        /// Exactly one source is set at construction: the two depths or a ready separation. With
        /// depths, _separation starts null and is filled on the first read of Separation.
        /// </summary>
        private readonly (Length, Length)? _depths;
        private Expr? _separation;

        public FlooredOrigin(Expr Separation, bool UnderAxialForce)
        {
            _separation = Separation;
            this.UnderAxialForce = UnderAxialForce;
        }

        internal FlooredOrigin(Length depthC, Length depthT, bool underAxialForce)
        {
            _depths = (depthC, depthT);
            UnderAxialForce = underAxialForce;
        }

        /// <summary><c>Δ</c> in millimetres.</summary>
        public Expr Separation => _separation ?? BuildSeparation(ref _separation!, _depths!.Value);

        public bool UnderAxialForce { get; }

        /// <summary><c>Δ</c> in millimetres, by whichever side carries it.</summary>
        private double SeparationMm =>
            _depths is (var depthC, var depthT)
                ? (depthT > depthC ? depthT.Millimeters - depthC.Millimeters : depthC.Millimeters - depthT.Millimeters)
                : _separation!.Evaluate();

        /// <summary>
        /// With d = 500 mm the floor is 450 mm, so a 420 mm separation gives z = 450 mm.
        /// </summary>
        internal override double LeverMm(Length d) => Math.Max(SeparationMm, ShortcutFactor * d.Millimeters);

        internal override StepExpr Node(Length d)
        {
            StepExpr arm = Expr.Step("Δ", Separation, "Separation of the resultants", UnitConversion.Millimeters)
                with { Explanation = "Measured in the direction of the shear force, from the equilibrium at $N_{Ed}$, $M_{Ed}$ on the parabola-rectangle diagram (EC2 3.1.7(1))." };

            return Expr.Step("z", Expr.Max(arm, ShortcutLever(d)), "Lever arm", UnitConversion.Millimeters) with
            {
                EurocodeRef = UnderAxialForce ? FloorUnderAxialForceClause : "EC2 6.2.3(1)",
                Annotation = SeparationMm >= ShortcutFactor * d.Millimeters
                    ? null
                    : UnderAxialForce
                        ? "Not taken below $0.9d$ for shear resistance, also under axial force; the chord force uses the lever arm solved from this combination's equilibrium."
                        : "Not taken below $0.9d$ for shear resistance; the chord force uses the lever arm solved from this combination's equilibrium."
            };
        }

        internal override ShearLeverArmOrigin Floored(bool underAxialForce) => this;

        /// <summary>
        /// Depths are compared in millimetres only when both sides carry depths. Otherwise both
        /// Separation expressions are compared, which builds them on first use.
        /// </summary>
        public bool Equals(FlooredOrigin? other) =>
            ReferenceEquals(this, other)
            || other is not null
               && UnderAxialForce == other.UnderAxialForce
               && (_depths is null || other._depths is null
                   ? EqualityComparer<Expr>.Default.Equals(Separation, other.Separation)
                   : _depths.Value.Item1.Millimeters.Equals(other._depths.Value.Item1.Millimeters)
                     && _depths.Value.Item2.Millimeters.Equals(other._depths.Value.Item2.Millimeters));

        public override int GetHashCode() =>
            _depths is { } depths
                ? HashCode.Combine(depths, UnderAxialForce)
                : HashCode.Combine(Separation, UnderAxialForce);
    }

    /// <summary>The lever arm taken as the distance from the centroid of the steel in the tension
    /// chord to the centroid of the bars outside it, without a floor.</summary>
    private sealed record ChordSeparation(Length DepthC, Length DepthT) : ShearLeverArmOrigin
    {
        /// <summary>
        /// Unlike the resultant separations, no absolute value is taken and no floor is applied.
        /// The result is a_t − a_c, so argument order matters.
        /// </summary>
        internal override double LeverMm(Length d) => DepthT.Millimeters - DepthC.Millimeters;

        internal override StepExpr Node(Length d)
        {
            Var depthC = Expr.Var("a_c", DepthC, LengthUnit.Millimeter) with
            {
                Label = "depth of the opposite bars",
                Explanation = "Depth of the centroid of the bars outside the tension chord."
            };
            Var depthT = Expr.Var("a_t", DepthT, LengthUnit.Millimeter) with { Label = "depth of the tension chord's steel" };
            Expr separation = depthT - depthC;

            return Expr.Step("z", separation, "Lever arm between the chords", UnitConversion.Millimeters)
                with
                {
                    Explanation = "Measured from the centroid of the steel in the tension chord to the centroid of the bars outside it."
                };
        }

        internal override ShearLeverArmOrigin Floored(bool underAxialForce) => this;
    }

    /// <summary>Biaxial bending: <c>z = max(Δ, (1 − cos α) · 0.9 · d)</c>, with <c>α</c> the angle
    /// between the shear force and the normal to the neutral axis. Floored, it becomes a
    /// <see cref="FlooredOrigin"/> over the same separation.</summary>
    internal sealed record SolvedOrigin : ShearLeverArmOrigin
    {
        private readonly (Length, Length)? _depths;
        private Expr? _separation;

        public SolvedOrigin(Expr Separation, double CosAlpha)
        {
            _separation = Separation;
            this.CosAlpha = CosAlpha;
        }

        private SolvedOrigin(Length depthC, Length depthT, double cosAlpha)
        {
            _depths = (depthC, depthT);
            CosAlpha = cosAlpha;
        }

        /// <summary>Builds the origin from the depths of the compression and tension resultants.</summary>
        internal static SolvedOrigin FromDepths(Length depthC, Length depthT, double cosAlpha) =>
            new(depthC, depthT, cosAlpha);

        /// <summary><c>Δ</c> in millimetres.</summary>
        public Expr Separation => _separation ?? BuildSeparation(ref _separation!, _depths!.Value);

        public double CosAlpha { get; }

        /// <summary><c>Δ</c> in millimetres, by whichever side carries it.</summary>
        private double SeparationMm =>
            _depths is (var depthC, var depthT)
                ? (depthT > depthC ? depthT.Millimeters - depthC.Millimeters : depthC.Millimeters - depthT.Millimeters)
                : _separation!.Evaluate();

        /// <summary>
        /// With cos α = 0 this is the full 0.9d floor, and with cos α = 1 the floor vanishes. For
        /// example, cos α = 0.2 and d = 500 mm give 0.8 · 0.9 · 500 = 360 mm.
        /// </summary>
        internal override double LeverMm(Length d) =>
            Math.Max(SeparationMm, (1 - CosAlpha) * ShortcutFactor * d.Millimeters);

        internal override StepExpr Node(Length d)
        {
            double z0 = (1 - CosAlpha) * ShortcutFactor * d.Millimeters;
            // When the separation governs and the floor term is negligible, the report shows z = Δ
            // directly without the floor step. The floor counts as negligible when it rounds to
            // 0.0 mm or cos α rounds to 1.000.
            if (z0 < SeparationMm)
            {
                if (Math.Round(z0, 1) == 0 || Math.Round(CosAlpha, 3) == 1)
                {
                    return Expr.Step("z", Separation, "Lever arm", UnitConversion.Millimeters)
                        with
                        {
                            EurocodeRef = "EC2 6.2.3(1)",
                            Explanation = "Measured in the direction of the shear force, from the equilibrium at $N_{Ed}$, $M_{Ed}$ on the parabola-rectangle diagram (EC2 3.1.7(1))."
                        };
                }
            }

            StepExpr arm = Expr.Step("Δ", Separation, "Separation of the resultants", UnitConversion.Millimeters)
                with { Explanation = "Measured in the direction of the shear force, from the equilibrium at $N_{Ed}$, $M_{Ed}$ on the parabola-rectangle diagram (EC2 3.1.7(1))." };
            Var cosAlpha = Expr.Var(@"\cos\alpha", CosAlpha) with
            {
                Label = "cosine of the neutral axis angle",
                MandatoryDecimals = 3,
                Explanation = "$\\alpha$ is the angle between the shear force and the normal to the neutral axis."
            };
            string lowerBound = "z_min";
            // The floor is built as its own step so the report shows (1 − cos α) · 0.9 · d before
            // the max is taken.
            Expr floor = new Parens(new Const(1) - cosAlpha) * new Const(ShortcutFactor) * (Expr.Var("d", d.Millimeters, "mm") with { Label = "effective depth" });
            StepExpr zMin = Expr.Step(lowerBound, floor, "Lever arm floor", UnitConversion.Millimeters)
                with { Explanation = "EC2 gives no lever arm for biaxial bending; $z$ is read in the direction of the shear force." };

            return Expr.Step("z", Expr.Max(arm, zMin), "Lever arm", UnitConversion.Millimeters)
                with { EurocodeRef = "EC2 6.2.3(1)" };
        }

        /// <summary>
        /// Flooring drops the cos α factor, so the floor returns to the full 0.9d. The origin keeps
        /// whichever source it was built from, depths or expression.
        /// </summary>
        internal override ShearLeverArmOrigin Floored(bool underAxialForce) =>
            _depths is (var depthC, var depthT)
                ? new FlooredOrigin(depthC, depthT, underAxialForce)
                : new FlooredOrigin(_separation!, underAxialForce);

        public bool Equals(SolvedOrigin? other) =>
            ReferenceEquals(this, other)
            || other is not null
               && CosAlpha.Equals(other.CosAlpha)
               && (_depths is null || other._depths is null
                   ? EqualityComparer<Expr>.Default.Equals(Separation, other.Separation)
                   : _depths.Value.Item1.Millimeters.Equals(other._depths.Value.Item1.Millimeters)
                     && _depths.Value.Item2.Millimeters.Equals(other._depths.Value.Item2.Millimeters));

        public override int GetHashCode() =>
            _depths is { } depths
                ? HashCode.Combine(depths, CosAlpha)
                : HashCode.Combine(Separation, CosAlpha);
    }

    /// <summary>
    /// Shared by every origin that shows 0.9d, so the factor and the d variable read the same in
    /// each step.
    /// </summary>
    private static Expr ShortcutLever(Length d) =>
        new Const(ShortcutFactor) * (Expr.Var("d", d.Millimeters, "mm") with { Label = "effective depth" });

    /// <summary>
    /// The lever arm between the two chords: <paramref name="depthC"/> is the centroid depth
    /// <c>a_c</c> of the bars outside the tension chord and <paramref name="depthT"/> the tension
    /// chord's own <c>a_t</c>; <c>z = a_t − a_c</c>.
    /// </summary>
    internal static ShearLeverArmOrigin BetweenChords(Length depthC, Length depthT) =>
        new ChordSeparation(depthC, depthT);

    /// <summary>
    /// Used by the shortcut origins, which do not override it. It gives the same value as
    /// ShortcutFactor · d.
    /// </summary>
    internal virtual double LeverMm(Length d) => ShortcutFactor * d.Millimeters;

    private static Expr BuildSeparation(ref Expr slot, (Length, Length) depths)
    {
        Var depthC = Expr.Var("a_c", depths.Item1, LengthUnit.Millimeter) with
        {
            Label = "depth of the compression resultant",
            Explanation = "Depth of the compression resultant (concrete and compressed bars) from the compressed face, in the direction of the shear force."
        };
        Var depthT = Expr.Var("a_t", depths.Item2, LengthUnit.Millimeter) with
        {
            Label = "depth of the tension resultant",
            Explanation = "Depth of the tension resultant (bars and bonded strands in tension) from the compressed face, in the direction of the shear force."
        };
        // The larger depth goes first, matching SeparationMm, so the reported expression is never
        // negative.
        Expr separation = depths.Item2 > depths.Item1 ? depthT - depthC : depthC - depthT;

        // CompareExchange publishes the built expression only if the slot is still null. If
        // another thread got there first, its instance is returned, so every caller of Separation
        // sees the same Expr.
        return Interlocked.CompareExchange(ref slot, separation, null) ?? separation;
    }
}
