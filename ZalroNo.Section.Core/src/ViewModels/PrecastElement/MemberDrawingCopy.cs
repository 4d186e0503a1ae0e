using System.Collections.Immutable;
using System.Globalization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.Member;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// What the member drawing shows, when that drawing is read off a stage's results instead of drawn off one case.
/// </summary>
public static class MemberDrawingCopy
{
    public const string Show = "Show";

    public const string Loads = "Loads";

    public const string Moment = "M";

    public const string Shear = "V";

    public const string Deflection = "δ";

    public const string CamberName = "camber";

    public const string Utilisation = "η";

    public const string UtilisationToggle = "η strip: the utilisation of each section along the slab";

    public const string MomentToggle = "Moment diagram";

    public const string ShearToggle = "Shear diagram";

    public const string AxialToggle = "Axial force diagram";

    public const string DeflectionToggle = "Deflection diagram";

    public const string LoadsToggle = "Loads on the slab";

    public const string NeedsAResult = "Drawn from a result, and this member has none.";

    public const string AtMost100 = "≤ 100";

    /// <summary>
    /// The narrow no-break space keeps the percent sign on the same line as the number.
    /// </summary>
    public const string Above100 = "> 100\u202F%";

    public const string CrackedKey = "cracked by the drawn stage";

    public const string NotSolvedKey = "not solved";

    public const string MomentAxis = "M, kNm";

    public const string ShearAxis = "V, kN";

    public const string AxialAxis = "N, kN";

    public const string DeflectionAxis = "δ, mm";

    public const string Elevation = "Member elevation, one cell per section";

    public const string SelfWeight = "Self-weight";

    public const string Support = "support";

    public const string EventSeparator = ", ";

    /// <summary>
    /// This reuses the η symbol, so changing Utilisation changes the strip's label too.
    /// </summary>
    public const string StripLabel = Utilisation;

    public const string EtaChartName = "Utilisation along the member, worst check per section";

    public const string EtaLegendName = "Utilisation key: under 85 %, 85 to 100 %, over 100 %";

    public const string MomentUnit = "kNm";

    public const string ShearUnit = "kN";

    public const string AxialUnit = "kN";

    public const string ShearResistance = "Shear resistance";

    public const string BendingResistance = "Bending resistance";

    public const string DeflectionUnit = "mm";

    public const string Key = "Key to the drawing";

    public const string OtherStage = "other stage";

    public const string MomentDemand = "$M_{Ed}$";

    public const string ShearDemand = "$V_{Ed}$";

    public const string MomentResistance = "$M_{Rd}$";

    public const string ShearResistanceSymbol = "$V_{Rd}$";

    public const string FireShearResistanceSymbol = "$V_{Rd,fi}$";

    public const string FireShearResistance = "Shear resistance in fire";

    public const string LoadsKey = "Loads";

    public const string LoadsToggleTip = "Show or hide the loads";

    public const string DeflectionTitle = "Deflection, mm";

    public const string UltimateEnvelope = "ULS envelope";

    public const string ServiceabilityEnvelope = "SLS envelope";

    public const string MomentQuantity = "$M$";

    public const string ShearQuantity = "$V$";

    public const string AxialQuantity = "$N$";

    public const string DeflectionQuantity = @"$\delta$";

    /// <summary>How many characters a bound's line may hold before its combination drops "G favourable".</summary>
    private const int BoundFits = 34;

    /// <summary>What the combination switch is under: M, V and δ, all of them, so a combination has to be chosen here.</summary>
    public const string CombinationSwitch = "Combination M, V and δ are drawn under";


    /// <summary>The switch's first lane: every load of the model, combined.</summary>
    public const string AllLoads = "All loads";

    /// <summary>Read after "All loads", in the switch and on the pin.</summary>
    public const string AllLoadsNote = "in the combination";

    /// <summary><c>One load alone, unfactored</c>: the group a single load's lane sits under.</summary>
    public const string OneLoadGroup = "One load alone, unfactored";

