namespace ZalroNo.Section.Member;

using ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// A service stage's surplus: the combination it was drawn against and the signed service
/// bending moment (kN·m).
/// </summary>
public sealed record ServiceSurplus
{
    /// <param name="combination">The combination the surplus was drawn against.</param>
    /// <param name="m_kNm">The signed service bending moment (kN·m); must be finite.</param>
    public ServiceSurplus(SurplusCombination combination, double m_kNm)
    {
        // Checked first so the message below can safely read combination.Name.
        ArgumentNullException.ThrowIfNull(combination);
        // NaN and both infinities are rejected; zero and negative moments pass, since the sign is
        // kept.
        if (!double.IsFinite(m_kNm))
            throw new ArgumentException($"A {combination.Name}'s surplus moment must be finite; got {m_kNm} kNm.");
        Combination = combination;
        M_kNm = m_kNm;
    }

    /// <summary>
    /// The combination the surplus was drawn against.
    /// </summary>
    public SurplusCombination Combination { get; }
    /// <summary>
    /// The signed service bending moment (kN·m).
    /// </summary>
    public double M_kNm { get; }
}
