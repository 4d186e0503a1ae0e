using ZalroNo.Section.DomainObjects.Expressions;
namespace ZalroNo.Section.DesignCodes.Checks;
/// <summary>
/// The single canonical ratio assertion: a partial-eq witness whose
/// constructor is the ONLY place a ratio is born. The ONE sanctioned ratio maker is
/// the private expression-built constructor below (<see cref="For"/> and
/// <see cref="ForMeasuredFloor"/> only) — never an <c>init</c> setter and never
/// `new RatioCheck(...)` outside this file, so a hand-typed <c>= 1.0</c> /
/// <c>.Demand</c> / <c>.Capacity</c> is unconstructible. Safety is stated directly:
/// <see cref="IsPassing"/> <c>≡ Ratio &lt;= 1</c> (<c>≤</c>), the fleet convention.
/// The ratio is fully derivable FROM the recorded numerator and
/// denominator operand expressions at the record site (<see cref="For"/>) — derived,
/// not a recomputation; the two operands are recorded as the certificate's second and
/// third nodes. <see cref="Underived"/> assembles a bare ratio node (<c>Utilization</c>)
/// whose operands are NOT a recorded demand/capacity pair: it is NOT a
/// <see cref="Checks.RatioDisplay.Derived"/> node, so <c>ExprCertificate</c> withholds
/// the third chain node.
/// </summary>
public sealed record RatioCheck
{
    /// <summary>
    /// Fields are private readonly and the constructor is private, so only For and ForMeasuredFloor
    /// can set them. With no init accessors, a `with` expression copies them but cannot change
    /// them.
    /// </summary>
    private readonly NamedExpr eta;

    /// <summary>
    /// The ratio is stored rather than recomputed from the operands, because ForMeasuredFloor can
    /// record exactly 1.0 while the operands still divide to slightly more. For example, 10 / 9.98
    /// is about 1.002.
    /// </summary>
    private readonly double ratio;

    private readonly Expr numerator;

    private readonly Expr denominator;

    private RatioCheck(NamedExpr eta, double ratio, Expr numerator, Expr denominator)
    {
        this.eta = eta;
        this.ratio = ratio;
        this.numerator = numerator;
        this.denominator = denominator;
    }

    /// <summary>The assertion's name — the <c>Utilization(Numerator, Denominator)</c>
    /// derived node.</summary>
    public NamedExpr Eta => eta;

    /// <summary>The recorded utilization ratio — the certificate's first (root) node.
    /// Fully derivable from <see cref="Numerator"/> and <see cref="Denominator"/> for a
    /// <see cref="For"/>-built check (<c>Ratio === F(Numerator, Denominator)</c>).</summary>
    public double Ratio => ratio;

    /// <summary>The demand operand expression (e.g. <c>Mu</c>) — the certificate's
    /// second node.</summary>
    public Expr Numerator => numerator;

    /// <summary>The capacity operand expression (e.g. <c>Mrd</c>) — the certificate's
    /// third node.</summary>
    public Expr Denominator => denominator;

    /// <summary>Strict pass predicate: <see langword="true"/> exactly
    /// when the recorded <see cref="Ratio"/> is at most one — this class's ONE safety
    /// predicate every governing-check / ranking / certificate site dispatches through
    /// (the calculator-drives-the-predicate seam); never a duplicated
    /// <c>&lt;=</c> beside a caller literal, never <c>.Capacity</c>. Equivalent to
    /// <c>Ratio == Ratio.Min(1)</c> by totality.</summary>
    public bool IsPassing => Ratio <= 1.0;

    /// <summary>
    /// The comparison sign between the <see cref="Numerator"/> demand and the
    /// <see cref="Denominator"/> capacity (default chain note mechanism #1):
    /// <c>"≤"</c> when <see cref="IsPassing"/> (ratio at most one — demand within
    /// capacity), else <c>">"</c> — the sign that keeps the engineering reading true when
    /// a ratio that the printed rounding would show as exactly <c>1.0000</c> is in truth
    /// just above one. The one home for the sign a default chain note
    /// writes between the two operand symbols, so no recorder hand-types it.
    /// </summary>
    public string ComparisonSign => IsPassing ? "≤" : ">";

    /// <summary>
    /// The (demand, limit) figures the default chain note prints, starting at the given
    /// <paramref name="decimals"/>, with the rounding-noise guard: when
    /// those printed figures would falsely read the comparison sign's own side — the
    /// printed demand at or below the printed limit against a <c>"&gt;"</c> (over-limit)
    /// read, or above it against an <c>"≤"</c> (within-limit) read — we widen the decimals
    /// (see <see cref="PlacesThatReadTrue"/>) until they read the sign TRUE. The returned
    /// strings are <c>ToString(fmt)</c> in the current culture.
    /// </summary>
    public (string demandFig, string limitFig) NoteFigures(
        double demand, double limit, int decimals = 1)
    {
        // The width is chosen on invariant round-trips, but the output is formatted in the current
        // culture. Only the decimal separator may differ, not the digits.
        string fmt = "F" + PlacesThatReadTrue(demand, limit, decimals).ToString();
        return (
            demand.ToString(fmt, System.Globalization.CultureInfo.CurrentCulture),
            limit.ToString(fmt, System.Globalization.CultureInfo.CurrentCulture));
    }

