using UnitsNet;

namespace ZalroNo.Section.Analysis.Solvers;

/// <summary>Depth-bracket policy handed to the section service so the equilibrium root sits between a finite lower guard and a finite upper endpoint.</summary>
/// <remarks>Depth is measured from the compression face, positive downward.</remarks>
public readonly record struct NeutralAxisBounds(double Lower, double Upper)
{
    /// <summary>Lower endpoint as a fraction of the section depth — keeps the bracket off the zero-depth singularity.</summary>
    private const double LowerFloorFactor = 1e-6;

    /// <summary>Magnitude of the negative lower endpoint used by <see cref="PivotingOnAReinforcementStrainLimit"/>, as a multiple of the section depth.</summary>
    public const double PureTensionDepthFactor = 1000.0;

    /// <summary>Bracket confined to the section: from the small lower guard to the deepest fibre.</summary>
    /// <param name="maxDepth">Maximum fibre-to-fibre section depth.</param>
    public static NeutralAxisBounds WithinSection(Length maxDepth) =>
        new(LowerFloorFactor * maxDepth.Meters, maxDepth.Meters);

    /// <summary>Wide window: the upper endpoint lies a multiple of the section depth below the compression face, so a strong prestress keeps its root inside the bracket.</summary>
    /// <remarks>The caller supplies the factor; the endpoint stays finite.</remarks>
    /// <param name="maxDepth">Maximum fibre-to-fibre section depth.</param>
    /// <param name="factor">Maximum buffer in multiples of <paramref name="maxDepth"/>; must exceed 1.</param>
    public static NeutralAxisBounds AllowingTensileOvershoot(Length maxDepth, double factor = 6.0) =>
        new(LowerFloorFactor * maxDepth.Meters, factor * maxDepth.Meters);

    /// <summary>Wide window sized to reach a stress-saturated top fibre. With axial rotation
    /// <c>k = (eps_bot - eps_top) / D_E</c>, the top fibre saturates at
    /// <c>eps_top = eps_bot - k * (D_E - saturationStrain)</c>.</summary>
    /// <remarks>The factor <c>concreteUltimateStrain / (concreteUltimateStrain - saturationStrain)</c> is used only when <c>0 &lt; saturationStrain &lt; concreteUltimateStrain</c>, with a floor of <c>6</c> so the window is never narrower than the plain wide window.</remarks>
    public static NeutralAxisBounds SaturatingTheFarFibre(Length maxDepth, double concreteUltimateStrain, double saturationStrain)
    {
        // With concreteUltimateStrain 0.003 and saturationStrain 0.0028, the factor is 0.003 /
        // 0.0002 = 15. With 0.0025 it is 0.003 / 0.0005 = 6. Outside the open range the ratio
        // would divide by zero, go negative or drop to 1 or below, so the plain 6 is used instead.
        var factor = saturationStrain > 0 && saturationStrain < concreteUltimateStrain
            ? Math.Max(6.0, concreteUltimateStrain / (concreteUltimateStrain - saturationStrain))
            : 6.0;

        // The upper endpoint is factor times depth: a 0.5 m section with factor 15 reaches 7.5 m
        // below the compression face.
        return AllowingTensileOvershoot(maxDepth, factor);
    }

    /// <summary>Most negative rotation-variable endpoint for the unsafe saturation-branch search.</summary>
    /// <remarks>Because the root variable is axial rotation and <c>Depth * Rotation = eps_bot - eps_top</c>, endpoint magnitude is part of the bisection contract rather than an incidental guard.</remarks>
    public static NeutralAxisBounds PivotingOnAReinforcementStrainLimit(Length maxDepth, double concreteUltimateStrain, double saturationStrain)
    {
        // The lower endpoint is deliberately negative and large: a 0.5 m section gives -500 m. The
        // upper endpoint reuses the saturating window, so both saturation searches end at the same
        // place.
        return new NeutralAxisBounds(
            -PureTensionDepthFactor * maxDepth.Meters,
            SaturatingTheFarFibre(maxDepth, concreteUltimateStrain, saturationStrain).Upper);
    }

    /// <summary>Pass-through for a caller-chosen bracket, validated by the solver.</summary>
    public static NeutralAxisBounds Explicit(double lower, double upper) => new(lower, upper);
}
