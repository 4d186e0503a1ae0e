namespace ZalroNo.Section.DesignCodes.Checks.Engine;

using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// The section's face-by-face layout under one design case, in the frame the crack-control scope
    /// asked for (the tension rebar that governs and the
    /// one reached depth-wise over that width).
    /// </summary>
    private readonly record struct CaseLayout(double Cover_mm, double PhiEq_mm, double AsEff_mm2, double? Spacing_mm,
        CrackControlSteelScope Scope);
}
