using System;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

internal static class StrutInclination
{
    /// <summary>
    /// The cotangent of the strut angle for the shear check, with the working
    /// that gives it. A national annex range takes the request within the
    /// annex's limits and applies the annex's cap under axial tension; the
    /// code's minimal inclination range decides on its own.
    ///
    /// <para>
    /// <b>A request outside the annex's band is refused, not clamped.</b>
    /// </para>
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="A_c"/> is not positive.</exception>
    /// <exception cref="ArgumentException">
    /// The requested angle lies outside the band the national annex permits.
    /// </exception>
    internal static Expr CotTheta(
        StrutAngleRange range,
        IEurocode2NationalAnnex nationalAnnex,
        bool prestressed,
        StrutAngleRequest request,
        StrutAngleActions actions,
        Area A_c,
        Pressure f_ctk005,
        DuctilityClass links,
        StrutAngleReader reader)
    {
        // Checked before either route, though only the annex route divides by it. A zero area
        // would make the mean axial stress N/A_c undefined, and a negative one would flip its
        // sign.
        if (A_c <= Area.Zero)
            throw new ArgumentOutOfRangeException(
                nameof(A_c), A_c, "The concrete area must be positive.");

        return range switch
        {
            StrutAngleRange.NationalAnnexLimits
                => WithinTheAnnex(
                    nationalAnnex,
                    AnnexStrutAngle.Flattest(nationalAnnex, prestressed),
                    request,
                    actions.AxialForce,
                    A_c,
                    f_ctk005),
            StrutAngleRange.MinimalInclination code
                => code.CotTheta(request, actions, links, reader.Clause2023),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(range),
        };
    }

    /// <summary>
    /// The national annex's band decides: its floor is its <c>cotθ,min</c>,
    /// its ceiling the flattest angle it allows. Where the annex caps the
    /// angle under axial tension and the mean axial tension reaches
    /// <c>f_ctk,0.05</c>, the requested angle is clamped to that cap.
    /// </summary>
    private static Expr WithinTheAnnex(
        IEurocode2NationalAnnex nationalAnnex,
        double cotThetaMax,
        StrutAngleRequest request,
        Force? appliedAxial,
        Area A_c,
        Pressure f_ctk005)
    {
        // A stated value must already lie in [cotθ,min, flattest]. Flattest and Steepest take the
        // band's ends, so the result is always inside the band.
        double requested = request switch
        {
            StrutAngleRequest.Stated angle => WithinTheAnnexRange(nationalAnnex.CotThetaMin, cotThetaMax, angle.CotTheta),
            StrutAngleRequest.Flattest => cotThetaMax,
            StrutAngleRequest.Steepest => nationalAnnex.CotThetaMin,
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(request),
        };

        // Both texts are built up front because Given picks one by request kind, and the cap
        // branch also falls back to Given.
        var flattest = ShearAxialTensionCopy.FlattestWithinTheAnnex(nationalAnnex.CotThetaMin, cotThetaMax);
        var steepest = ShearAxialTensionCopy.SteepestWithinTheAnnex(nationalAnnex.CotThetaMin, cotThetaMax);

        // Without a cap the request stands. With a cap, the request is clamped only when three
        // things hold: it is flatter than the cap, an axial force is supplied, and N/A_c reaches
        // f_ctk,0.05. For example, 300 kN over 100 000 mm² is 3 MPa, which reaches 2 MPa and
        // clamps. The lower bound is left open because the request already sits at or above
        // cotθ,min.
        return nationalAnnex.CotThetaUnderAxialTension.Match<Expr>(
            _ => Given(request, requested, flattest, steepest),
            cap => (requested > cap.Max && appliedAxial.HasValue) switch
            {
                true when appliedAxial.GetValueOrDefault() / A_c >= f_ctk005 => Expr
                    .Step(
                        "\\cot\\theta",
                        Expr.Clamp(
                            Requested(request, requested, "The flattest strut angle the annex allows."),
                            null,
                            new Const(cap.Max)),
                        "Strut inclination under axial tension",
                        UnitConversion.Dimensionless)
                    with
                {
                    // The annotation sets the mean tension against f_ctk,0.05, so the output shows
                    // why the cap was applied.
                    EurocodeRef = "NA.6.2.3(2)",
                    Annotation = ShearAxialTensionCopy.TensionReachesTheTensileStrength(appliedAxial.GetValueOrDefault() / A_c, f_ctk005),
                },
                _ => Given(request, requested, flattest, steepest),
            });
    }

    /// <summary>
    /// The angle taken from the request, for a range that prescribes it.
    /// </summary>
    internal static Var Given(StrutAngleRequest request, double value, string flattest, string steepest)
    {
        // Stated gets fixed wording. Flattest and Steepest reuse the text the caller passes in.
        var explanation = request switch
        {
            StrutAngleRequest.Stated
                => "The strut angle entered for the check.",
            StrutAngleRequest.Flattest => flattest,
            StrutAngleRequest.Steepest => steepest,
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(request),
        };
        var result = Expr.Var(@"\cot\theta", value) with { Label = "cotangent of the strut angle" };
        result = result with { Explanation = explanation };
        return result;
    }

    /// <summary>
    /// The angle the request asked for, before the annex's cap is applied
    /// to it.
    /// </summary>
    internal static Var Requested(StrutAngleRequest request, double value, string flattestExplanation) =>
        new(@"\cot\theta_{\mathrm{set}}", value)
        {
            Label = "cotangent of the stated strut angle",
            Explanation = request is StrutAngleRequest.Stated
                ? "The strut angle entered for the check."
                : flattestExplanation,
        };

    private static double WithinTheAnnexRange(double cotThetaMin, double cotThetaMax, double cotTheta)
    {
        // Written as a negated conjunction so that NaN is refused too, since every comparison with
        // it is false. Both ends are inclusive.
        if (!(cotTheta >= cotThetaMin && cotTheta <= cotThetaMax))
            throw new ArgumentException(
                $"CotTheta outside national annex limits: " +
                $"must be between {cotThetaMin} and {cotThetaMax}");

        return cotTheta;
    }
}
