using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// Partial factors for an accidental design situation: the concrete, steel and prestress
/// factors as the national annex gives them.
/// </summary>
public sealed record AccidentalPartialFactors
{
    /// <summary>
    /// Only Of constructs this, so every instance comes from a national annex. Of passes the steel
    /// factor as GammaP too, so GammaS and GammaP always match.
    /// </summary>
    private AccidentalPartialFactors(double gammaC, double gammaS, double gammaP)
    {
        GammaC = gammaC;
        GammaS = gammaS;
        GammaP = gammaP;
    }

    /// <summary>The factor on the concrete strength in the accidental situation.</summary>
    public double GammaC { get; }

    /// <summary>The factor on the steel yield in the accidental situation.</summary>
    public double GammaS { get; }

    /// <summary>The factor on the prestress in the accidental situation.</summary>
    public double GammaP { get; }

    /// <summary>
    /// The values the national annex carries: its accidental concrete factor, and its accidental
    /// steel factor for both reinforcing steel and prestress.
    /// </summary>
    public static AccidentalPartialFactors Of(IEurocode2NationalAnnex na) =>
        new(na.GammaConcreteAccidental, na.GammaSteelAccidental, na.GammaSteelAccidental);
}
