namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>The ζ the Eurocode 2 annex prescribes, with its reference.</summary>
public sealed record AnnexCrackSafetyFactor(double Zeta, string Reference);
