using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// Spalling check at the end of a pretensioned beam at release to
/// EN 1992-1-1 §8.10.2.2(4) and §8.10.3(4).
///
/// Where the linear stress diagram of the prestress puts the far face in
/// tension, the compression block that balances that tension is solved over
/// the section outline, its resultant is carried by a strut to the links
/// nearest the end, and the vertical tie and the longitudinal tie moment are
/// checked against the links and bars provided. The strut is taken as flat as
/// the counted links allow, within 1 ≤ cot θ ≤ 2.5.
///
/// Every number sits in an expression, so the calculation popup reproduces it.
/// </summary>
internal static class BeamSpalling
{
    // EN 1992-1-1 §6.2.3 bounds the strut to 1 ≤ cot θ ≤ 2.5.
    private const double SteepestCot = 1d;

    private const double FlattestCot = 2.5;

    public static (DesignCheckResult Result, int OrderingRank) AtEnd(
        CutSection section,
        SectionCheckInput run,
        RichResultsBuilder rich,
        SectionCheckInput template,
        ImmutableArray<PlacedLink> links,
        double firstLink_mm)
    {
        CheckContext<SectionCheckInput, IDesignCase> context =
            CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(run, rich, DesignCheckType.BeamSpallingAtRelease);

        BeamReleasePrestress? prestress =
            BeamReleasePrestress.Read(section, template.Prestress);
        if (prestress is null)
        {
            return (context.NothingToCheck(
                "No strand transfers prestress at release."), 0);
        }

        GeometryState region = section.Outline.Geometry;

        double depth_mm =
            region.OverallHeight;
        ConcreteBody body =
            section.Body;
        double y_c =
            body.CentroidY.Millimeters;
        // A strand above the concrete centroid is treated as a top strand, and all heights are
        // then measured down from the top face.
        bool reflected =
            prestress.Centroid.Evaluate() > y_c;

        // The dispersion section reads with its compression face up, so a top
        // strand is measured from its top instead.
        Var reflectedDepth = Expr.Var("h", depth_mm, "mm") with { Label = "beam depth" };
        Expr prestressHeight =
            reflected ? reflectedDepth - prestress.Centroid : prestress.Centroid;
        Var y_cm = Expr.Var("y_c",
            reflected ? depth_mm - y_c : y_c,
            "mm") with { Label = "concrete centroid above the compression face" };

        // Positive where the prestress lies nearer the compression face than the centroid, which
        // makes the gradient positive and the far face the one that can crack.
        StepExpr eccentricity = Step("e_p",
            y_cm - prestressHeight,
            "Eccentricity of the prestress resultant",
            UnitConversion.Millimeters);

        Var I_c = Expr.Var("I_c", body.SecondMomentOfAreaX.MillimetersToTheFourth, "mm⁴")
            with { Label = "gross second moment of area" };
        Var A_c = Expr.Var("A_c", body.Area.SquareMillimeters, "mm²")
            with { Label = "gross concrete area" };

        // \sigma_{far} = 1000 P/A_c − 1000 P e_p (h − y_c)/I_c with P in kN,
        // so that the stresses read in megapascals.
        Expr stressGradient = 1000 * prestress.Force * eccentricity / I_c;
        StepExpr sigmaNear = Step("σ_far",
            1000 * prestress.Force / A_c
                - stressGradient * (reflectedDepth - y_cm),
            "Concrete compression at the far face",
            UnitConversion.Megapascals);

        // Zero stress at the far face counts as no tension and reports zero utilization.
        if (sigmaNear.Evaluate() >= 0)
        {
            return (context.GeometryRow(0d,
                new BeamSpallingResult.Compression(sigmaNear),
                "The dispersion section is in compression throughout."), 0);
        }

        // From σ(h) = g·(y_0 − h): with h = 800, y_c = 400, P = 600 kN, A_c = 200,000, e_p = 200
        // and I_c = 1e10, g = 0.012 MPa/mm, σ_far = 3 − 4.8 = −1.8 MPa and y_0 = 800 − 150 = 650
        // mm.
        StepExpr neutral = Step("y_0",
            reflectedDepth + sigmaNear / stressGradient,
            "Zero-stress level above the compression face",
            UnitConversion.Millimeters);

        var linearDiagram = new LinearPressure(region, depth_mm, reflected,
            neutral: neutral.Evaluate(),
            gradient: stressGradient.Evaluate());
        (double Force, double CentroidHeight, double TensionMoment)? resolved =
            linearDiagram.Fit(prestressHeight.Evaluate());
        if (resolved is not { } fit)
        {
            return (context.CouldNotEvaluateGeometryRow(
                "The linear stress diagram does not give a spalling strut in equilibrium.", codePrescribedHasCombinations: false), 0);
        }

        // The compression resultant and its height above the compression
        // face, so the strut and the tie it anchors to are sized for the
        // block that actually carries them.
        Var P2 = Expr.Var("P_2", fit.Force / 1000, "kN") with
        {
            Label = "compression resultant in the spalling block",
            Explanation =
                "The compression blocks balance the axial forces and their first moments in the linear stress diagram.",
        };
        Var y2 = Expr.Var("y_2", fit.CentroidHeight, "mm") with
        {
            Label = "height of the spalling block resultant",
        };

        // The shortest lower-bound transmission length among the strand
        // layers that transfer force at release.
        var shortestTransmissionLength = template.Prestress.StrandLayers
            .Where(layer => layer.TransferForce.Newtons > 0)
            .Select(layer => layer.TransmissionLengths.Lower)
            .MinBy(length => length.Value.Millimeters)!;

        // The lower design value is 0.8 of the basic length, so 480 mm gives 600 mm.
        StepExpr transmissionLength = Step("l_pt",
            shortestTransmissionLength.Expr / 0.8,
            "Basic transmission length at release",
            UnitConversion.Millimeters);
        // Built from the lower value, not the basic one: 480 and 360 mm give 600 mm.
        StepExpr dispersionLength = Step("l_disp",
            Expr.Sqrt(Expr.Pow(shortestTransmissionLength.Expr, 2)
                + Expr.Pow(reflectedDepth - prestressHeight, 2)),
            "Dispersion length from the beam end",
            UnitConversion.Millimeters);

        // The strut takes the share of the transmission length its force carries: 150 of 600 kN
        // over 600 mm gives 150 mm.
        StepExpr anchorageLength = Step("l_ptB",
            P2 / prestress.Force * transmissionLength,
            "Transmission length assigned to the spalling strut",
            UnitConversion.Millimeters);

        Var bw = Expr.Var("b_w", region.WebWidth_mm, "mm") with { Label = "minimum beam width" };

        // The spalling limit is never taken below a single link at the first
        // position.
        Var firstLinkCentroid = Expr.Var(new SymbolDef("a", "1", true), firstLink_mm, "mm") with
        {
            Label = "first link from the end",
            Explanation =
                "A single link at the first position is the nearest a tie can sit to the end, so the limit is never taken below it.",
        };

        StepExpr rise = Step(new SymbolDef("\\Delta x", "", true),
            y2 - prestressHeight,
            "Height of the spalling block resultant above the prestress resultant",
            UnitConversion.Millimeters);

        Expr furthest = Expr.Max(0.5 * anchorageLength, firstLinkCentroid);
        Expr room = dispersionLength - 0.5 * bw;

        // The group is chosen on evaluated numbers, while the expressions below rebuild them for
        // the report.
        ImmutableArray<PlacedLink> group =
            FlattestStrutGroup(links, furthest.Evaluate(), room.Evaluate(), rise.Evaluate());

        // The strut is laid as flat as the counted links allow; with no
        // counted links it is taken at 45°.
        Expr strutCot;
        if (!group.IsEmpty)
        {
            Var groupCentroid = Expr.Var(new SymbolDef("a", "b", true), Centroid(group), "mm") with
            {
                Label = "centroid of the counted links",
            };
            // The lower bound of 1 holds already because FlattestStrutGroup drops any prefix
            // steeper than 45°.
            strutCot = Step(new SymbolDef("\\cot\\theta", "", true),
                Expr.Min(FlattestCot, (room - groupCentroid) / rise),
                "Flattest strut that lands its tie at the counted links",
                UnitConversion.Dimensionless) with
            {
                Explanation = "The strut angle is kept within $1 \\le \\cot\\theta \\le 2.5$.",
            };
        }
        else
        {
            strutCot = Expr.Var(new SymbolDef("\\cot\\theta", "", true), SteepestCot, null) with
            {
                Label = "cotangent of the 45° strut",
            };
        }

        // With no counted links cot θ is 1 here. A result at or below zero means no group fits
        // even at 45°.
        StepExpr furthestCentroid =
            Step("a_b,max", Expr.Min(furthest, room - rise * strutCot),
                "Furthest permitted link group centroid",
                UnitConversion.Millimeters);

        var linkGrade = BeamEndLinks.Grade(group);
        double steelFactor = run.DesignCode.GetSteelSafetyFactor();
        StepExpr linkSteel = BeamEndTieSteel.Limit(
            linkGrade ?? run.Project.Detailing.Value.LinkFyk, steelFactor);

        StepExpr tieAxialForce = Step("F_stir", P2 / strutCot,
            "Vertical tie force",
            UnitConversion.Kilonewtons);

        // EN 1992-1-1 §8.10.2.2(4): A_{sw} ≥ F_{stir}/f_{yd}.
        StepExpr requiredSteel = Step("A_sw",
            1000 * tieAxialForce / linkSteel,
            "Required vertical spalling reinforcement",
            UnitConversion.SquareMillimeters);

        // The moment arrives in N·mm, and dividing by 1000 gives kN·mm for the conversion below.
        Var tension = Expr.Var("M_t", fit.TensionMoment / 1000, "kN·mm") with
        {
            Label = "moment of the concrete tension",
            Explanation =
                "The compression blocks balance the axial forces and their first moments in the linear stress diagram.",
        };
        StepExpr tensionMoment = Step("M_Ed", tension,
            "Longitudinal tie moment",
            UnitConversion.KilonewtonMm_to_kNm);
        StepExpr longitudinalSteel = BeamEndTieSteel.LongitudinalLimit(
            run.Project.ReinforcementFyk, steelFactor);

        // Bars past the zero-stress level, measured from the compression face,
        // carry the longitudinal tie about that level.
        Expr longitudinalResistance = run.Section.LumpedReinforcementGeometries
            .Select(bar => (
                Area: bar.Area.SquareMillimeters,
                Height: reflected ? depth_mm - bar.Centroid.Y.Millimeters : bar.Centroid.Y.Millimeters))
            .Where(bar => bar.Height > neutral.Evaluate())
            .Select((bar, index) =>
                (Expr.Var(new SymbolDef("A", $"s,{index + 1}", true), bar.Area, "mm²") with
                {
                    Label = "longitudinal tension bar area",
                }) * ((Expr.Var(new SymbolDef("y", $"s,{index + 1}", true), bar.Height, "mm") with
                {
                    Label = "longitudinal bar height",
                }) - neutral))
            .Aggregate((Expr)0d, (sum, term) => sum + term);
        StepExpr longitudinalMoment =
            Step("M_Rd", longitudinalResistance * longitudinalSteel,
                "Resistance of the longitudinal tie",
                UnitConversion.NewtonMm_to_kNm);

        Var placedCount = BeamEndLinks.Placed(group,
            "placed vertical links whose centroid lies within the limit");

        var tieForce = new BeamSpallingResult.Ties(
            sigmaNear, strutCot, requiredSteel, furthestCentroid,
            placedCount, tensionMoment, longitudinalMoment);
        string utilizationCopy =
            BeamSpallingCopy.Demand(
                tieForce.Vertical,
                strutCot.Evaluate(),
                requiredSteel.Evaluate(),
                furthestCentroid.Evaluate(),
                placedCount.Evaluate(),
                group.Length);
        string? engineerCheck =
            furthestCentroid.Evaluate() <= 0
                ? "The spalling link group does not fit even at 45°."
                : links.IsEmpty
                    ? "No links provided."
                    : group.IsEmpty
                        ? "No placed link sits that close to the end."
                        : !tieForce.Longitudinal.IsPassing
                            ? "The longitudinal reinforcement at the tension face does not carry the spalling tie moment."
                            : null;

        // An empty group always meets one of the first three messages above, so engineerCheck is
        // non-null on that branch. A passing row carries the copy as remarks, and a failing one
        // appends the reason.
        return (group.IsEmpty
                ? context.GeometryRow(
                    new RowUtilization.Unbounded(new UnboundedCause.Stated(engineerCheck!)),
                    tieForce,
                    detailNote: $"{utilizationCopy} {engineerCheck}")
                : tieForce.UtilizationRatio <= 1.0
                    ? context.GeometryRow(
                        tieForce.UtilizationRatio,
                        tieForce,
                        utilizationCopy)
                    : context.GeometryRow(
                        tieForce.UtilizationRatio,
                        tieForce,
                        caveat: engineerCheck is null
                            ? utilizationCopy
                            : $"{utilizationCopy} {engineerCheck}"),
            BeamEndLinks.Carrying(group, requiredSteel.Evaluate()));
    }