    /// <summary>
    /// The decimal places at which the comparison sign between the
    /// <paramref name="demand"/> and <paramref name="limit"/> reads true after
    /// <c>ToString("F")</c> rounding — the rounding-noise guard the default chain note
    /// applies through <see cref="NoteFigures"/> (its display
    /// contract): starting at <paramref name="decimals"/>, widen one place at a time (up
    /// to fifteen places) while the printed figures would read the sign FALSE. The sign
    /// is re-derived from the PRINTED figures at each width:
    /// <c>IsPassing ? printedDemand &lt;= printedLimit : printedDemand &gt; printedLimit</c>.
    /// </summary>
    public int PlacesThatReadTrue(double demand, double limit, int decimals)
    {
        // If decimals is already 15 or more, the loop never runs and decimals comes back
        // unchanged.
        int places = decimals;
        // The sign is taken from IsPassing on the recorded Ratio, not from the demand and limit
        // passed in. Example: a failing check with demand 1.00004 and limit 1.0 at 4 places prints
        // 1.0000 and 1.0000, which does not read ">". At 5 places it prints 1.00004 > 1.00000, so
        // 5 is returned.
        while (places < 15
            && !ReadsTrue(Printed(demand, places), Printed(limit, places)))
        {
            places++;
        }

        // The count stops at 15 even if the figures still read false there. An example is a
        // failing check whose demand equals its limit.
        return places;
    }

    /// <summary>The sign read over PRINTED figures: passing ⇒ demand ≤ limit, else
    /// demand &gt; limit.</summary>
    private bool ReadsTrue(double printedDemand, double printedLimit) => IsPassing
        ? printedDemand <= printedLimit
        : printedDemand > printedLimit;

