using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The maximum allowable crack width <c>w_k,max</c>. It is determined per member and exposure (EN 1992-1-1
/// §7.3.1, Table 7.1N) and it can stand in either of two ways:
///
/// <para>
/// A value <b>stated</b> by the designer in place of the table lookup, which carries no derivation.
/// </para>
/// <para>
/// A <b>table value</b> from <c>tableValues.csv</c>, which can arrive two ways:
/// </para>
/// <code>
/// | Way    | Call                                                                      | Derivation step                                                                                              |
/// |--------|---------------------------------------------------------------------------|--------------------------------------------------------------------------------------------------------------|
/// | Scaled | <see cref="AllowableCrackWidth.FromTable(Length, string, CrackWidthCoverFactor, string)"/> | <b>Cover factor</b> report step <c>k_c,cov = min(c_nom / c_min,dur, …)</c> |
/// | Unit   | <see cref="AllowableCrackWidth.FromTable(Length, string, CrackWidthCoverFactor, string)"/> | <b>None</b> — no report step exists                                                                          |
/// </code>
///
/// <para>
/// Both table ways converge on the multiplicative expression <c>w_k,max = w̃ · k_c,cov</c>, with the
/// <c>k_c,cov</c> step omitted in the Unit case. The type separates them because only the Scaled way
/// carries <i>formula-derived</i> provenance, and the NA default and the CSV can differ, so the
/// inputs the report step draws on are part of the value. The constant <c>w̃</c> is a found rather
/// than derived value of the design code, the same shape as the partial factors, and it is expanded
/// during lowering rather than exposed as a term of its own.
/// </para>
/// </summary>
public abstract record AllowableCrackWidth
{
    /// <summary>
    /// Private so only the three nested records can derive. That keeps the switch in Match, which
    /// has no fallback arm, covering every instance.
    /// </summary>
    private AllowableCrackWidth() { }

    /// <summary>
    /// The three cover factor cases map one to one onto the three shapes. The table reference goes
    /// only with the Scaled case, where both report steps cite it. The premise goes only into the
    /// unscaled case, which is the only one Premise returns it for.
    /// </summary>
    public static AllowableCrackWidth FromTable(Length tableWidth, string tableReference,
        CrackWidthCoverFactor factor, string premiseWhenNotDetermined) =>
        factor.Match<AllowableCrackWidth>(
            _ => new Stated(tableWidth),
            scaled => new CoverScaled(tableWidth, tableReference, scaled),
            _ => new AtUnitCoverFactor(tableWidth, premiseWhenNotDetermined));
    
    /// <summary>
    /// Evaluated from the expression, so the number always matches what the report shows. For
    /// example, a 0.3 mm table width with c_nom 40 mm, c_min,dur 30 mm and a cap above 1.33 gives
    /// 0.3 × 1.33 ≈ 0.40 mm.
    /// </summary>
    public Length Value => ToCalcValue().Value;
    /// <summary>
    /// Null for the stated and scaled shapes. Only an unscaled table value records why it stands
    /// unscaled.
    /// </summary>
    public string? Premise => Match<string?>(
                                  _ => null, 
                                  _ => null,
                                  unit => unit.Reason);

    public CalcValue<Length> ToCalcValue() => ToExpr().AsCalcValue<Length>();
    
    /// <summary>
    /// The expression standing for this width in every formula that uses it. A
    /// <see cref="Stated"/> width lowers to a single leaf, an <see cref="AtUnitCoverFactor"/> width to the
    /// table value alone, and a <see cref="CoverScaled"/> width to the multiplicative expression whose
    /// report step carries the cover factor derivation. Branching on those shapes rather than on the
    /// numeric result keeps the three apart when the scaled factor happens to come out at 1.
    /// </summary>
    public NamedExpr ToExpr() => Match<NamedExpr>(stated => Leaf(stated.Width), Derivation, unit => Leaf(unit.TableWidth));

    /// <summary>
    /// Exhaustive over the closed hierarchy. The arm order is stated, scaled, unit, the same order
    /// ToExpr and Premise pass their lambdas in.
    /// </summary>
    public T Match<T>(
        Func<Stated, T> stated,
        Func<CoverScaled, T> coverScaled,
        Func<AtUnitCoverFactor, T> atUnitCoverFactor) =>
        this switch
        {
            Stated s => stated(s),
            CoverScaled f => coverScaled(f),
            AtUnitCoverFactor u => atUnitCoverFactor(u)
        };

    /// <summary>
    /// The leaf has the same name as the top derivation step, so a formula that refers to w_k,max
    /// sees one symbol whichever shape produced it.
    /// </summary>
    private static NamedExpr Leaf(Length width) =>
        Expr.Named("w_k,max",
            new Const(width.Millimeters), UnitConversion.Millimeters);

    /// <summary>
    /// The multiplicative form of the expression, used for a table entry carried with a cover factor.
    /// Each input appears as its own leaf, so the report flow panel can plug them in the way the
    /// reference presents the derivation. The <c>c_min,dur</c> row names the NA subsection its value
    /// came from, and the <c>k_c,cov</c> step carries the cover factor derivation.
    /// </summary>
    private static NamedExpr Derivation(CoverScaled scaled)
    {
        var factor = scaled.Factor;

        // A plain variable rather than a step, so the flow panel plugs it in as an input with no
        // clause attached.
        var nominalCover = Expr.Var("c_nom",
            factor.NominalCover.Millimeters, "mm") with
        {
            Label = "nominal concrete cover"
        };

        // A step rather than a variable so it can carry the reference the durability cover value
        // came from.
        var minimumCoverDurability = Expr.Step("c_min,dur",
            new Const(factor.MinimumCoverDurability.Millimeters),
            description: "Durability cover, 50-year design working life",
            conversion: UnitConversion.Millimeters) with
            {
                EurocodeRef = factor.MinimumCoverDurabilityReference
            };

        // The ratio is capped. With c_nom 60 mm and c_min,dur 30 mm, the ratio 2.0 is cut down to
        // Cap whenever Cap is below 2.
        var coverFactor = Expr.Step("k_c,cov",
            Expr.Min(nominalCover / minimumCoverDurability,
                new Const(factor.Cap)),
            description: "Cover factor on the crack width limit",
            conversion: UnitConversion.Dimensionless,
            mandatoryDecimals: 2) with
            {
                EurocodeRef = scaled.TableReference
            };

        // The product cites the table clause, as the cover factor step does, because both rest on
        // the same table entry.
        return Expr.Step("w_k,max",
            new Const(scaled.TableWidth.Millimeters) * coverFactor,
            description: "Maximum allowable crack width",
            conversion: UnitConversion.Millimeters) with
            {
                EurocodeRef = scaled.TableReference
            };
    }

    /// <summary>
    /// The width as the designer chose it, in place of the table lookup. It carries no derivation, so
    /// <see cref="AllowableCrackWidth.ToExpr"/> reduces it to a single constant and the design report
    /// lists it with nothing to plug in.
    /// </summary>
    /// <param name="Width">The allowable width the designer has stated.</param>
    public sealed record Stated(Length Width) : AllowableCrackWidth;

    /// <summary>
    /// A width taken from the crack width table and carried with the cover factor its entry survived
    /// the depth interpolation with, so the report flow panel can replay the product
    /// <c>w_k,max = w̃ · k_c,cov</c> from its inputs. The cover factor derivation is part of the value
    /// rather than a piece of bookkeeping beside it, and the reported cover is
    /// the one the factor was read at — minimum concrete cover plus allowance, in dispute with the
    /// anchorage measure (see <see cref="CrackWidthCoverFactor"/>).
    /// <para>
    /// Branch on this shape rather than testing the numeric result against 1: the factor legitimately
    /// comes out at 1 when the cover equals the minimum durability cover, and the derivation must still
    /// be reported in that case.
    /// </para>
    /// </summary>
    /// <param name="TableWidth">The width read from the crack width table for the exposure class.</param>
    /// <param name="TableReference">
    /// The Eurocode clause the table lives in — EN 1992-1-1 §7.3.1, Table 7.1N
    /// (<c>tableValues.csv</c>) — attached to the product step, whose result is the allowable width
    /// in the method statement.
    /// </param>
    /// <param name="Factor">The cover factor derivation, reconverted to report symbols at lowering.</param>
    public sealed record CoverScaled(
        Length TableWidth, string TableReference, CrackWidthCoverFactor.Scaled Factor)
        : AllowableCrackWidth;

    /// <summary>
    /// A width taken from the crack width table with no cover factor applied — minimum cover not yet
    /// established (<see cref="CrackWidthCoverFactor.NotDetermined"/>). The step count reads as the table
    /// value alone, with no derivation chain to draw.
    /// </summary>
    /// <param name="TableWidth">The width read from the crack width table, with no cover factor applied.</param>
    /// <param name="Reason">The premise recorded on the plot, naming why the table value is used unscaled.</param>
    public sealed record AtUnitCoverFactor(
        Length TableWidth, string Reason) : AllowableCrackWidth;
}
