using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
///     Cl 7.3.4 / Eq. (7.9)-(7.11): the k1 / k3 constants, the bond strength of wires and strands (CL 8.5 / Tab. 8.2,
///     which stands independent of the strand history), and the p,eff rule. Identifies the model's <i>single valid use</i>.
/// </summary>
public sealed record CrackSpacingCoefficients(
    IEurocode2Version Edition,
    IEurocode2NationalAnnex NationalAnnex,
    BondCondition Bond,
    CrackSpacingK1 K1,
    StrandBond Strands,
    RhoPEffRule RhoPEff);
