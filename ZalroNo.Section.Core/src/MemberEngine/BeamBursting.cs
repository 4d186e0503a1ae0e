/*
 * Checks transverse bursting at the end of a pretensioned beam at release. AtEnd reads the release
 * prestress, then StrandGroups.Split breaks the strands into groups until each fits its own
 * symmetric prism. Checked builds, for one group, the traced steps for transmission length, prism
 * length, lever arm, bursting force and bursting stress. When that stress reaches the tensile
 * limit, the placed vertical links inside the prism, past those the spalling tie claimed, become
 * the provided tie steel. An unsplit set gives a single row; a split set gives a groups row, with
 * the governing group's name and each group's tie note joined into its text.
 */
using System.Collections.Immutable;
using System.Text;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member;
using ZalroNo.Section.Core.State;
using UnitsNet;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.Core.MemberEngine;

// fib Model Code 2010 §7.13.6.5.2: transverse bursting in a pretensioned beam at release, checked on the symmetric prisms of Figure 7.13-16.
internal static class BeamBursting
{
    /// <summary>The bursting end shared across groups: one beam has one cross-section and one strand layout.</summary>
    private sealed record End(
        Var Height,
        Var PrismWidth,
        Var Diameter,
        CalcValue<Pressure> TensileLimit,
        ImmutableArray<PlacedLink> Links,
        int Claimed,
        SectionCheckInput Run);

    /// <summary>
    /// One checked group, the whole strand set or a piece of a split one, named by a Roman numeral.
    /// </summary>
    private sealed record Group(string? Numeral)
    {
        /// <summary>
        /// Whole has a null numeral, so Symbol and Of add no subscript or group wording for it, and
        /// reading Name on it throws.
        /// </summary>
        public static Group Whole { get; } = new((string?)null);

        /// <summary>
        /// Name is read only in the split branch of AtEnd, where every group has a numeral.
        /// </summary>
        public string Name => Numeral ?? throw new InvalidOperationException("The whole strand set has no group name.");

        /// <summary>A symbol, kept apart from every other group's.</summary>
        public SymbolDef Symbol(
            [NaturalNotation]
            string natural)
        {
            var numeral = Numeral;
            // For group II the symbol h_bs gets the subscript suffix II, so the steps of different
            // groups do not share a symbol in the rendered calculation.
            return numeral is null ? SymbolDef.Natural(natural) : SymbolDef.Natural(natural).WithSubscriptSuffix(numeral);
        }

        /// <summary>A quantity of this group, said of it.</summary>
        public string Of(string description)
        {
            var numeral = Numeral;
            return numeral is null ? description : BeamBurstingCopy.OfGroup(description, numeral);
        }
    }

