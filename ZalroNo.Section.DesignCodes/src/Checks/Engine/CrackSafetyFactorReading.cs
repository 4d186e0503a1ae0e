namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>The crack-safety-factor reading: the value from the Eurocode 2 annex, or a stated one.</summary>
public abstract record CrackSafetyFactorReading
{
    /// <summary>
    /// Private, so only the nested records can derive: a reading is always FromTheAnnex or Stated.
    /// </summary>
    private CrackSafetyFactorReading() { }

    /// <summary>ζ from the Eurocode 2 annex.</summary>
    public sealed record FromTheAnnex : CrackSafetyFactorReading;

    /// <summary>An explicitly stated ζ.</summary>
    public sealed record Stated : CrackSafetyFactorReading
    {
        public Stated(double zeta, AnnexCrackSafetyFactor replaced)
        {
            // Rejects NaN, infinities, zero and negatives before anything is stored.
            if (!double.IsFinite(zeta) || !(zeta > 0d))
                throw new System.ArgumentOutOfRangeException(nameof(zeta), zeta, "A crack safety factor above 0.");
            Zeta = zeta;
            Replaced = replaced;
        }

        /// <summary>ζ, finite and above 0.</summary>
        public double Zeta { get; }

        /// <summary>The annex value this stated one replaces.</summary>
        public AnnexCrackSafetyFactor Replaced { get; }
    }
}
