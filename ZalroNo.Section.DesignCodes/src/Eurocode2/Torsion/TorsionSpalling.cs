using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
///     What each wall's section is taken to be under the current provision — the whole section, or the reduced one
///     of EC2 8.3.4(5).
/// </summary>
public abstract record
    TorsionSpalling
{
    /// <summary>
    /// Only the nested provision records can derive from this.
    /// </summary>
    private TorsionSpalling()
    {
    }

    /// <summary>The current provision: the whole section, whatever its cover.</summary>
    public sealed record Ec2004WholeSection : TorsionSpalling
    {
        /// <summary>The one instance of it there is.</summary>
        public static Ec2004WholeSection Instance { get; } = new();

        /// <inheritdoc />
        internal override TorsionWallOutline Outline(TorsionSubSection rectangle, int? index, Length? coverToLinks,
            TorsionClauses clauses) => Whole(rectangle, index);
    }

    /// <summary>
    ///     The provision's reading of a subsection — its width, depth, enclosed area and outer perimeter, and the
    ///     reduction of the cover where one applies.
    /// </summary>
    internal abstract TorsionWallOutline Outline(TorsionSubSection rectangle, int? index, Length? coverToLinks,
        TorsionClauses clauses);

    /// <summary>
    /// The last argument is null because the whole section has no cover reduction.
    /// </summary>
    private static TorsionWallOutline Whole(TorsionSubSection rectangle, int? index) => new(
        Expr.Var(Sym("b", index), rectangle.Width, LengthUnit.Millimeter)
            with
            {
                Label = "section width"
            },
        Expr.Var(Sym("h", index), rectangle.Height, LengthUnit.Millimeter)
            with
            {
                Label = "section depth"
            },
        Expr.Var(Sym("A", index), rectangle.GrossArea, AreaUnit.SquareMillimeter)
            with
            {
                Label = "area within the outer perimeter"
            },
        Expr.Var(Sym("u", index), rectangle.OuterPerimeter, LengthUnit.Millimeter)
            with
            {
                Label = "outer perimeter"
            },
        null);

    /// <summary>
    /// The index suffixes each subsection's symbols, so that several walls can be told apart.
    /// </summary>
    private static SymbolDef Sym([NaturalNotation] string symbol, int? index) =>
        TorsionSubSectionGeometries.Suffix(symbol, index);

    /// <summary>
    ///     The 2023 provision: where the longer side is less than 1.5 times the shorter and the cover to the links
    ///     exceeds 7% of the shorter side, a section reduced by the cover in excess of that.
    /// </summary>
    public sealed record
        Ec2023ReducedCover : TorsionSpalling
    {
        /// <summary>The one instance of it there is.</summary>
        public static Ec2023ReducedCover Instance { get; } = new();

        // The clause's thresholds, as EC2 states them.
        public const double AspectRatioLimit = 1.5;
        public const double CoverFraction = 0.07;
        /// <summary>
        /// The thresholds above and this clause are also passed to the annotation on the
        /// reduced-cover step.
        /// </summary>
        public const string Clause = "EC2 8.3.4(5)";

        /// <inheritdoc />
        internal override TorsionWallOutline Outline(TorsionSubSection rectangle, int? index, Length? coverToLinks,
            TorsionClauses clauses)
        {
            // Reduction needs all three conditions: a cover is given, the side ratio is below 1.5,
            // and the cover exceeds 7% of the shorter side. Example: 300×400 mm has ratio 1.33 and
            // a threshold of 21 mm, so a 40 mm cover is reduced.
            var shorter = rectangle.ShorterSide.Millimeters;

            // Without a cover to the links there is nothing to apply the exception to.
            if (coverToLinks is not { } leastCover ||
                rectangle.LongerSide.Millimeters / shorter >= AspectRatioLimit ||
                leastCover.Millimeters <= CoverFraction * shorter)
                return Whole(rectangle, index);

            var w = Expr.Var(Sym("b", index), rectangle.Width, LengthUnit.Millimeter)
                with
                {
                    Label = "section width"
                };
            var h = Expr.Var(Sym("h", index), rectangle.Height, LengthUnit.Millimeter)
                with
                {
                    Label = "section depth"
                };
            var bMin = Expr.Var(Sym("b_min", index), rectangle.ShorterSide, LengthUnit.Millimeter)
                with
                {
                    Label = "smaller section dimension"
                };
            // The cover is one value for the whole section, so its symbol takes no index.
            var cover = Expr.Var("c", leastCover, LengthUnit.Millimeter)
                with
                {
                    Label = "concrete cover to the links",
                    Explanation = "The least clear cover to the closed link."
                };

            // Example: 0.07 × 300 mm gives a reduced cover of 21 mm.
            var cRed = Expr.Step(Sym("c_red", index), CoverFraction * bMin,
                    "Reduced cover to the links",
                    UnitConversion.Millimeters)
                with
                {
                    EurocodeRef = Clause,
                    Annotation = TorsionSpallingCopy.SectionReduced(rectangle.LongerSide.Millimeters / shorter,
                        AspectRatioLimit, leastCover)
                };

            // How far each face moves in: the cover in excess of the reduced cover.
            var reduction = cover - cRed;

            // Both opposite faces move in, hence twice the reduction. Example: 40 − 21 = 19 mm, so
            // b_red = 300 − 38 = 262 mm and h_red = 400 − 38 = 362 mm.
            var bRed = Expr.Step(Sym("b_red", index), w - 2 * reduction, "Width of the reduced cross-section",
                UnitConversion.Millimeters).In(Clause);
            var hRed = Expr.Step(Sym("h_red", index), h - 2 * reduction, "Height of the reduced cross-section",
                UnitConversion.Millimeters).In(Clause);
            // The area and perimeter keep the symbols A and u used by the whole section. Example:
            // 262 × 362 = 94,844 mm² and 2 × (262 + 362) = 1248 mm.
            var areaK = Expr.Step(Sym("A", index), bRed * hRed, "Area of the reduced cross-section",
                UnitConversion.SquareMillimeters).In(clauses.WallThickness);
            var uK = Expr.Step(Sym("u", index), 2 * (bRed + hRed), "Outer perimeter of the reduced cross-section",
                UnitConversion.Millimeters).In(clauses.WallThickness);

            // Unlike the whole-section outline, this one carries the reduction.
            return new TorsionWallOutline(bRed, hRed, areaK, uK, reduction);
        }
    }
}
