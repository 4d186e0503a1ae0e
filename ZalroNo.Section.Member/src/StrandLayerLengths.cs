using System.Linq;
using ZalroNo.Section.DomainObjects;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// The transfer and development lengths of one strand layer:
/// <see cref="Lpt1_m"/> and <see cref="Lpt2_m"/> the transfer lengths, and <see cref="Anchorage"/> the basic development length.
/// </summary>
public sealed record StrandLayerLengths
{
    /// <summary>
    /// The chained constructor runs first, so a bad l_pt1 or l_pt2 is reported before a bad l_bpd.
    /// </summary>
    public StrandLayerLengths(double lpt1_m, double lpt2_m, double lbpd_m)
        : this(lpt1_m: lpt1_m, lpt2_m: lpt2_m, anchorage: new AnchorageLength.Stated(lbpd_m))
    {
        if (lbpd_m <= 0 || !double.IsFinite(lbpd_m))
            throw new System.ArgumentException($"A strand layer's l_bpd must be above zero; got {lbpd_m} m.");
    }

    public StrandLayerLengths(double lpt1_m, double lpt2_m, AnchorageLength anchorage)
    {
        // Both transfer lengths are checked together, and the message gives both.
        if (new[] { lpt1_m, lpt2_m }.Any(length_m => length_m <= 0 || !double.IsFinite(length_m)))
            throw new System.ArgumentException(
                $"A strand layer's l_pt1 and l_pt2 must each be above zero; got {lpt1_m} m and {lpt2_m} m.");

        Lpt1_m = lpt1_m;
        Lpt2_m = lpt2_m;
        // The anchorage is not checked here, so any case passes through this overload.
        Anchorage = anchorage;
    }

    public double Lpt1_m { get; }

    public double Lpt2_m { get; }

    public AnchorageLength Anchorage { get; }
}
