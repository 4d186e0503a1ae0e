/*
 * Builds the English text shown for loads on a precast element: field labels, validation messages,
 * short and long category names, value-and-unit strings, stage-window captions, and explanations
 * of where the self-weight, topping and joint-grout figures come from. It is a stateless static
 * class of constants and pure functions over domain types. Several switch expressions have no
 * discard arm, so a value they do not list throws SwitchExpressionException. Numbers are always
 * formatted with the invariant culture through small helpers that use different patterns. Source
 * explanations are first built as TextPart arrays that flag code-styled fragments, and Joined
 * flattens them into one plain string.
 */
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member;
using ZalroNo.Section.PrefabCatalog;
using System.Collections.Immutable;
using System.Globalization;
using static ZalroNo.Section.Core.PrecastElement.PrecastLoadCategory;
using static ZalroNo.Section.Core.PrecastElement.PrecastLoadShape;
using static ZalroNo.Section.Core.PrecastElement.SelfWeightOrigin;
using static ZalroNo.Section.Core.Projections.ResultText;
using StageWindow = ZalroNo.Section.Member.StageWindow;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public static class LoadCopy
{
    /// <summary>
    /// Fixed labels, headings and unit strings for the load editor and load table; the plain text
    /// is also reused inside the composed messages further down.
    /// </summary>
    public const string Loads = "Loads";
    public const string CategoryHeading = "cat.";
    public const string ValueHeading = "value";
    public const string PsiHeading = "ψ₀ ψ₁ ψ₂";
    public const string Kind = "Kind";
    public const string Category = "Category";
    public const string Subcategory = "Subcategory";
    public const string AddLoad = "Load";
    public const string NewLoad = "New load";
    public const string EditLoad = "Edit load";
    public const string Name = "Name";
    public const string Value = "Value";
    public const string AtStart = "at start";
    public const string AtEnd = "at end";
    public const string Along = "Along";
    public const string FullLength = "Full length";
    public const string Between = "Start to end";
    public const string AtX = "x";
    public const string OnTheTopFace = "Top face";
    /// <summary>
    /// Declared static readonly rather than const because it is built at run time from
    /// Environment.NewLine and a Clause(...) call.
    /// </summary>
    public static readonly string OnTheTopFaceHint =
        "near a support, only its shear force is reduced, by β = a_v/2d"
        + Environment.NewLine + Clause("6.2.2(6)");
    public const string Across = "Across";
    public const string FullWidth = "Full width";
    public const string Strip = "Strip";
    public const string OffsetFromCentreLine = "Offset from uncut centre line";
    public const string OffsetHint = "m (− left, + right)";
    public const string Width = "Width";
    public const string Metres = "m";
    public const string PickACategory = "Pick a category";
    public const string Add = "Add";
    public const string Apply = "Apply";
    public const string ActsFrom = "From";
    public const string ActsTo = "To";
    public const string Cancel = "Cancel";
    public const string Remove = "Remove";
    public const string NeedsAName = "Enter a name for the load.";
    public const string NeedsACategory = "Pick a category for the load.";
    public const string NeedsPsi = "Enter ψ₀, ψ₁ and ψ₂ for the typed category.";
    /// <summary>
    /// Uniform, line, point and ledge loads take one value, so the message names the load through
    /// Whose; a trapezoid has two values, so it asks for both ends.
    /// </summary>
    public static string NeedsAValue(LoadKind kind) => kind switch
    {
        LoadKind.Uniform or LoadKind.Line or LoadKind.Point or LoadKind.LedgeReaction => $"Enter the {Whose(kind)} value.",
        LoadKind.Trapezoid => "Enter the load's value at start and at end.",
    };
    /// <summary>
    /// Every kind except Point covers a start-to-end range; a point load sits at a single x.
    /// </summary>
    public static string NeedsAnExtent(LoadKind kind) => kind switch
    {
        LoadKind.Uniform or LoadKind.Trapezoid or LoadKind.Line or LoadKind.LedgeReaction => $"Enter the {Whose(kind)} start and end.",
        LoadKind.Point => "Enter the point load's x.",
    };
    /// <summary>
    /// Asks for whichever placement inputs are missing; uniform and trapezoid loads are placed as a
    /// strip, so they are named "strip's" here, not "load's".
    /// </summary>
    public static string NeedsAPlacement(LoadKind kind, bool needsOffset, bool needsWidth)
    {
        var whose = kind switch
        {
            LoadKind.Uniform or LoadKind.Trapezoid => "strip's",
            LoadKind.Line or LoadKind.Point or LoadKind.LedgeReaction => Whose(kind),
        };
        // With an offset needed, the width clause is added only when needsWidth is set; without an
        // offset, the message asks for the width alone.
        return needsOffset
            ? needsWidth ? $"Enter the {whose} offset from uncut centre line and its width."
                         : $"Enter the {whose} offset from uncut centre line."
            : $"Enter the {whose} width.";
    }

    /// <summary>
    /// Possessive noun used inside the messages above, e.g. LoadKind.Line gives "Enter the line
    /// load's value.".
    /// </summary>
    private static string Whose(LoadKind kind) => kind switch
    {
        LoadKind.Point => "point load's",
        LoadKind.Line => "line load's",
        LoadKind.LedgeReaction => "ledge reaction's",
        LoadKind.Uniform or LoadKind.Trapezoid => "load's",
    };

    public const string Uniform = "Uniform";
    public const string Trapezoid = "Trapezoid";
    public const string Line = "Line";
    public const string Point = "Point";
    public const string PerSquareMetre = "kN/m²";
    public const string PerMetre = "kN/m";
    public const string Kilonewtons = "kN";
    public const string Permanent = "G";
    public const string ImposedFamily = "Q";
    public const string SnowFamily = "S";
    public const string Construction = "Q·cons";
    public const string Custom = "Custom";
    public const string ConstructionName = "Construction load, ψ typed";
    public const string CustomName = "Custom, ψ typed";
    public const string Wind = "W";
    public const string LedgeReaction = "Ledge reaction";
    public const string LeftLedge = "Left ledge";
    public const string RightLedge = "Right ledge";
    public const string NeedsLedgeReaction = "Enter a reaction on at least one ledge.";
    public const string SlabSpan = "Slab span";
    public const string LeftSlabSpan = "Left slab span";
    public const string RightSlabSpan = "Right slab span";

    /// <summary>
    /// Joins the imposed family letter to the occupancy letter, e.g. CategoryB gives "Q·B".
    /// </summary>
    public static string Imposed(ImposedCategory occupancy) => ImposedFamily + "·" + Occupancy(occupancy);

    public static string Occupancy(ImposedCategory occupancy) => occupancy switch
    {
        ImposedCategory.CategoryA => "A",
        ImposedCategory.CategoryB => "B",
        ImposedCategory.CategoryC => "C",
        ImposedCategory.CategoryD => "D",
        ImposedCategory.CategoryE => "E",
        ImposedCategory.CategoryF => "F",
        ImposedCategory.CategoryG => "G",
        ImposedCategory.CategoryH => "H",
    };

    /// <summary>
    /// The three numbered zones get short codes; the other snow classes fall back to the
    /// LoadActionDisplay short name.
    /// </summary>
    public static string Zone(SnowClass zone) => zone switch
    {
        SnowClass.SnowZone1 => "1",
        SnowClass.SnowZone2 => "2",
        SnowClass.SnowZone3Plus => "3+",
        SnowClass.SnowAbove1000m or SnowClass.SnowBelow1000m or SnowClass.SnowNordic => LoadActionDisplay.SnowClassShortName(zone),
    };
    /// <summary>
    /// Ground-snow range text for the numbered zones; the other classes reuse the LoadActionDisplay
    /// short name, as Zone does.
    /// </summary>
    public static string GroundSnow(SnowClass zone) => zone switch
    {
        SnowClass.SnowZone1 => "1.0-1.5",
        SnowClass.SnowZone2 => "2.0-2.5",
        SnowClass.SnowZone3Plus => "3.0 and up",
        SnowClass.SnowAbove1000m or SnowClass.SnowBelow1000m or SnowClass.SnowNordic => LoadActionDisplay.SnowClassShortName(zone),
    };
    /// <summary>
    /// Numbered zones are prefixed with the snow family letter, so SnowZone3Plus gives "S·3+"; the
    /// other classes are shown by their short name alone.
    /// </summary>
    public static string Snow(SnowClass zone) => zone switch
    {
        SnowClass.SnowAbove1000m or SnowClass.SnowBelow1000m or SnowClass.SnowNordic => LoadActionDisplay.SnowClassShortName(zone),
        SnowClass.SnowZone1 or SnowClass.SnowZone2 or SnowClass.SnowZone3Plus => SnowFamily + "·" + Zone(zone),
    };

    /// <summary>
    /// Compact label used in table cells, e.g. Imposed with CategoryA gives "Q·A".
    /// </summary>
    public static string ShortName(PrecastLoadCategory category) => category switch
    {
        PrecastLoadCategory.Permanent => "G",
        PrecastLoadCategory.Imposed imposed => Imposed(imposed.Occupancy),
        PrecastLoadCategory.Snow snow => Snow(snow.Zone),
        PrecastLoadCategory.Wind => "W",
        PrecastLoadCategory.Construction => Construction,
        PrecastLoadCategory.Custom => Custom,
    };

    /// <summary>
    /// Long label for pickers, built from LoadActionDisplay names; the description is lower-cased
    /// at its first letter so it reads as part of one phrase.
    /// </summary>
    public static string CategoryName(PrecastLoadCategory category) => category switch
    {
        PrecastLoadCategory.Permanent => "Permanent",
        PrecastLoadCategory.Imposed imposed =>
            $"Imposed, {WithLowerInitial(LoadActionDisplay.ImposedCategoryShortName(imposed.Occupancy))}, {WithLowerInitial(LoadActionDisplay.ImposedCategoryDescription(imposed.Occupancy))}",
        PrecastLoadCategory.Snow snow =>
            $"{LoadActionDisplay.SnowClassDisplayName(snow.Zone)}, {WithLowerInitial(LoadActionDisplay.SnowClassDescription(snow.Zone))}",
        PrecastLoadCategory.Wind => LoadActionDisplay.DisplayName(new LoadAction.Wind()),
        PrecastLoadCategory.Construction => ConstructionName,
        PrecastLoadCategory.Custom => CustomName,
    };

    /// <summary>
    /// An empty string is returned unchanged, which keeps text[0] from throwing.
    /// </summary>
    private static string WithLowerInitial(string text) =>
        text.Length == 0 ? text : char.ToLowerInvariant(text[0]) + text[1..];

    /// <summary>
    /// Labelled form of the combination factors; "0.0#" keeps at least one decimal, so 1 gives
    /// "1.0", 0.5 gives "0.5" and 0.333 gives "0.33".
    /// </summary>
    public static string Psi(double psi0, double psi1, double psi2) =>
        string.Create(CultureInfo.InvariantCulture,
            $"ψ₀ {psi0:0.0#}, ψ₁ {psi1:0.0#}, ψ₂ {psi2:0.0#}");

    /// <summary>
    /// Bare numbers in the same format, spaced to sit under PsiHeading.
    /// </summary>
    public static string PsiColumns(double psi0, double psi1, double psi2) =>
        string.Create(CultureInfo.InvariantCulture, $"{psi0:0.0#} {psi1:0.0#} {psi2:0.0#}");

    public static string Acts(StageWindow window) => $"Acts {Span(window)}; drag its bar to change";

    /// <summary>
    /// A window that starts and ends on the same stage reads "X only"; otherwise it reads "X → Y".
    /// </summary>
    public static string Span(StageWindow window) => window.Start == window.End
        ? $"{ResultText.Stage(window.Start)} only"
        : $"{ResultText.Stage(window.Start)} → {ResultText.Stage(window.End)}";

    public static string FirstStage(string load) => $"{load}, first stage";
    public static string LastStage(string load) => $"{load}, last stage";
    public static string EditTheLoad(string load) => $"Edit {load}";
    /// <summary>
    /// Default name for the next load, one past the current count: a count of 3 gives "Load 4".
    /// </summary>
    public static string NextName(int count) => $"Load {count + 1}";

    /// <summary>
    /// Ledge loads list each side separately; every other shape is its figure plus its unit, e.g. a
    /// trapezoid from 2 to 3.5 gives "2 to 3.5 kN/m²".
    /// </summary>
    public static string ValueOf(PrecastLoadShape shape) => shape switch
    {
        LedgeLine load => string.Join(", ", LedgeValues(load)),
        _ => Figure(shape) + " " + Unit(shape),
    };

    /// <summary>
    /// Only nonzero sides are listed, so a left ledge of 12 with a right ledge of 0 gives "Left
    /// ledge 12 kN/m". When both sides are zero nothing is yielded and ValueOf returns an empty
    /// string.
    /// </summary>
    private static IEnumerable<string> LedgeValues(LedgeLine load)
    {
        if (load.LeftDownward_kNPerM != 0) yield return $"{LeftLedge} {Typed(load.LeftDownward_kNPerM)} {PerMetre}";
        if (load.RightDownward_kNPerM != 0) yield return $"{RightLedge} {Typed(load.RightDownward_kNPerM)} {PerMetre}";
    }

    /// <summary>
    /// Typed values drop trailing zeros. A ledge load's single figure is the sum of its two sides,
    /// e.g. 12 and 8 give "20".
    /// </summary>
    public static string Figure(PrecastLoadShape shape) => shape switch
    {
        PrecastLoadShape.Uniform uniform => Typed(uniform.Downward_kNPerM2),
        PrecastLoadShape.Trapezoid trapezoid => $"{Typed(trapezoid.StartDownward_kNPerM2)} to {Typed(trapezoid.EndDownward_kNPerM2)}",
        PrecastLoadShape.Line line => Typed(line.Downward_kNPerM),
        LedgeLine ledge => Typed(ledge.LeftDownward_kNPerM + ledge.RightDownward_kNPerM),
        PrecastLoadShape.Point point => Typed(point.Downward_kN),
    };

    public static string Unit(PrecastLoadShape shape) => shape switch
    {
        PrecastLoadShape.Uniform or PrecastLoadShape.Trapezoid => PerSquareMetre,
        PrecastLoadShape.Line or LedgeLine => PerMetre,
        PrecastLoadShape.Point => Kilonewtons,
    };

    /// <summary>
    /// Plain-text form of SelfWeightSourceParts, with non-breaking spaces turned into ordinary
    /// spaces by Joined.
    /// </summary>
    public static string SelfWeightSource(SelfWeightOrigin origin) => Joined(SelfWeightSourceParts(origin));

    /// <summary>
    /// Explains the self-weight source. A printed figure gives its published value and ",
    /// producer", a typed one gives "typed", and one from area gives "25 kN/m³ × area".
    /// </summary>
    public static ImmutableArray<TextPart> SelfWeightSourceParts(SelfWeightOrigin origin) => origin.Match(
        printed: printed => ImmutableArray.Create(Code(Published(printed.Figure)), Words(", producer")),
        typed: _ => ImmutableArray.Create(Words("typed")),
        fromArea: _ => ImmutableArray.Create(Code("25\u00A0kN/m\u00B3"), Words(" × area")));

    /// <summary>
    /// Returns null only when a printed figure also carries a jointed value. Every other origin
    /// explains why no joint concrete is included.
    /// </summary>
    public static string? SelfWeightNote(SelfWeightOrigin origin) => origin.Match<string?>(
        printed: printed => printed.Jointed is not null
            ? null
            : "The joint concrete is not included: the producer prints no grouted figure.",
        typed: _ => "No joint grout is added: a typed self-weight is the slab's whole weight in every stage.",
        fromArea: _ => "The joint concrete is not included: 25\u00A0kN/m\u00B3 × area is the slab alone.");

    /// <summary>
    /// Built once at type initialisation; the invariant culture keeps g as "9.81" in every locale.
    /// </summary>
    public static string SelfWeightActs { get; } =
        "The member's own weight, in every stage. A published mass becomes a weight at g = "
        + 9.81.ToString(CultureInfo.InvariantCulture) + " m/s².";

    public static string ToppingWeightActs { get; } =
        $"The topping's own weight, wet from {ResultText.Stage(Member.Stage.Erection)} on and hardened from {ResultText.Stage(Member.Stage.FinalShort)}. The slab carries it alone until the topping acts with it.";

    /// <summary>
    /// The topping's displayed figure is taken from its wet self-weight.
    /// </summary>
    public static string ToppingWeightFigure(Member.ToppingWeight weight) => SelfWeightFigure(weight.Wet);

    public static string ToppingWeightName(bool wet) => "Structural topping, " + (wet ? ToppingWet : ToppingHardened);

    /// <summary>
    /// The hardened value's spaces become non-breaking so figure and unit stay together in one code
    /// part. The trailing text gives the wet surplus, e.g. unit weights of 25 hardened and 26 wet
    /// give "+1 wet".
    /// </summary>
    public static ImmutableArray<TextPart> ToppingWeightSourceParts(Member.ToppingWeight weight, bool meshed) =>
        [
            Code(SelfWeightValue(weight.Hardened).Replace(" ", "\u00A0")),
            Words(" hardened from final short. "),
            Code(UnitWeight(weight.HardenedUnitWeight_kNPerM3) + "\u00A0kN/m\u00B3"),
            Words($"{(meshed ? " with mesh" : "")}, +{UnitWeight(weight.WetUnitWeight_kNPerM3 - weight.HardenedUnitWeight_kNPerM3)} {ToppingWet}"),
        ];
    /// <summary>
    /// "0.#" keeps at most one decimal, so 24 gives "24" and 25.5 gives "25.5".
    /// </summary>
    private static string UnitWeight(double kNPerM3) => kNPerM3.ToString("0.#", CultureInfo.InvariantCulture);

    /// <summary>
    /// Returns null when no parts apply: a typed origin, an area origin, or a printed one without a
    /// jointed figure.
    /// </summary>
    public static string? JointGroutSource(SelfWeightOrigin origin, SelfWeightAlong grout) =>
        JointGroutSourceParts(origin, grout) is var parts && !parts.IsEmpty ? Joined(parts) : null;

    /// <summary>
    /// For a printed origin with a jointed figure, the grout is shown as the grouted weight minus
    /// the bare weight, and a varying grout run adds the scaling note.
    /// </summary>
    public static ImmutableArray<TextPart> JointGroutSourceParts(SelfWeightOrigin origin, SelfWeightAlong grout) =>
        origin.Match(
            printed: printed => printed.Jointed is { } grouted
                ? [Code(Published(grouted)), Words(" grouted − "),
                   Code(Published(printed.Figure)), Words(" bare"),
                   .. OverACutRun(grout)]
                : [],
            typed: _ => ImmutableArray<TextPart>.Empty,
            fromArea: _ => ImmutableArray<TextPart>.Empty);

    /// <summary>
    /// Uniform grout needs no further note; a varying one notes that it is scaled with the cut
    /// section's area.
    /// </summary>
    private static ImmutableArray<TextPart> OverACutRun(SelfWeightAlong grout) => grout switch
    {
        SelfWeightAlong.Uniform => ImmutableArray<TextPart>.Empty,
        SelfWeightAlong.Varying => ImmutableArray.Create(Words(ScaledWithTheCutSectionsArea)),
    };

    public static string JointGroutActs { get; } =
        "The concrete in the joints between the slabs, from " + ResultText.Stage(Member.Stage.FinalShort) + " on";

    public const string SelfWeight = "Self-weight";
    public const string SelfWeightTypeOver = "own, kN/m";
    public const string JointConcreteNotIncluded = "The joint concrete is not included";
    public const string JointGrout = "Joint grout";
    public const string ToppingWeight = "Structural topping";
    public const string ToppingWet = "wet";
    public const string ToppingHardened = "hardened";
    public const string ScaledWithTheCutSectionsArea = ", scaled with the cut section's area";
    public const string InAll = "kN in all";
    public const string SelfWeightUntilRun = "The self-weight comes from the run: it shows once the member runs.";

    /// <summary>
    /// TextPart wraps a fragment and flags whether it is shown in code style.
    /// </summary>
    private static TextPart Words(string text) => new(text, IsCode: false);
    private static TextPart Code(string text) => new(text, IsCode: true);
    /// <summary>
    /// Concatenates the fragments in order and turns non-breaking spaces into plain spaces for
    /// plain-text use.
    /// </summary>
    private static string Joined(ImmutableArray<TextPart> parts) =>
        string.Concat(parts.Select(part => part.Text)).Replace('\u00A0', ' ');

    /// <summary>
    /// A mass figure keeps at most one decimal in kg/m², e.g. 350 gives "350 kg/m²"; a weight
    /// figure always shows two decimals in kN/m².
    /// </summary>
    private static string Published(PublishedPerSquareMetre figure) => figure.Match(
        inKilograms: mass => mass.PerSquareMetre_kg.ToString("0.#", CultureInfo.InvariantCulture) + "\u00A0kg/m²",
        inKilonewtons: weight => Figure(weight.PerSquareMetre_kN) + "\u00A0kN/m²");

    /// <summary>The heaviest metre of a varying member.</summary>
    public static string SelfWeightFigure(SelfWeightAlong selfWeight) => selfWeight switch
    {
        SelfWeightAlong.Uniform uniform => Figure(uniform.Downward_kNPerM),
        SelfWeightAlong.Varying varying => Figure(varying.Runs.Max(run => run.Downward_kNPerM)),
    };

    /// <summary>
    /// A varying member also states its total, e.g. "kN/m, 42.00 kN in all".
    /// </summary>
    public static string SelfWeightUnit(SelfWeightAlong selfWeight) => selfWeight switch
    {
        SelfWeightAlong.Uniform => PerMetre,
        SelfWeightAlong.Varying varying => PerMetre + ", " + Figure(varying.Total_kN) + " " + InAll,
    };

    /// <summary>Figure and unit, joined.</summary>
    public static string SelfWeightValue(SelfWeightAlong selfWeight) =>
        SelfWeightFigure(selfWeight) + " " + SelfWeightUnit(selfWeight);

    /// <summary>
    /// Used for computed weights: always two decimals, so 3 gives "3.00".
    /// </summary>
    private static string Figure(double value) => value.ToString("0.00", CultureInfo.InvariantCulture);
    /// <summary>
    /// Used for values the user typed: up to two decimals with trailing zeros dropped, so 3 gives
    /// "3" and 1.234 gives "1.23".
    /// </summary>
    private static string Typed(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
}