    /// <summary>
    /// Ordered from largest to smallest, with the subtractive pairs included, so the greedy loop in
    /// Numeral gives standard forms.
    /// </summary>
    private static readonly (int Value, string Numeral)[] RomanNumerals =
    [
        (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"),
        (50, "L"), (40, "XL"), (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I"),
    ];

    /// <summary>
    /// Checked relies on links being ordered by FromEnd_mm, because its TakeWhile stops at the
    /// first link past the prism. It also relies on the first `claimed` entries being the ones the
    /// spalling tie took.
    /// </summary>
    public static DesignCheckResult AtEnd(CutSection section, SectionCheckInput run, RichResultsBuilder rich,
        SectionCheckInput template, ImmutableArray<PlacedLink> links, int claimed, CalcValue<Pressure> tensileLimit)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(
            run, rich, DesignCheckType.BeamBurstingAtRelease);

        // With no strand transferring prestress the method returns before reading any geometry.
        var prestress = BeamReleasePrestress.Read(section, template.Prestress);
        if (prestress is null)
            return ctx.NothingToCheck("No strand transfers prestress at release.");

        var geometry = section.Outline.Geometry;

        // The strands are split into groups until each fits its own symmetric prism; a set that cannot be
        // split further is beyond the rule.
        var groups = StrandGroups.Split(prestress.Strands, geometry.OverallHeight);
        // Split returns null only when a group that fails to fit has a single distinct strand
        // height and so cannot be cut.
        if (groups is null)
            return ctx.CouldNotEvaluateGeometryRow(
                "The strands extend beyond the symmetric prism in Figure 7.13-16.", codePrescribedHasCombinations: false);

        // These values are the same for every group, so they are built once and passed to each
        // Checked call.
        var end = new End(
            Expr.Var("h", geometry.OverallHeight, "mm") with { Label = "beam depth" },
            Expr.Var("b_bs", geometry.WebWidth_mm, "mm") with { Label = "width of the beam web" },
            Expr.Var("ϕ", section.Strands.IndividualStrandDiameter_mm, "mm") with { Label = "nominal strand diameter" },
            tensileLimit,
            links,
            claimed,
            run);
        // With one group the depth is capped only by the faces: h = 1000 and y_p = 300 give h_bs =
        // 2·min(300, 700) = 600.
        if (groups.Count == 1)
        {
            var (strands, total, centroid) = prestress;
            var depth = Step(
                Group.Whole,
                "h_bs",
                2.0 * Expr.Min(centroid, end.Height - centroid),
                "Depth of the symmetric prism",
                UnitConversion.Millimeters,
                "Figure 7.13-16");
            var (result, note) = Checked(end, Group.Whole, strands, total, centroid, depth);
            return Row(ctx, result, note);
        }

        // Every group's resultant, before any group's prism: a group's prism is bounded by its neighbours' resultants.
        var named = groups.Select((strands, index) => (Group: new Group(Numeral(index + 1)), Strands: strands)).ToArray();
        // Each group's resultant is built before any depth, since depths need the neighbouring
        // centroids.
        var resultants = named
            .Select(group => BeamReleasePrestress.Resultant(
                group.Strands,
                group.Group.Symbol("P_i"),
                group.Group.Symbol("y_p"),
                BeamBurstingCopy.GroupForce(group.Group.Name, Described(group.Strands)),
                BeamBurstingCopy.OfGroup("Height of the prestressing resultant", group.Group.Name)))
            .ToArray();

        var evaluated = named.Select((group, index) =>
        {
            var (total, centroid) = resultants[index];
            // Distance down to the resultant of the group below; the bottom group has no such
            // limit.
            var between = index > 0
                ? new Expr[] { centroid - resultants[index - 1].Item2 }
                : Array.Empty<Expr>();
            var toward = index < named.Length - 1
                ? new Expr[] { resultants[index + 1].Item2 - centroid }
                : Array.Empty<Expr>();

            // The prism reaches twice the distance to the nearer face, capped by the distance to each
            // neighbouring group's resultant.
            Expr[] limits = [.. between, .. toward];
            var depth = Step(
                group.Group,
                "h_bs",
                limits.Aggregate(2.0 * Expr.Min(centroid, end.Height - centroid), Expr.Min),
                BeamBurstingCopy.OfGroup("Depth of the symmetric prism", group.Group.Name),
                UnitConversion.Millimeters,
                "Figure 7.13-16");

            var (result, note) = Checked(end, group.Group, group.Strands, total, centroid, depth);
            var described = Described(group.Strands);
            // The group's share is the inner expression of its result's utilisation, shown as a
            // percentage.
            var share = Expr.Step(
                group.Group.Symbol("η"),
                ((NamedExpr)result.UtilizationExpr).Inner,
                $"{"Utilisation of group"} {group.Group.Name}, the {described}",
                UnitConversion.Dimensionless) with
            { Display = RatioDisplay.Percent };
            return (Row: new BeamBurstingGroup(group.Group.Name, described, share, result), Note: note);
        }).ToArray();

        var row = new BeamBurstingGroupsResult(evaluated.Select(group => group.Row).ToImmutableArray());
        var governing = row.Governing;

        // The sentence naming the governing group comes first. Only groups that needed ties carry
        // a note, and each note is prefixed with its group's name.
        var copy = string.Join(" ",
            new[] { BeamBurstingCopy.GroupsGovern(named.Length, governing.Name, governing.Strands) }
                .Concat(evaluated.Where(group => group.Note is not null)
                                 .Select(group => BeamBurstingCopy.InGroup(group.Row.Name, group.Note!))));

        // Utilisation up to 1 attaches the text as a detail note; above 1 it becomes a caveat.
        return row.UtilizationRatio <= 1
            ? ctx.GeometryRow(row.UtilizationRatio, row, detailNote: copy)
            : ctx.GeometryRow(row.UtilizationRatio, row, caveat: copy);
    }

    /// <summary>
    /// An uncracked result or a missing note gives a plain row. Otherwise the tie note is a detail
    /// when utilisation is at most 1 and a caveat above it.
    /// </summary>
    private static DesignCheckResult Row(
        CheckContext<SectionCheckInput, IDesignCase> ctx, BeamBurstingResult result, string? note) =>
        result is BeamBurstingResult.Uncracked || note is null
            ? ctx.GeometryRow(result.UtilizationRatio, result)
            : result.UtilizationRatio <= 1
                ? ctx.GeometryRow(result.UtilizationRatio, result, detailNote: note)
                : ctx.GeometryRow(result.UtilizationRatio, result, caveat: note);

    /// <summary>One strand set against its symmetric prism, whether it is the whole set or a piece of a split one.</summary>
    private static (BeamBurstingResult Result, string? Note) Checked(
        End end,
        Group group,
        IReadOnlyList<BeamReleasePrestress.Strand> strands,
        StepExpr total,
        StepExpr centroid,
        StepExpr depth)
    {
        // The transmission length follows the strand with the lowest stress in the group.
        var axis = centroid.Evaluate();
        // MinBy compares stress in megapascals and returns the first strand on ties.
        var topmost = strands.MinBy(strand => strand.Stress.Value.Megapascals)!;
        var stress = topmost.Stress;

        // (7.13-5a): the lower transmission length.
        var transmissionLength = Step(
            group,
            "l_bpt",
            new Const(0.05) * end.Diameter * stress.Expr / end.TensileLimit.Expr,
            group.Of("Lower transmission length for the symmetric prism"),
            UnitConversion.Millimeters,
            "Eq. (7.13-5a)");

        // (7.13-15): the prism length, capped by the transmission length.
        var trajectory = Sqrt(Expr.Pow(depth, 2) + Expr.Pow(0.6 * transmissionLength, 2));
        // With h_bs = 600 and l_bpt = 437.5, the trajectory is √(600² + 262.5²) ≈ 655, so l_bs =
        // 437.5 and the cap wording is chosen.
        var prism = Step(
            group,
            "l_bs",
            Expr.Min(trajectory, transmissionLength),
            group.Of(trajectory.Evaluate() >= transmissionLength.Evaluate()
                ? "Transmission length caps the bursting prism"
                : "Length of the symmetric prism"),
            UnitConversion.Millimeters,
            "Eq. (7.13-15)");

        // The lever arm is half the prism length.
        var arm = Step(
            group,
            "z_bs",
            new Const(0.5) * prism,
            group.Of("Lever arm of the bursting force"),
            UnitConversion.Millimeters,
            "Figure 7.13-16");

        // (7.13-16): the strands above the resultant reduce the bursting force by their moment about it.
        var eccentric = Add(strands.Where(strand => strand.Height.Value > axis)
            .Select(strand => strand.Force * (strand.Height - centroid)));
        // N_bs = 1.1·(P·h_bs/8 − Σ P_i·(y_i − y_p))/z_bs. Only strands strictly above the
        // resultant enter the sum, and a negative result is held at zero.
        var burstingForce = Step(
            group,
            "N_bs",
            Expr.Max((Expr)0, 1.1 * (0.5 * total * (depth / 4.0) - eccentric) / arm),
            group.Of("Transverse bursting force at release"),
            UnitConversion.Kilonewtons,
            "Eq. (7.13-16)");

        // Force in kilonewtons over an area in square millimetres, converted to megapascals.
        var stressStep = Step(
            group,
            "σ_bs",
            burstingForce / (end.PrismWidth * prism),
            group.Of("Bursting stress in the symmetric prism"),
            UnitConversion.KilonewtonPerSquareMm_to_MPa,
            "Eq. (7.13-17)");

        // Without ties the bursting stress must stay below the tensile limit.
        if (stressStep.Evaluate() < end.TensileLimit.Value.Megapascals)
            return (new BeamBurstingResult.Uncracked(prism, burstingForce, stressStep, end.TensileLimit.Expr), null);

        // The bursting tie takes the placed vertical links within the prism, past those the spalling tie claimed.
        var bursting = end.Links.Skip(end.Claimed).TakeWhile(link => link.FromEnd_mm <= prism.Evaluate() + 1e-9).ToArray();
        // The strength comes from the links' grade, falling back to the project's link fyk when
        // Grade returns null.
        var strength = BeamEndLinks.Grade(bursting) ?? end.Run.Project.Detailing.Value.LinkFyk;
        // The design limit combines that strength with the steel safety factor of the run's design
        // code.
        var limit = BeamEndTieSteel.Limit(strength, end.Run.DesignCode.GetSteelSafetyFactor());

        // The factor 1000 takes N_bs from kilonewtons to newtons before dividing by the steel
        // limit.
        var verticalRequired = Expr.Step(
            group.Symbol("A_sw"),
            1000.0 * burstingForce / limit,
            group.Of("Required vertical bursting reinforcement"),
            UnitConversion.SquareMillimeters) with { EurocodeRef = ClauseCitation.Reference("3.2.7(2)") };

        // These links are already placed; their area is the provided.
        var verticalProvided = BeamEndLinks.Placed(
            bursting, "placed vertical links in the prism, past those the spalling tie takes", group.Symbol("A_sw,prov"));

        // The final argument counts the spalling links that lie inside the prism, using the same
        // 1e-9 tolerance as the selection above.
        var ratioCopy = BeamBurstingCopy.RequiredAtEnd(RatioCheck.For(verticalRequired, verticalProvided),
            burstingForce.Evaluate(), verticalRequired.Evaluate(), prism.Evaluate(), verticalProvided.Evaluate(),
            bursting.Length, Math.Min(end.Claimed, end.Links.Count(link => link.FromEnd_mm <= prism.Evaluate() + 1e-9)));

        return (new BeamBurstingResult.Ties(prism, burstingForce, stressStep, end.TensileLimit.Expr, verticalRequired, verticalProvided), ratioCopy);
    }

    /// <summary>
    /// The distinct heights, sorted, and the strand count are all the copy text needs to describe a
    /// group.
    /// </summary>
    private static string Described(IReadOnlyList<BeamReleasePrestress.Strand> strands)
    {
        var heights = new List<double>();
        heights.AddRange(strands.Select(strand => strand.Height.Value).Distinct().Order());
        return BeamBurstingCopy.Strands(heights, strands.Count);
    }

    /// <summary>
    /// Greedy subtraction over the table: 14 gives X, then IV, so "XIV". Numbers below 1 throw.
    /// </summary>
    private static string Numeral(int number)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(number, 1);
        var roman = new StringBuilder();
        foreach (var (value, numeral) in RomanNumerals)
        while (number >= value)
        {
            roman.Append(numeral);
            number -= value;
        }

        return roman.ToString();
    }