    /// <summary>
    /// The end-most links whose cumulative centroid stays within
    /// <paramref name="furthest_mm"/> and whose strut to that centroid is no
    /// steeper than 45°, trimmed to the prefix for which cot θ times the link
    /// area is greatest. The tolerance absorbs the float drift of the
    /// cumulative sums.
    /// </summary>
    private static ImmutableArray<PlacedLink> FlattestStrutGroup(
        ImmutableArray<PlacedLink> links, double furthest_mm, double room_mm, double rise_mm)
    {
        double A_sw = 0, sum_Az = 0;
        double flattestFitting = double.PositiveInfinity;
        int count = 0;
        // Links are taken as a prefix in the order given, so the array is expected to run outward
        // from the end. If the first link already fails, the result is empty.
        for (int i = 0; i < links.Length; i++)
        {
            A_sw += links[i].Cage.A_sw.SquareMillimeters;
            sum_Az += links[i].Cage.A_sw.SquareMillimeters * links[i].FromEnd_mm;

            double centroid = sum_Az / A_sw;
            double cot = Math.Min(FlattestCot, (room_mm - centroid) / rise_mm);
            // A prefix stops growing once its centroid passes the limit or its strut turns steeper
            // than 45°, so every group kept has cot θ ≥ 1 and the formula below needs no lower
            // clamp.
            if (centroid > furthest_mm + 1e-9 || cot < SteepestCot) break;

            // Maximizing cot θ·A_sw minimizes the utilization, because the required area is F/(cot
            // θ·f_yd). Two 100 mm² links at 50 and 100 mm, with room 500 and rise 200, give
            // 2.25·100 = 225 and then 2.125·200 = 425, so both are kept. The strict comparison
            // keeps the shorter prefix on a tie.
            double strut = 1 / (cot * A_sw);
            if (strut < flattestFitting)
            {
                double fitting = strut;
                count = i + 1;
                flattestFitting = fitting;
            }
        }

        return [..links.Take(count)];
    }

