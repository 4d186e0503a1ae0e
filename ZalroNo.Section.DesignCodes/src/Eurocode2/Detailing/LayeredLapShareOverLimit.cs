/*
 * Defines a closed two-case face type and a record holding a face, lapped share, layer count and
 * limit.
 */
namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;


public abstract record LappedFace
{
    /// <summary>
    /// Private, so only the nested records can derive from it.
    /// </summary>
    private LappedFace()
    {
    }

    public static readonly LappedFace Bottom = new BottomFace();
    public static readonly LappedFace Top = new TopFace();

    public sealed record BottomFace : LappedFace;

    public sealed record TopFace : LappedFace;
}

public sealed record LayeredLapShareOverLimit(LappedFace Face, double LappedShare, int Layers, double Limit);
