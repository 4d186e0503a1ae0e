using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// User-facing names of the EC2 9.5.3(4) link zone a piece is taken to lie in.
/// </summary>
public static class ColumnZoneCopy
{
    public const string ClearOfBoth = "Clear";
    public const string NearBeamOrSlab = "Near beam or slab";
    public const string AtLap = "At a lap";

    public const string Hint =
        "EC2 9.5.3(4) reduces a column's link spacing by 0.6 within its larger dimension of a beam or slab, and at a lap of bars over 14 mm.";

    /// <summary>
    /// There is no default arm, so a value other than these three throws SwitchExpressionException.
    /// </summary>
    public static string Name(ColumnLinkZone zone) => zone switch
    {
        ColumnLinkZone.ClearOfBoth => ClearOfBoth,
        ColumnLinkZone.NearBeamOrSlab => NearBeamOrSlab,
        ColumnLinkZone.AtLap => AtLap,
    };
}