    /// <summary>The area-weighted distance of the links from the end.</summary>
    private static double Centroid(ImmutableArray<PlacedLink> group) =>
        group.Sum(link => link.Cage.A_sw.SquareMillimeters * link.FromEnd_mm)
            / group.Sum(link => link.Cage.A_sw.SquareMillimeters);

    private static StepExpr Step([NaturalNotation] string symbol, Expr value, string description,
        UnitConversion conversion) =>
        Expr.Step(symbol, value, description, conversion) with
        {
            EurocodeRef = "EN 1992-1-1 §8.10.2.2(4), §8.10.3(4)",
        };

    private static StepExpr Step(SymbolDef symbol, Expr value, string description,
        UnitConversion conversion) =>
        Expr.Step(symbol, value, description, conversion) with
        {
            EurocodeRef = "EN 1992-1-1 §8.10.2.2(4), §8.10.3(4)",
        };

    /// <summary>
    /// The linear stress diagram of the prestress over the section outline,
    /// integrated in horizontal strips measured from the compression face.
    /// </summary>
    private sealed class LinearPressure
    {
        private readonly double _depth;
        private readonly double _neutral;
        private readonly double _gradient;
        private readonly (double HeightLow, double HeightHigh, double Width)[] _strips;

        /// <param name="reflected">
        /// The strand is released high on the section, so an inverted-T outline
        /// is read from its top: the web comes first and the flange last.
        /// </param>
        internal LinearPressure(GeometryState outline, double depth, bool reflected,
            double neutral, double gradient)
        {
            _depth = depth;
            _neutral = neutral;
            _gradient = gradient;

            // Strips run upward from the compression face. Any outline other than rectangular or
            // inverted T is rejected.
            _strips =
                outline switch
                {
                    InvertedTGeometryState sTee when reflected =>
                    [
                        (0, sTee.WebDepth, sTee.WebWidth),
                        (sTee.WebDepth, _depth, sTee.FlangeWidth),
                    ],
                    InvertedTGeometryState sTee =>
                    [
                        (0, sTee.FlangeThickness, sTee.FlangeWidth),
                        (sTee.FlangeThickness, _depth, sTee.WebWidth),
                    ],
                    RectangularGeometryState rectangular => [(0, _depth, rectangular.Width)],
                    _ => throw new InvalidOperationException(
                        "The beam end model reads rectangular or ledged beam outlines."),
                };
        }

