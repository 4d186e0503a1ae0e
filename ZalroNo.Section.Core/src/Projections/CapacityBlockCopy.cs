/*
 * Two TeX-style capacity block captions, verbatim so their backslashes stay literal.
 */
namespace ZalroNo.Section.Core.Projections;

public static class CapacityBlockCopy {
    public const string BeyondAxialResistance = @"$N$ beyond $N_{\mathrm{Rd}}$";
    public const string AxialStressNotBelowFcd = @"$\sigma_{cp}$ not below $f_{cd}$";
}
