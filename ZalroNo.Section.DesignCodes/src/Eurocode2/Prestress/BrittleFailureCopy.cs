using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// The assumption lines the brittle failure verification shows (EN 1992-2 §6.1(109)), so
/// the report lists what the Annex's conditions rest on.
/// </summary>
public static class BrittleFailureCopy
{
    /// <summary>What the tension fibre assumes about prestress.</summary>
    public const string StressWithoutPrestress
        = "At the fibre that governs $k$, on the uncracked section under this combination with no prestress.";

    /// <summary>The composite section's term line.</summary>
    public const string OnTheComposite = "On the composite section, the topping acting with the slab.";

    /// <summary>How the compression from prestress is taken.</summary>
    public const string CompressionFromPrestress
        = "At the same fibre, from the full prestress at $\\sigma_{pm,\\infty}$.";

    /// <summary>Where the tendons are assumed uncracked.</summary>
    public const string UncrackedWithoutPrestress
        = "With no prestress the peak tension under this combination stays below $f_{ctm}$.";

    /// <summary>Where the full tendon area is taken.</summary>
    public const string CracksAtFullPrestress
        = "The peak tension exceeds $f_{ctm}$ even with the full prestress, so the whole tendon area is taken.";

    /// <summary>Why the Annex's method D, and its redistribution limit, sit outside this section.</summary>
    public const string MethodDAndRedistribution = "Where the National Annex also requires method D, it is "
        + "verified outside this section. Redistribution of moments along the member, which EN 1992-2 §6.1(109) "
        + "allows, is not taken.";

    /// <summary>Why method B's provisions are used for pretensioned tendons.</summary>
    public const string MethodBMetByPretensionedTendons
        = "Pretensioned bonded tendons meet method B (§5.10.1(6)).";

    /// <summary>Why the Annex's method D does not bear on pretensioned tendons.</summary>
    public const string MethodDIsTheProducersEvidence
        = "Method D is the producer's evidence of the tendons' reliability.";

    /// <summary>Labels the optional method E.</summary>
    public const string MethodEForInformation = "Method E, for information";

    /// <summary>Why method E decides nothing here.</summary>
    public const string MethodENotRequired
        = "Not required here: method B is met, so this derivation decides nothing.";

    /// <summary>Where no tendon area and no bonded bar leaves nothing to solve with.</summary>
    public const string NoBondedSteel
        = "No tendon area remains and no bonded bar carries tension, so the section resists no moment.";

    /// <summary>Where unbonded tendons leave no load-carrying bar.</summary>
    public const string UnbondedTendonsNotCounted
        = "Unbonded tendons are not counted and no bonded bar carries tension, so the section resists no moment.";

    /// <summary>Where the section lies within a strand's transmission length.</summary>
    public const string WithinTransmissionLength
        = "Brittle failure by method E is not evaluated for a section within a strand's transmission length.";

    /// <summary>Where a strand's anchorage caps the stress it can develop.</summary>
    public const string CappedAnchorage
        = "Brittle failure by method E is not evaluated for a section where a strand's anchorage limits the stress it can develop.";

    /// <summary>States which factors the reduced resistance is computed with.</summary>
    public static string ReducedResistanceSolve(AccidentalPartialFactors factors)
    {
        // Only the middle segment is an interpolated string. The other segments hold LaTeX braces,
        // such as A_{p,red}, which an interpolated string would read as holes unless they were
        // doubled. That is why they stay plain literals joined with +. A leading $ inside a plain
        // literal is a LaTeX math delimiter, not interpolation. Changing these literals into
        // interpolated ones needs the braces escaped.
        return "About the load axis, from the ULS bending solve with $A_{p,red}$ at its own prestrain, every ordinary bar "
            + $"and the accidental factors $\\gamma_C = {Factor(factors.GammaC)}$, $\\gamma_S = {Factor(factors.GammaS)}$, "
            + "$\\gamma_P = " + Factor(factors.GammaP) + "$.";
    }

    /// <summary>
    /// All three partial factors go through this single formatter. That way γC, γS and γP print
    /// with the same decimal settings and LaTeX number format in the one report line.
    /// </summary>
    private static string Factor(double gamma)
        => DisplayDecimals.WithDecimalsForLatex(gamma, 1, 2, DisplayDecimals.LatexNumberFormat);
}