    /// <summary>
    /// This is a property, not a constant, because its text comes from ResultText; every member
    /// built on it is therefore a method or property.
    /// </summary>
    public static string QuasiPermanent => ResultText.QuasiPermanent;

    /// <summary>
    /// What the switch between the loads M and V are drawn for is titled.
    /// </summary>
    public const string LoadSwitch = "Loads M and V are drawn for";

    /// <summary>
    /// At transfer, η is read in that stage alone. Any later stage is reported as the worst from
    /// transfer up to the drawn one; unlike EtaScope, the last stage gets no wording of its own
    /// here.
    /// </summary>
    public static string UtilisationKey(Stage drawn) =>
        drawn == Stage.Transfer ? $"η per section in {ResultText.Stage(Stage.Transfer)}"
                                  : $"η per section, worst of {ResultText.Stage(Stage.Transfer)} to {ResultText.Stage(drawn)}";

    /// <summary>The η pin: the stage it is read in, or the stages it is the worst over.</summary>
    public static string EtaScope(Stage drawn) =>
        drawn == Stage.Transfer ? $"η in {ResultText.Stage(Stage.Transfer)}"
                                  : drawn == Stages.InOrder[^1] ? "η, worst of all stages"
                                  : $"η, worst of {ResultText.Stage(Stage.Transfer)} to {ResultText.Stage(drawn)}";

    /// <summary>
    /// Only the quasi-permanent name is flagged true; the stage clause and the separator are not.
    /// </summary>
    public static ImmutableArray<TextPart> Drawn(Stage drawn) =>
    [
        new($"Drawn at {ResultText.Stage(drawn)}", false),
        Separator,
        new(QuasiPermanent, true)
    ];

    public static string ReadingAt(double x_m, string reading) => $"{reading} at {PrecastElementCopy.Position(x_m)}";

    /// <summary>What the B form prints in its slot when there is no check to make an MRd.</summary>
    public static ImmutableArray<TextPart> RefusedCaption(string refusal) =>
    [
        new("refused", true),
        new(": ", false),
        new(char.ToUpperInvariant(refusal[0]) + refusal[1..], false)
    ];

    /// <summary>
    /// Only 1 takes the singular, so zero reads "0 loads in …".
    /// </summary>
    public static string LoadsIn(int count, Stage drawn) =>
        count == 1 ? $"1 load in {ResultText.Stage(drawn)}" : $"{count} loads in {ResultText.Stage(drawn)}";

    public static string MoreLoads(int hidden) => hidden == 1 ? "+1 more load ›" : $"+{hidden} more loads ›";

    /// <summary>
    /// Unlike LoadsIn, a count of zero reads "No load entered"; negative counts fall to the plural
    /// line.
    /// </summary>
    public static string LoadsBeforeRun(int entered, Stage drawn) => entered switch
    {
        0 => "No load entered",
        1 => $"1 load in {ResultText.Stage(drawn)}",
        _ => $"{entered} loads in {ResultText.Stage(drawn)}"
    };

    /// <summary>
    /// Invariant culture and two decimals, so 7.2 reads "span 7.20 m".
    /// </summary>
    public static string Span(double span_m) => FormattableString.Invariant($"span {span_m:0.00} m");

    /// <summary><c>{name} starts</c>, the label's first clause. Not a static word: the label reads off a changing load.</summary>
    public static string LoadStarts(string name) => $"{name} starts";

    /// <summary><c>{name} ends</c>, the label's second clause.</summary>
    public static string LoadEnds(string name) => $"{name} ends";

    /// <summary>
    /// Each text in LoadLegend starts with this tag, so change the two together. A category outside
    /// these six throws.
    /// </summary>
    public static string LoadTag(PrecastLoadCategory category) => category switch
    {
        PrecastLoadCategory.Permanent => "G",
        PrecastLoadCategory.Imposed => "Q",
        PrecastLoadCategory.Snow => "S",
        PrecastLoadCategory.Wind => "W",
        PrecastLoadCategory.Construction => "C",
        PrecastLoadCategory.Custom => "U",
        _ => throw new ArgumentOutOfRangeException(nameof(category))
    };