    /// <summary>
    /// Summing from zero makes an empty set yield 0, so with no strand above the resultant the
    /// moment term drops out.
    /// </summary>
    private static Expr Add(IEnumerable<Expr> terms) => terms.Aggregate((Expr)0, (sum, term) => sum + term);

    /// <summary>
    /// Every step gets the group's symbol and the clause prefix in front of its own equation or
    /// figure reference.
    /// </summary>
    private static StepExpr Step(
        Group group,
        [NaturalNotation]
        string symbol,
        Expr expression,
        string description,
        UnitConversion conversion,
        string reference) => Expr.Step(group.Symbol(symbol), expression, description, conversion) with
    {
        EurocodeRef = $"fib Model Code 2010 §7.13.6.5.2, {reference}",
    };

    /// <summary>Splits a strand set at its widest row gap until every group fits its own symmetric prism.</summary>
    private static class StrandGroups
    {
        /// <summary>
        /// Each pass recomputes the centroids, since splitting one group moves its neighbours'
        /// limits. It cuts the first failing group in place into a lower and an upper piece, which
        /// keeps the list ordered by height. Each cut removes a row from a group, so the loop ends
        /// either with every group fitting or with a one-row failure.
        /// </summary>
        public static IReadOnlyList<IReadOnlyList<BeamReleasePrestress.Strand>>? Split(
            IReadOnlyList<BeamReleasePrestress.Strand> strands, double height_mm)
        {
            var groups = new List<IReadOnlyList<BeamReleasePrestress.Strand>> { strands };
            while (true)
            {
                var centroids = groups.Select(Centroid).ToArray();
                var failing = Enumerable.Range(0, groups.Count).Cast<int?>()
                    .FirstOrDefault(index => !Fits(groups[index!.Value], centroids, index.Value, height_mm));
                if (failing is not { } split)
                    return groups;

                var rows = groups[split].Select(strand => strand.Height.Value).Distinct().Order().ToArray();
                if (rows.Length < 2)
                    return null;

                // Rows 50, 100 and 400 have gaps 50 and 300, so the cut falls at 250. MaxBy takes
                // the lowest of equal gaps.
                var gap = Enumerable.Range(1, rows.Length - 1).MaxBy(row => rows[row] - rows[row - 1]);
                var cut = (rows[gap - 1] + rows[gap]) / 2.0;
                // The cut lies strictly between two distinct rows, so each strand goes to exactly
                // one side.
                IReadOnlyList<BeamReleasePrestress.Strand> below = [.. groups[split].Where(strand => strand.Height.Value < cut)];
                IReadOnlyList<BeamReleasePrestress.Strand> above = [.. groups[split].Where(strand => strand.Height.Value > cut)];
                groups.RemoveAt(split);
                groups.InsertRange(split, [below, above]);
            }
        }

        /// <summary>
        /// The depth rule matches the one in AtEnd. With h = 1000, a centroid of 300 and a
        /// neighbour at 500, the depth is 200, so strands must lie between 200 and 400.
        /// </summary>
        private static bool Fits(IReadOnlyList<BeamReleasePrestress.Strand> group, double[] centroids, int index, double height_mm)
        {
            var centroid = centroids[index];
            var depth = 2.0 * Math.Min(centroid, height_mm - centroid);
            if (index > 0)
                depth = Math.Min(depth, centroid - centroids[index - 1]);
            if (index < centroids.Length - 1)
                depth = Math.Min(depth, centroids[index + 1] - centroid);

            // A depth of zero or less, such as a centroid on a face or two equal neighbouring
            // centroids, fails the group.
            return depth > 0 && group.All(strand => Math.Abs(strand.Height.Value - centroid) <= depth / 2.0);
        }

        /// <summary>
        /// Force-weighted mean height of the group's strands.
        /// </summary>
        private static double Centroid(IReadOnlyList<BeamReleasePrestress.Strand> group) =>
            group.Sum(strand => strand.Force.Evaluate() * strand.Height.Value)
            / group.Sum(strand => strand.Force.Evaluate());
    }
}
