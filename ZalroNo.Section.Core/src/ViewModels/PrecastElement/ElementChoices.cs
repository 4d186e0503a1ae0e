/*
 * Choice rows for a precast element's inputs, each an IChoiceOption that carries the text shown
 * and whether it is picked, plus the text for the topping. FreeEdgesOption.For builds the
 * free-edge rows: one that defers to the project's setting, then the offered values, with the pick
 * marked. PrecastToppingCopy composes topping sentences and chip text, putting every number
 * through Figure so all of them read the same way.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using ZalroNo.DesignCodes.Eurocode2;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Unlike FireOption and ExposureClassOption, this row takes its label as given rather than
/// deriving it from a value.
/// </summary>
public sealed record TransferBasisOption(string Label, bool IsStated, bool IsSelected)
    : IChoiceOption
{
}

public sealed record HumiditySourceOption(string Label, bool IsOwn, bool IsSelected)
    : IChoiceOption
{
}

/// <summary>
/// Which edges hang free of a support.
/// </summary>
public sealed record FreeEdgesOption(PrecastFreeEdges FreeEdges, string Label, bool IsSelected)
    : IChoiceOption
{
    /// <summary>The choices the designer is offered.</summary>
    public static ImmutableArray<PrecastFreeEdges> Offered { get; } =
    [
        PrecastFreeEdges.None, PrecastFreeEdges.Left, PrecastFreeEdges.Right, PrecastFreeEdges.Both
    ];

    /// <summary>
    /// Returns five rows, the project-default row first. At most one row is selected, because
    /// Offered holds no NotStated. If own is any other value outside Offered, no row is selected.
    /// </summary>
    public static ImmutableArray<FreeEdgesOption> For(PrecastFreeEdges own, PrecastFreeEdges project)
    {
        // The default row stores NotStated and is selected when the element states no choice of
        // its own. When the project has a stated value, its label goes into this row's text;
        // otherwise ProjectChoice gets null.
        var options = new System.Collections.Generic.List<FreeEdgesOption>
        {
            new(
                PrecastFreeEdges.NotStated,
                PrecastElementCopy.ProjectChoice(
                    project is PrecastFreeEdges.NotStated ? null : PrecastElementCopy.FreeEdgesLabel(project)),
                own is PrecastFreeEdges.NotStated)
        };

        // Each offered value is selected only when it equals own exactly.
        options.AddRange(Offered.Select(
            offered => new FreeEdgesOption(
                offered,
                PrecastElementCopy.FreeEdgesLabel(offered),
                offered == own)));

        // Wraps the new array, which nothing else refers to, so callers get an immutable view.
        return ImmutableCollectionsMarshal.AsImmutableArray(options.ToArray());
    }
}

public sealed record FireOption(PrecastFire Fire, bool IsSelected)
    : IChoiceOption
{
    public string Label => PrecastElementCopy.FireLabel(Fire);

    /// <summary>
    /// True only for the Classed case.
    /// </summary>
    public bool IsCode => Fire is PrecastFire.Classed;
}

public sealed record ExposureClassOption(ExposureClass Class, bool IsSelected)
    : IChoiceOption
{
    /// <summary>
    /// The label is the enum member's name as written in code.
    /// </summary>
    public string Label => Class.ToString();
}

public static class PrecastToppingCopy
{
    public const string Topping = "Topping";

    public const string None = "none";

    /// <summary>The value a chip reads as.</summary>
    public static string ChipValue(PrecastTopping topping) =>
        $"{Figure(topping.Thickness_mm)} mm {topping.Grade.Name}";

    public static string Timeline(double erection_days, double finalShort_days) =>
        $"Cast at erection, day {Figure(erection_days)}. It acts with the slab from final short, day {Figure(finalShort_days)}.";

    /// <summary>
    /// The hardening gap is the new day minus erection. For example, from 3, to 10 and erection 7
    /// give "3 days to harden".
    /// </summary>
    public static string FinalShortMoved(double from_days, double to_days, double erection_days) =>
        $"Final short moved from day {Figure(from_days)} to day {Figure(to_days)} so the topping has {Figure(to_days - erection_days)} days to harden. Taking the topping off moves it back, unless you type a day for final short first.";

    /// <summary>
    /// When the topping is on but its casting day is the final-short day itself, so it has no time
    /// to harden.
    /// </summary>
    public static string NoTimeToHarden(double erection_days) =>
        $"Final short starts on day {Figure(erection_days)}, the day the topping is cast, so the topping has no time to harden. Start final short at least one day after erection, or take the topping off.";

    /// <summary>A number of days as shown - "3 days".</summary>
    public static string Days(double days) => $"{Figure(days)} days";

    /// <summary>A thickness as the chip shows it - "80 mm".</summary>
    public static string ThicknessInMm(double thickness_mm) => $"{Figure(thickness_mm)} mm";

    /// <summary>A topping's mesh as its row shows it - "ø8 s150, cover 10 mm".</summary>
    public static string MeshOf(ToppingMeshState mesh) =>
        $"ø{Figure(mesh.Diameter_mm)} s{Figure(mesh.Spacing_mm)}, cover {Figure(mesh.Cover_mm)} mm";

    /// <summary>
    /// Shows at most two decimals with a dot in any culture and drops trailing zeros. For example,
    /// 80 gives "80", 2.5 gives "2.5" and 3.456 gives "3.46".
    /// </summary>
    internal static string Figure(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
}