    public static string LoadLegend(PrecastLoadCategory category) => category switch
    {
        PrecastLoadCategory.Permanent => "G permanent",
        PrecastLoadCategory.Imposed => "Q imposed",
        PrecastLoadCategory.Snow => "S snow",
        PrecastLoadCategory.Wind => "W wind",
        PrecastLoadCategory.Construction => "C construction",
        PrecastLoadCategory.Custom => "U custom",
        _ => throw new ArgumentOutOfRangeException(nameof(category))
    };

    /// <summary>
    /// Only the figure is flagged true. For example, Imposed with "2.5" and "Office" reads "Q 2.5
    /// Office".
    /// </summary>
    public static ImmutableArray<TextPart> LoadLabel(string name, string figure, PrecastLoadCategory category) =>
    [
        new(LoadTag(category) + " ", false),
        new(figure, true),
        new(" " + name, false)
    ];

    /// <summary>
    /// The extent follows after EventSeparator's comma, which is why the lanes of the load note
    /// part on LaneSeparator instead.
    /// </summary>
    public static ImmutableArray<TextPart> LoadLabel(string name, string figure,
        PrecastLoadCategory category, double start_m, double end_m) =>
        [.. LoadLabel(name, figure, category), new(EventSeparator + PrecastElementCopy.Position(start_m, end_m), false)];

    public static ImmutableArray<TextPart> GoverningAt(string check, string eta, double x_m) =>
        Governing(ZoneAt(check, eta, x_m));

    public static ImmutableArray<TextPart> Governing(ImmutableArray<TextPart> zone) =>
        [new("governing, ", false), .. zone];

    public static ImmutableArray<TextPart> ZoneAt(string check, string eta, double x_m) =>
        [.. ZoneShort(check, eta), new(" at ", false), At(x_m)];

    public static ImmutableArray<TextPart> ZoneShort(string check, string eta) =>
        [new(check, false), new(" " + eta, true)];

    public static ImmutableArray<TextPart> EtaPeak(string check, string eta, double x_m) =>
        [.. ZoneShort(check, eta), new(" at ", false), At(x_m)];

    public static string EtaIn(Stage drawn) => "η in " + ResultText.Stage(drawn);

    public static string MomentTitle(PerMetreUnits units) => $"Bending moment, {units.MomentLabel}";

    public static string ShearTitle(PerMetreUnits units) => $"Shear force, {units.ForceLabel}";

    public static string AxialTitle(PerMetreUnits units) => $"Axial force, {units.ForceLabel}";

    public static string AxialIn(Stage drawn) => $"{ResultText.Stage(drawn)} prestress, same in every combination";

    /// <summary>
    /// What the two spans' diagrams react to.
    /// </summary>
    public static string DiagramsUnder => $"M, V and δ under the combination picked above them; δ stays under {QuasiPermanent} for an ultimate or fire one";

    /// <summary>A probe's reading: the section, then η of the worst check there.</summary>
    public static ImmutableArray<TextPart> Probe(double x_m, DesignCheckResult worst) => [At(x_m), Separator, new("η ", false), new(ResultText.Eta(worst), true)];

    /// <summary>A probe at a section no check reaches.</summary>
    public static ImmutableArray<TextPart> ProbeUnmeasured(double x_m) => [At(x_m), Separator, new("no check reaches this section", false)];

    public static ImmutableArray<TextPart> ProbeNotSolved(double x_m, Stage from) =>
        [At(x_m), Separator, new("not solved from " + ResultText.Stage(from), false)];

    private static TextPart At(double x_m) => new(PrecastElementCopy.Position(x_m), true);

    /// <summary>Which face a set of cracked sections sits on.</summary>
    public static string Face(CrackedFace face) => face switch
    {
        CrackedFace.Top => "Top",
        CrackedFace.Bottom => "Bottom",
        _ => throw new ArgumentOutOfRangeException(nameof(face))
    };