        /// <summary>
        /// The force and first moment about the compression face of a part of
        /// the diagram.
        /// </summary>
        private readonly record struct Distribution(double Force, double FirstMoment)
        {
            /// <summary>
            /// Moment of this part about a level, positive where the resultant lies above it.
            /// </summary>
            internal double MomentAbout(double height) => FirstMoment - height * Force;
        }

        /// <summary>
        /// The compression block that balances the tension past the zero-stress
        /// level and starts where the diagram's moment about the prestress
        /// resultant at <paramref name="y_p"/> vanishes. Returns its force, the
        /// height of its resultant above the compression face and the moment of
        /// the tension about the zero-stress level, or <c>null</c> where no such
        /// block exists.
        /// </summary>
        internal (double Force, double CentroidHeight, double TensionMoment)? Fit(double y_p)
        {
            Distribution tension = Integrate(_neutral, _depth);
            // Level below y_0 where the compression up to y_0 balances the total tension above it.
            double neutralAxis = Root(
                x => Integrate(x, _neutral).Force + tension.Force, 0, _neutral);
            // At x = y_p the moment of [0, x] about y_p is negative under compression, so
            // requiring it positive at neutralAxis guarantees the sign change that the bisection
            // for the block start needs.
            if (neutralAxis <= y_p ||
                Integrate(0, neutralAxis).MomentAbout(y_p) is <= 0)
                return null;

            double ends = Root(x => Integrate(0, x).MomentAbout(y_p), y_p, neutralAxis);
            Distribution compression = Integrate(ends, neutralAxis);
            if (compression.Force is not > 0)
                return null;

            // Tension force is negative, so its moment about y_0 is negated to report a positive
            // tie moment.
            return (compression.Force, compression.FirstMoment / compression.Force,
                -tension.MomentAbout(_neutral));
        }