    /// <summary>A round-trip through the decimal string at the given places, so the
    /// sign check reads the rounded figures rather than the unrounded binary values.</summary>
    private static double Printed(double value, int places) => double.Parse(
        value.ToString("F" + places.ToString(),
            System.Globalization.CultureInfo.InvariantCulture),
        System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The check's effective demand ÷ capacity ratio from a recorded operand pair,
    /// built the generic way: the derived
    /// <c>Utilization(Numerator, Denominator)</c> node over the two operand
    /// expressions, demand the numerator and capacity the denominator (the
    /// operand-parity discipline). The ratio is fully derivable FROM
    /// the two operand expressions at this site — derived, not recomputed
    /// independently — and the pair is recorded verbatim as the certificate's
    /// second and third nodes (its operand-parity invariant). When
    /// either operand evaluates to <see cref="double.NaN"/> the call site is broken
    /// (a NaN operand reaching Utilization is a calculator bug) and
    /// this method throws <see cref="InvalidOperationException"/>.
    /// </summary>
    public static RatioCheck For(Expr numerator, Expr denominator)
    {
        // The Utilization node is built before the NaN guard, so Eta always wraps the same operand
        // pair that is recorded.
        NamedExpr eta = numerator.Utilization(denominator);
        // This check runs before RatioOf so the exception text can name both operand symbols.
        // RatioOf's own NaN guard carries no symbols.
        if (double.IsNaN(numerator.Evaluate()) || double.IsNaN(denominator.Evaluate()))
        {
            throw new InvalidOperationException(
                $"Utilization operand evaluated to NaN (num='{numerator.ToSymbol()}', " +
                $"den='{denominator.ToSymbol()}'); calculator invariant violated (ADR-0036).");
        }

        // Each operand is evaluated again here. The recorded ratio is whatever these evaluations
        // give to RatioOf.
        double value = RatioOf(numerator.Evaluate(), denominator.Evaluate());
        return new RatioCheck(eta, value, numerator, denominator);
    }

    /// <summary>
    /// The shared ratio arithmetic over already-evaluated demand/capacity values
    /// — a demand at or below 1e-10 reads 0 (the <c>0/0 → 0</c>
    /// governance convention) so an unloaded/uncracked run can never dominate the ranking,
    /// and a zero or negative capacity reads as an infinite utilization (a nonzero demand
    /// against a nil capacity FAILS). A NaN operand throws
    /// <see cref="InvalidOperationException"/>.
    /// </summary>
    internal static double RatioOf(double numerator, double denominator)
    {
        // Only NaN is rejected. Infinite operands pass through to the arithmetic below.
        if (double.IsNaN(numerator) || double.IsNaN(denominator))
        {
            throw new InvalidOperationException(
                "Utilization operand evaluated to NaN; calculator invariant violated (ADR-0036).");
        }

        // Any demand at or below 1e-10, including a negative one or a 0/0 pair, reads 0. A
        // positive demand against zero or negative capacity reads +∞ and fails. Example: 30 / 40
        // gives 0.75, 5 / 0 gives +∞, 0 / 0 gives 0, and 5 / +∞ gives 0.
        return numerator <= 1e-10
            ? 0.0
            : (denominator > 0.0 ? numerator / denominator : double.PositiveInfinity);
    }

    /// <summary>
    /// A measured-floor check: the ratio of the <paramref name="required"/>
    /// demand to the <paramref name="measured"/> capacity, with one exception — when that
    /// ratio reads a finite overage above one while the measured value stays within
    /// <paramref name="readBackNoise"/> of the required one, the overage is read-back
    /// rounding noise and the ratio is recorded as exactly one. The operand pair is
    /// recorded unchanged in either case.
    /// </summary>
    public static RatioCheck ForMeasuredFloor(
        Expr required, Expr measured, double readBackNoise)
    {
        // For runs first, so a NaN operand throws here before any snapping is considered.
        RatioCheck reduced = For(required, measured);
        double snapped = measured.Evaluate();
        double required_ = required.Evaluate();
        // Snapping applies only when the ratio is finite and above one. A zero or negative
        // measured capacity gives +∞ and always stays failing. A measured value at or above the
        // required one already gives a ratio of at most one.
        bool marginal = reduced.Ratio > 1.0
            && double.IsFinite(reduced.Ratio)
            && snapped >= required_ - readBackNoise;
        if (!marginal)
        {
            return reduced;
        }

        // Eta and the operand pair are reused from the unsnapped check, so the certificate nodes
        // are identical. Only the recorded Ratio, and with it IsPassing and ComparisonSign,
        // changes to the passing side.
        return new RatioCheck(
            reduced.Eta,
            1.0,
            required,
            measured);
    }

    /// <summary>
    /// The governing check chain over multiple design arms: the maximum
    /// ratio over the arms on a CHAIN-valued view, the governing arm's identity
    /// read off the maximum's own recorded operand expressions (no grid
    /// enumeration, no index-recompute — the demand and referent props hold
    /// evaluated values, so the caller projects <paramref name="ratioOnChain"/>
    /// onto the chain composition it already evaluates). Pass-through over one
    /// arm: a single-element input yields the arm's own chain-valued projection
    /// as governing, with the projection's own recorded ratio expression captured
    /// verbatim as the governing ratio — the certificate's node numbering is
    /// unchanged against the single-arm form.
    /// </summary>
    public static GoverningRatio<TArm> MaxOf<TArm>(
        IReadOnlyList<TArm> arms,
        Func<TArm, Expr> ratioOnChain)
    {
        // The maximum and the choice of governing arm are both made inside GoverningRatio.Of; this
        // method adds no rule of its own.
        return GoverningRatio<TArm>.Of(arms, ratioOnChain);
    }

    /// <summary>
    /// The worst-arm governing chain: the arm whose own ratio is
    /// maximal, its chain taken WHOLE. For a consumer whose tabled chain and
    /// governing ratio describe ONE arm (the SLS crack-width family — one
    /// arm's four-node chain, one arm's ratio), the combined-max would graft
    /// arm A's bar onto arm B's ratio; the worst-arm chain keeps the tabled
    /// description intact behind an arm-neutral name.
    /// </summary>
    public static GoverningRatio<TArm> WorstArmAlone<TArm>(
        IReadOnlyList<TArm> arms,
        Func<TArm, Expr> ratioOnChain)
    {
        // Unlike MaxOf, this keeps one arm's whole chain as governing, so its tabled chain and
        // ratio come from the same arm.
        return GoverningRatio<TArm>.OfWorstArmAlone(arms, ratioOnChain);
    }

    /// <summary>
    /// A bare ratio node over an arbitrary double-valued ratio (an escape
    /// valve): <c>Const(<paramref name="ratio"/>).Utilization()</c> displayed as
    /// <see cref="RatioDisplay.None"/> (not <see cref="RatioDisplay.Derived"/>).
    /// Reserved for ratio checks whose operands are NOT a recorded demand/capacity
    /// pair — the cater-conditional bending-arm combinator sites, whose load-path
    /// ratios have no recorded numerator/denominator operand pair.
    /// </summary>
    public static NamedExpr Underived(double ratio) =>
        new Const(ratio).Utilization() with
        {
            Display = RatioDisplay.None,
        };
}