    /// <summary>An extreme's reading: its symbol, then the value with its unit and where it is.</summary>
    public static string Extreme(double value, string unit, double x_m, string symbol) =>
        Named(symbol, $"{Reading(value)} {unit} at {PrecastElementCopy.Position(x_m)}");

    public static string Peak(double value, string unit) => $"{Reading(value)} {unit}";

    public static string Cursor(double value, string unit, string symbol) => Named(symbol, Reading(value) + " " + unit);

    /// <summary>
    /// A null symbol leaves the reading on its own, with no leading space.
    /// </summary>
    private static string Named(string? symbol, string reading) => symbol is null ? reading : symbol + " " + reading;

    /// <summary>What a governing pin shows: the symbol, then where its peak is.</summary>
    public static string GoverningPeak(string symbolLatex, string atPosition) => "$" + symbolLatex + "$ " + atPosition;

    /// <summary>A demand's reading, with the equation that set it where there is one.</summary>
    public static string GoverningDemand(string value, CombinationEquationKey? equation, double x_m) =>
        equation is { } which
            ? $"{value}, {ResultText.Combination(which)} at {PrecastElementCopy.Position(x_m)}"
            : $"{value} at {PrecastElementCopy.Position(x_m)}";

    /// <summary><c>δ at 35 days, under qp</c>, or without the clause where the page already follows qp.</summary>
    public static string DeflectionKey(DeflectionAge age, bool followsTheHead) =>
        followsTheHead ? DeflectionAt(age) : $"{DeflectionAt(age)}, under {QuasiPermanent}";

    /// <summary>
    /// A DeflectionAge of any other kind throws.
    /// </summary>
    private static string DeflectionAt(DeflectionAge age) => age switch
    {
        DeflectionAge.Named named => "at " + NamedAges.Name(named.Age),
        DeflectionAge.EndOfStage => "at the stage's end",
        _ => throw new ArgumentOutOfRangeException(nameof(age))
    };

    /// <summary>The M and V chart's key: no count when one combination enveloped it, M, V and δ when it drew a deflection envelope.</summary>
    public static string Enveloped(CombinationEquationKey shown, int enveloped, bool withDeflection)
    {
        string quantities = withDeflection ? "M, V and δ" : "M and V";
        // A count of one drops the number and the envelope wording. With 4, the line reads "M and
        // V at each section: the largest of the 4 combinations of …".
        return enveloped == 1 ? quantities + " under " + ResultText.Combination(shown)
                              : $"{quantities} at each section: the largest of the {enveloped} combinations of {ResultText.Combination(shown)}";
    }

    /// <summary>Its chart's key: the one combination's line, or the envelope over what it holds.</summary>
    public static string Enveloped(ChartCombination shown, int enveloped, bool withDeflection) => shown switch
    {
        ChartCombination.Equation equation => Enveloped(equation.Key, enveloped, withDeflection),
        ChartCombination.UltimateEnvelope or ChartCombination.ServiceabilityEnvelope =>
            $"{(withDeflection ? "M, V and δ" : "M and V")} at each section: the largest and the smallest of the {enveloped} combinations",
        _ => throw new ArgumentOutOfRangeException(nameof(shown))
    };

