namespace ZalroNo.Section.Core.Services.FixLevers;

using System.Linq;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;

/// <summary>how the dialog speaks a lever — the labels in the $ and kg/m units
/// the rest of the application shows</summary>
public static class FixLeverCopy
{
    public const string Heading = "Changes that pass";

    /// <summary>says every change is run through the whole design, not just its efficiency</summary>
    public const string Qualifier = "each one run through every check";

    public const string Checking = "CHECKING";

    public const string Stop = "Stop";

    public const string Apply = "Apply";

    public const string NoSingleChange = "No single change passes this check.";

    public const string NotForPrestressed = "No changes are offered for a prestressed section.";

    public const string LeavesThePattern = "the bars leave the pattern";

    public const string NoMaterialAdded = "no material added";

    /// <summary>
    /// Reads the lever the search is on now — null once it has passed the last
    /// one.
    /// </summary>
    public static string CheckingLine(LeverChange? now, int done) =>
        now is null ? $"{done} checked" : $"{Words(now)}, {done} checked";

    public static string Stopped(int done) => $"Stopped after {done} checked.";

    public static string Applied(LeverChange change) => $"{Words(change)} applied. Ctrl+Z takes it back.";

    /// <summary>
    /// Reads the design after a change passed — the same percent the Checks
    /// rail writes.
    /// </summary>
    public static string Result(RowUtilization utilization) =>
        $"→ {DesignCheckNarrativeProjection.PercentText(utilization)}";

    /// <summary>
    /// Reads one change the way it would be said aloud: "+1 Ø20 bottom", not
    /// "Bottom tension steel: 2Ø16 → 3Ø20".
    /// </summary>
    public static string Words(LeverChange change) => change switch
    {
        LeverChange.BarsAdded { From: var a, To: var b, Diameter_mm: var d, Face: var f } => $"+{b - a} Ø{d:0} {Face(f)}",
        LeverChange.LayerDiameter { From_mm: var f, To_mm: var t, Count: var n, Face: var fc } => $"{n}Ø{f:0} → {n}Ø{t:0} {Face(fc)}",
        LeverChange.LinkSpacing { From_mm: var f, To_mm: var t } => $"Links s{f:0} → s{t:0}",
        LeverChange.LinkDiameter { From_mm: var f, To_mm: var t } => $"Links Ø{f:0} → Ø{t:0}",
        LeverChange.LinksAdded { Diameter_mm: var d, Spacing_mm: var s } => $"Add links Ø{d:0} s{s:0}",
        LeverChange.Height { From_mm: var f, To_mm: var t } => $"h {f:0} → {t:0} mm",
        LeverChange.Width { From_mm: var f, To_mm: var t } => $"b {f:0} → {t:0} mm",
        LeverChange.ConcreteClass { From: var f, To: var t } => f + " → " + t,
    };

    /// <summary>
    /// What a change adds, from the code's own figures rather than from this
    /// layer's bars — a link jump adds none of those. Written in the project's
    /// display units ($, kg/m, m³), since an area or a fraction would mean
    /// nothing to a designer.
    /// </summary>
    public static string Adds(FixLever lever)
    {
        // Deltas come out as steel, concrete, CO2, then cost, whatever order the lever holds them
        // in. Every delta must carry Added; a null one throws here rather than printing a blank
        // figure.
        var deltas = string.Join(", ", lever.Deltas.OrderBy(d => Order(d.Quantity))
            .Select(d => Unbroken(Delta(d.Quantity, d.Added!.Value))));

        // The join below drops an empty part. No deltas on a detached pattern reads "no material
        // added, the bars leave the pattern", and no deltas on an attached one reads just "no
        // material added".
        string[] parts = [deltas.Length == 0 ? NoMaterialAdded : deltas, lever.DetachesThePattern ? LeavesThePattern : ""];
        return string.Join(", ", parts.Where(part => part.Length > 0));
    }

    /// <summary>
    /// Makes a line of running figures unbreakable, so a delta of "+0.0 kg/m steel"
    /// cannot leave "kg/m" stranded at the start of the next line. A no-break
    /// space keeps a number and its unit together, and a word joiner keeps the
    /// slash from wrapping.
    /// </summary>
    private static string Unbroken(string delta) =>
        delta.Replace(" ", "\u00A0").Replace("/", "/\u2060");

    /// <summary>
    /// Only Bottom and Top are handled, and any other face throws.
    /// </summary>
    private static string Face(LayerFace face) => face switch
    {
        LayerFace.Bottom => "bottom",
        LayerFace.Top => "top",
    };

    /// <summary>
    /// There is no fallback arm, so a new LeverQuantity needs a case here and in Delta, or the
    /// switch throws.
    /// </summary>
    private static int Order(LeverQuantity quantity) => quantity switch
    {
        LeverQuantity.SteelMass => 0, LeverQuantity.ConcreteVolume => 1, LeverQuantity.Co2 => 2, LeverQuantity.Cost => 3,
    };

    /// <summary>
    /// Zero, and anything that rounds to zero, takes the first section, so a sign always shows.
    /// 2.46 kg/m gives "+2.5", -0.04 gives "+0.0", 0.02 m³/m gives "+0.020", and cost rounds to
    /// whole units.
    /// </summary>
    private static string Delta(LeverQuantity quantity, double added) => quantity switch
    {
        LeverQuantity.SteelMass => $"{added:+0.0;-0.0} kg/m steel",
        LeverQuantity.ConcreteVolume => $"{added:+0.000;-0.000} m³/m concrete",
        LeverQuantity.Co2 => $"{added:+0.0;-0.0} {DesignObjective.MinimumCo2.UnitLabel}",
        LeverQuantity.Cost => $"{added:+0;-0} {DesignObjective.MinimumCost.UnitLabel}",
    };
}