        /// <summary>The force and first moment of the strips over
        /// <c>[from, to]</c>: each strip's width times the diagram's stress
        /// <c>σ(y) = gradient·(neutral − y)</c>, compression positive.</summary>
        private Distribution Integrate(double from, double to)
        {
            double force = 0, firstMoment = 0;
            foreach ((double heightLow, double heightHigh, double width) in _strips)
            {
                double low = Math.Max(heightLow, from), high = Math.Min(heightHigh, to);
                if (high <= low)
                    continue;

                double height = high - low, centroid = (low + high) / 2;
                // Exact for a linear stress, because the mean stress over a strip is the stress at
                // its mid-height.
                double strip = width * _gradient * height * (_neutral - centroid);
                force += strip;
                // Exact first moment of a linearly varying strip: the stress change across the
                // strip subtracts w·g·h³/12 from centroid × force. For w = 200, g = 0.01, strip
                // 0–100 and y_0 = 600 it gives 5,500,000 − 166,667 = 5,333,333 N·mm, the exact
                // integral.
                firstMoment += centroid * strip - width * _gradient * height * height * height / 12;
            }

            return new Distribution(force, firstMoment);
        }

        /// <summary>
        /// Bisection to 1e-9 mm. It assumes the residual changes sign over [low, high]. Otherwise
        /// it drifts to one bound without reporting it.
        /// </summary>
        private static double Root(Func<double, double> residual, double low, double high)
        {
            int sign = Math.Sign(residual(low));
            while (high - low > 1e-9)
            {
                double middle = (low + high) / 2;
                if (Math.Sign(residual(middle)) == sign)
                    low = middle;
                else
                    high = middle;
            }

            return (low + high) / 2;
        }
    }
}