    /// <summary>
    /// What a combination amounts to, long enough to tell it from every other one: its equation, then the earthquake
    /// it is the seismic state of, then the variable load leading it, then whether G acts favourably, then the ledge
    /// it stands on alone.
    /// </summary>
    public static string Under(MemberCombination combination, IReadOnlyDictionary<Guid, string> loadNames)
    {
        ArgumentNullException.ThrowIfNull(combination);
        ArgumentNullException.ThrowIfNull(loadNames);
        // A leading load is named only when it carries a positive factor and loadNames holds a
        // name for it. The factor may be under its own id, or, for a combination standing alone on
        // a ledge, under its half on that ledge's side. Any other set leading id reads ", no
        // variable load", and no leading id adds nothing.
        string leading = combination.LeadingLoadId is { } id && combination.Factors.Any(factor => factor.Factor > 0 && (factor.LoadId == id || (combination.Alone is { } ledge && factor.LoadId == LedgeAlone.HalfOf(id, ledge.Side)))) && loadNames.TryGetValue(id, out var name)
            ? EventSeparator + name + " leading"
            : combination.LeadingLoadId is null ? "" : ", no variable load";
        // Only ultimate combinations can read "G favourable", and only when some inferior factor
        // is above zero; an inferior factor of zero does not count.
        string favourable = combination.LimitState == LimitState.ULS && combination.Factors.Any(factor => factor.IsInferior && factor.Factor > 0) ? ", G favourable" : "";
        string onLedge = combination.Alone is { } aloneOnLedge ? EventSeparator + MemberCombinationNames.OnOneLedge(aloneOnLedge) : "";
        string seismic = combination.Shaken is { } seismicState ? EventSeparator + MemberCombinationNames.Shaken(seismicState) : "";
        // Each clause is empty where it does not apply, so a plain combination reads as its
        // equation alone. The order is the one the summary gives.
        return $"{ResultText.Combination(combination.Equation)}{seismic}{leading}{favourable}{onLedge}";
    }

    /// <summary>Which combination sets a bound, whether G acts favourably in it, and its full name.</summary>
    public static EnvelopeBy By(MemberCombination combination, IReadOnlyDictionary<Guid, string> loadNames)
    {
        ArgumentNullException.ThrowIfNull(combination);
        // This is the same rule as the favourable clause in Under, so a bound's flag and its full
        // name agree; keep the two in step. loadNames is checked inside Under.
        bool favourable = combination.LimitState == LimitState.ULS && combination.Factors.Any(factor => factor.IsInferior && factor.Factor > 0);
        return new(ResultText.Combination(combination.Equation), favourable, Under(combination, loadNames));
    }

    /// <summary>An envelope's reading at a section: both bounds with the combination that sets each, or one where they read alike.</summary>
    public static string EnvelopeReading(double x_m, EnvelopeAt at, string unit) =>
        Reading(at.Upper) != Reading(at.Lower)
            ? $"{PrecastElementCopy.Position(x_m)}\nmax {Reading(at.Upper)} {unit}, {at.UpperBy.Full}\nmin {Reading(at.Lower)} {unit}, {at.LowerBy.Full}"
            : ReadingAt(x_m, $"{Reading(at.Upper)} {unit}, {at.UpperBy.Full}");

    /// <summary>What a chart's hover says: the section, then its value, or the values left and right of a jump.</summary>
    public static EnvelopeHoverCard Card(string shown, double x_m, IReadOnlyList<double> values, string unit,
        string quantity, IReadOnlyList<string> events)
    {
        // The position row always comes first.
        List<EnvelopeHoverRow> rows = [Where(x_m, events)];
        // Exactly two values are read as the two sides of a jump and labelled left and right. Any
        // other count gives one row per value under the bare quantity, and an empty list leaves
        // only the position row.
        rows.AddRange(values.Count == 2
            ? new EnvelopeHoverRow[] { new(quantity + " left", Reading(values[0]), unit, ""), new(quantity + " right", Reading(values[1]), unit, "") }
            : values.Select(value => new EnvelopeHoverRow(quantity, Reading(value), unit, "")));
        return new(shown, rows);
    }

    /// <summary>What an enveloped M and V section's hover says, bound by bound; where both bounds read alike, one row holds them. Past <c>BoundFits</c> characters a bound's combination drops "G favourable".</summary>
    public static EnvelopeHoverCard EnvelopeCard(string shown, EnvelopeAt at, string unit, IReadOnlyList<string> events) =>
        Reading(at.Upper) != Reading(at.Lower)
            ? new(shown, [Where(at.X, events), Bound("max", at.Upper, unit, at.UpperBy), Bound("min", at.Lower, unit, at.LowerBy)])
            : new(shown, [Where(at.X, events), Bound("max, min", at.Upper, unit, at.UpperBy)]);

