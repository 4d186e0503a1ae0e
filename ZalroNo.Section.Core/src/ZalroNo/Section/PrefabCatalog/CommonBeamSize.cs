using System.Collections.Immutable;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// One column/width combination, for the size picker. <b>A constructable choice, not a produced
/// beam</b>: <see cref="CommonBeamSizes"/> is the buffet, the catalogue is the menu.
/// <para>
/// <b>Not <see cref="Length"/></b> (metres) and not a <see cref="Concrete"/>: Length is a
/// tolerance-banded magnitude, and a nominal cross-section is neither — it carries cast-to-cast
/// tolerance and is the show face rather than the stated member (BBK04 5:74; CEN/TR 17862:2025
/// §5.2.2). Nor is it a <see cref="HollowCoreProfile"/>: nomenclatures deviate, profiles do not
/// (<see cref="PrefabCatalog"/>).
/// </para>
/// </summary>
/// <param name="Family">Product family, as printed, case and internal spacing preserved.</param>
/// <param name="Width_cm">Nominal width of the section, whole centimetres.</param>
/// <param name="Height_cm">Nominal height of the section, whole centimetres.</param>
public sealed record CommonBeamSize(string Family, int Width_cm, int Height_cm)
{
    /// <summary>Exactly as printed in the datasheet: family then width/height.</summary>
    public string Designation => $"{Family} {Width_cm}/{Height_cm}";

    /// <summary>
    /// Whole centimetres times ten, as a double. An RB/F 30/60 gives 300 by 600.
    /// </summary>
    public double Width_mm => Width_cm * 10d;
    public double Height_mm => Height_cm * 10d;
}

/// <summary>
/// <see cref="CommonBeamSize"/> values, as published.
///
/// Svensk Betong, Produktredovisning, kapitel Balkar:
/// http://www.svenskbetong.se/betongforsalu/infoforbyggare/produktredovisning/2.-Balkar/svenskbetong_produktredovisning_kap2_balkar.pdf
/// </summary>
public static class CommonBeamSizes
{
    public const string Source =
        "Svensk Betong, Produktredovisning - Balkar, 'exempel på vanliga balktvärsnitt'";

    public const string SourceAddress =
        "https://www.svenskbetong.se/om-betong/prefab/produktredovisning/komponenter-till-hus-och-anlaggning/balkar";

    /// <summary>
    /// För hus med fackverks- eller platbärlagsbjälklag, hade inte fast tvärsnitt valts av
    /// byggherren: RB/F, bredd 20–40 cm, höjd 30–80 cm.
    /// </summary>
    public static ImmutableArray<CommonBeamSize> Rectangular { get; } = [.. Ladder("RB/F", 20, 30, 60), .. Ladder("RB/F", 25, 40, 70), .. Ladder("RB/F", 30, 50, 70), .. Ladder("RB/F", 40, 50, 80),];

    /// <summary>
    /// För sadelbalkar, i hus med spännbetongbjälklag: FB/F, bredd 60–90 cm, höjd 40–80 cm.
    /// </summary>
    public static ImmutableArray<CommonBeamSize> Ledged { get; } = [.. Ladder("FB/F", 60, 40, 70), .. Ladder("FB/F", 70, 40, 80), .. Ladder("FB/F", 80, 40, 80), .. Ladder("FB/F", 90, 50, 80),];

    /// <summary>
    /// Heights run from from_cm to to_cm inclusive in 10 cm steps. For example, ("RB/F", 20, 30,
    /// 60) gives (60-30)/10+1 = 4 sizes: 20/30, 20/40, 20/50 and 20/60. A span that is not a
    /// multiple of ten stops below to_cm. If to_cm is 20 or more below from_cm, the count goes
    /// negative and Range throws.
    /// </summary>
    private static IEnumerable<CommonBeamSize> Ladder(string family, int width_cm, int from_cm, int to_cm)
        => Enumerable.Range(0, (to_cm - from_cm) / 10 + 1).Select(step => new CommonBeamSize(family, width_cm, from_cm + 10 * step));
}