    /// <summary>What an η section's hover says: the section, then η of the check that sets it, flagged as failing above one or where nothing is measured.</summary>
    public static EnvelopeHoverCard EtaCard(double x_m, string check, string eta, RowUtilization utilization) =>
        new(check, [Where(x_m, Array.Empty<string>()), utilization is RowUtilization.Measured { Ratio: var ratio }
            ? new("η", Expr.FormatPercentFigure(ratio), "\u202F%".Trim(), "",
                ratio > 1 ? UtilizationBand.Fail : null)
            : new("η", eta, "", "", UtilizationBand.Fail)]);

    /// <summary>
    /// The load events at the section go in the last field, joined with EventSeparator; with no
    /// events the field is empty.
    /// </summary>
    private static EnvelopeHoverRow Where(double x_m, IReadOnlyList<string> events) =>
        new("$x$", Metres(x_m), "m", string.Join(EventSeparator, events));

    private static EnvelopeHoverRow Bound(string label, double value, string unit, EnvelopeBy by)
    {
        string full = by.Combination + ", G favourable";
        // The limit counts the whole bound line as it would read with the clause, with value, unit
        // and separators included. With "-123.4" in kNm, the prefix "-123.4 kNm, " is 12
        // characters and ", G favourable" is 14, so the combination's name may be at most 8
        // characters for the clause to stay.
        bool fits = $"{Reading(value)} {unit}, {full}".Length <= BoundFits;
        // Only the short combination name appears here, never the full name built by Under. The
        // clause is added only when G acts favourably and the line fits.
        return new(label, Reading(value), unit, by.Favourable && fits ? full : by.Combination);
    }

    /// <summary>The M and V charts' caption, read before their combination.</summary>
    public static string ChartsIn(Stage drawn) => $"M, V in {ResultText.Stage(drawn)} under";

    /// <summary>A single load's key: its characteristic value, unfactored.</summary>
    public static string OneLoadKey(string name) => $"{name} alone, characteristic value, unfactored. N and δ show under All loads.";

    /// <summary>A single load's pin.</summary>
    public static string OneLoadShown(string name) => name + ", characteristic";

    /// <summary>A load that does not act over the stage it is switched on in, and comes on in the next one.</summary>
    public static string ActsFrom(string name, Stage from, Stage drawn) =>
        $"{name} acts from {ResultText.Stage(from)} on, so nothing is drawn in {ResultText.Stage(drawn)}.";

    /// <summary>A load that has stopped acting by the stage it is switched on in.</summary>
    public static string ActsUntil(string name, Stage until, Stage drawn) =>
        $"{name} stops acting after {ResultText.Stage(until)}, so nothing is drawn in {ResultText.Stage(drawn)}.";

    /// <summary>
    /// Adding 0d turns a negative zero into positive zero, so a tick that rounds to zero prints "0"
    /// and never "-0". Rounding to six places first drops floating noise before the three-decimal
    /// format: 0.30000000000000004 prints "0.3", and 2.5 prints "2.5".
    /// </summary>
    public static string Tick(double value) => (Math.Round(value, 6) + 0d).ToString("0.###", CultureInfo.InvariantCulture);

    public static string Jump(string left, string right) => "left " + left + ", right " + right;

    /// <summary>
    /// The third section formats zero. .NET also applies it to a negative value that rounds to zero
    /// at one decimal, so -0.04 reads "0.0" rather than "-0.0", while -1.26 reads "-1.3". Invariant
    /// culture keeps the decimal point whatever the UI culture.
    /// </summary>
    public static string Reading(double value) => value.ToString("0.0;-0.0;0.0", CultureInfo.InvariantCulture);

    public static string Metres(double value_m) => value_m.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// Where the M / V load note's lanes part. A load's label holds <see cref="Separator"/>'s comma of its own, so a
    /// lane needs one that reads apart from it.
    /// </summary>
    public static readonly TextPart LaneSeparator = new("; ", false);

    /// <summary>
    /// Kept apart from LaneSeparator, since a load label already holds this comma.
    /// </summary>
    private static readonly TextPart Separator = new(", ", false);
}
