/*
 * Holds one catalogue's prestressing-strand alternatives and their strand patterns, read from and
 * written to a JSON file. FromJson deserializes with camel-case, case-insensitive names and then
 * runs Validate, so no ladder leaves it unchecked. ToJson also runs Validate before it writes the
 * same shape by hand with fixed indentation. Validate walks each alternative and its patterns and
 * throws StrandLadderException at the first inconsistency it meets. BySymbol and Everything rely
 * on the uniqueness that Validate enforces.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
///   One catalogue's prestressing strand, by alternative and by how the strands are arranged.
/// </summary>
/// <remarks>
///   The file is checked against itself when it is read: a strand needs a size, a stated grade must be one of
///   EN 1992-1-1 Table 4.8's, a tensioning force is published for all of an alternative's patterns or for none,
///   and a published total area must follow from the strand count.
/// </remarks>
public sealed record ProfileStrandLadder
{
    /// <summary>
    /// Shared by every FromJson call. The camel-case policy matches the names ToJson writes, and
    /// RespectNullableAnnotations makes a JSON null in a non-nullable reference property fail the
    /// read.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
                                                                {
                                                                    PropertyNamingPolicy
                                                                        = JsonNamingPolicy.CamelCase,
                                                                    PropertyNameCaseInsensitive = true,
                                                                    RespectNullableAnnotations  = true
                                                                };

    private readonly string                             source;
    private readonly string                             sourceSha256;
    private readonly double?                            releaseStrength;
    private readonly string                             premisesStatedBy;
    private readonly ImmutableArray<StrandAlternative>  alternatives;

    public required string Source                                                 { get => source;
                                                                                    init => source = value; }

    /// <summary>
    ///   Lower-case hex digest of the source document.
    /// </summary>
    public required string SourceSha256                                           { get => sourceSha256;
                                                                                    init => sourceSha256 = value; }

    /// <summary>
    ///   MPa, or <c>null</c> where the producer has published no release strength.
    /// </summary>
    public required double?                                                       ReleaseStrength_MPa
                                                                                  { get => releaseStrength;
                                                                                    init => releaseStrength = value; }

    /// <summary>
    ///   What the release strength rests on, for the whole table.
    /// </summary>
    public required string                    PremisesStatedBy { get => premisesStatedBy;
                                                                 init => premisesStatedBy = value; }

    public required ImmutableArray<StrandAlternative>                             Alternatives
                                                                                  { get => alternatives;
                                                                                    init => alternatives = value; }

    /// <summary>
    /// String == is an ordinal, case-sensitive match. Validate's uniqueness check leaves at most
    /// one hit, and when none matches the result is the default of StrandAlternative.
    /// </summary>
    public StrandAlternative BySymbol(string symbol) => this.Alternatives.FirstOrDefault(a => a.Symbol == symbol);

    /// <summary>
    ///   Every pattern the producer publishes, with the alternative it belongs to.
    /// </summary>
    public IEnumerable<(StrandAlternative Alternative, StrandPattern Pattern)> Everything =>
        this.Alternatives.SelectMany(a => a.Patterns.Select(p => (a, p)));

    /// <summary>
    ///   Checks the ladder against itself and throws rather than returning a verdict: a file that disagrees with
    ///   itself is a transcription defect.
    /// </summary>
    public void Validate()
    {
        // For each alternative the checks run in order and stop at the first failure, so a call
        // reports only one defect; a ladder with no alternatives passes.
        foreach (StrandAlternative alternative in this.Alternatives)
        {
            // Both diameter and area per strand must be strictly positive; a zero in either fails
            // here.
            if (alternative.AreaPerStrand_mm2 <= 0 || alternative.Diameter_mm <= 0)
            {
                throw new StrandLadderException($"{this.Source}: the {Describe(alternative)} strand has no size "
                                                + $"(Ø{alternative.Diameter_mm} mm, {alternative.AreaPerStrand_mm2} mm²).");
            }

            string? grade = alternative.PublishedGrade;

            // A null grade skips this check; a stated grade must match the Name of some Grades
            // entry exactly, including case.
            if (grade is not null && DesignCodes.Eurocode2.EC2PrestressingSteel.Grades.All(g => g.Name != grade))
            {
                throw new StrandLadderException($"{this.Source}: {Describe(alternative)} states grade '{grade}', "
                                                + "which is not one of EN 1992-1-1 Table 4.8's. Store the Table 4.8 name "
                                                + "the producer's designation is - Evvera's Y1860S7 is Y1860S - and keep "
                                                + "their own wording in the standard field.");
            }

            // Counts over the whole list, so each symbol must appear exactly once; the cost grows
            // with the square of the number of alternatives.
            if (this.Alternatives.Count(a => a.Symbol == alternative.Symbol) != 1)
            {
                throw new StrandLadderException($"{this.Source}: {alternative.Symbol} names more than one strand "
                                                + "alternative.");
            }

            // A force is published for every pattern of an alternative or for none of them.
            bool any = alternative.Patterns.Any(p => p.ForcePerStrand_kN is not null);

            // Passes when every pattern has a force or none does; an alternative with no patterns
            // also passes.
            if (any && alternative.Patterns.Any(p => p.ForcePerStrand_kN is null))
            {
                throw new StrandLadderException($"{this.Source}: {Describe(alternative)} publishes a tensioning force "
                                                + "for some of its patterns and none for the others. A producer prints "
                                                + "the force against the whole alternative or against every rung of "
                                                + "it, so a half-published one is a transcription that lost a figure "
                                                + "- and there is no line the strip could write about it that would "
                                                + "not overclaim for the rungs stating nothing.");
            }

            foreach (StrandPattern pattern in alternative.Patterns)
            {
                // Positions come in coordinate pairs: six numbers give three strands, while an
                // empty list or an odd count such as five fails.
                if (pattern.Positions_mm.Length is 0 || pattern.Positions_mm.Length % 2 is not 0)
                {
                    throw new StrandLadderException($"{this.Source}: pattern {pattern.Name} has "
                                                    + $"{pattern.Positions_mm.Length} coordinates, "
                                                    + "which is not a whole number of strand positions.");
                }

                // Pattern names need only be unique within their own alternative, so the same name
                // may appear under another one.
                if (alternative.Patterns.Count(p => p.Name == pattern.Name) != 1)
                {
                    throw new StrandLadderException($"{this.Source}: {Describe(alternative)} publishes {pattern.Name} "
                                                    + "more than once.");
                }

                // A pattern that states no force holds null; zero or less is a defect.
                if (pattern.ForcePerStrand_kN is double force && force <= 0)
                {
                    throw new StrandLadderException($"{this.Source}: pattern {pattern.Name} states a tensioning force "
                                                    + $"of {force} kN. A pattern the producer publishes no force for states "
                                                    + "null, which is a different thing from a force of zero and stays "
                                                    + "different all the way to the engineer.");
                }

                if (pattern.PublishedTotalArea_mm2 is double published)
                {
                    // TotalAreaFrom's figure is compared with the As printed on the drawing; a
                    // pattern with no published total area skips this check.
                    double implied = pattern.TotalAreaFrom(alternative);

                    // The tolerance is an absolute 1e-6 mm²: 372 against 372.0000001 passes, while
                    // 372 against 371 fails.
                    if (Math.Abs(implied - published) > 1e-6)
                    {
                        throw new StrandLadderException($"{this.Source}: pattern {pattern.Name} draws {pattern.StrandCount} "
                                                        + $"strands of {alternative.AreaPerStrand_mm2} mm² ({implied} mm²), but the "
                                                        + $"drawing prints As={published} mm² against it. One of the two readings is "
                                                        + "wrong - read the drawing before changing either.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// ?? binds looser than +, so the fallback is the whole concatenation. An unnamed alternative
    /// of diameter 12.5 therefore reads "Ø12.5 mm", with the number in invariant culture.
    /// </summary>
    private static string Describe(StrandAlternative alternative) => alternative.Name
                                                                     ?? "Ø" + alternative.Diameter_mm.ToString(CultureInfo
                                                                            .InvariantCulture)
                                                                     + " mm";

    public static ProfileStrandLadder FromJson(string json)
    {
        // A file holding only the JSON literal null deserializes to null and is reported as empty.
        // Malformed JSON or a missing required property makes the serializer throw JsonException
        // instead.
        var ladder = JsonSerializer.Deserialize<ProfileStrandLadder>(json, JsonOptions)
                     ?? throw new StrandLadderException("The strand ladder file is empty.");

        // Validation runs before the ladder is returned, so callers never receive an unchecked
        // ladder.
        ladder.Validate();

        return ladder;
    }

    /// <summary>
    ///   Written by hand rather than serialised, so that the file can be read and compared by a person.
    /// </summary>
    public string ToJson()
    {
        // Validating first means a ladder built in code that disagrees with itself is never
        // written, so any file written here passes the same check FromJson runs.
        this.Validate();

        var sb = new StringBuilder();

        sb.Append("{\n");
        // Quote escapes through the serializer, so quotes, backslashes and control characters in
        // the text still give valid JSON.
        sb.Append($"  \"source\": {Quote(this.Source)},\n");
        sb.Append($"  \"sourceSha256\": {Quote(this.SourceSha256)},\n");
        // A null release strength is written as the JSON literal null, not as zero.
        sb.Append($"  \"releaseStrength_MPa\": {Number(this.ReleaseStrength_MPa)},\n");
        sb.Append($"  \"premisesStatedBy\": {Quote(this.PremisesStatedBy)},\n");
        sb.Append("  \"alternatives\": [");
        sb.Append(string.Join(",", this.Alternatives.Select(AlternativeJson)));
        // Each entry begins with its own newline, so the closing bracket gets its own indented
        // line only when there are entries; an empty list is written as [].
        sb.Append(this.Alternatives.IsEmpty ? "]\n" : "\n  ]\n");
        sb.Append("}\n");

        return sb.ToString();
    }

    private static string AlternativeJson(StrandAlternative alternative)
    {
        // Each pattern goes on one line inside its alternative, with keys spelled as the
        // camel-case policy reads them; a null force or area is written as null.
        string patterns = string.Join(",",
                                      alternative.Patterns.Select(p => "\n        {\"name\": " + Quote(p.Name)
                                                                       + ", \"forcePerStrand_kN\": "
                                                                       + Number(p.ForcePerStrand_kN)
                                                                       + ", \"publishedTotalArea_mm2\": "
                                                                       + Number(p.PublishedTotalArea_mm2)
                                                                       + ", \"positions_mm\": ["
                                                                       + string.Join(", ",
                                                                                     p.Positions_mm.Select(Number))
                                                                       + "]}"));

        // Name and PublishedGrade may be null, and Quote then writes them as JSON null; the flag
        // is written as a bare true or false.
        return "\n    {\n      \"name\": " + Quote(alternative.Name) + ",\n      \"symbol\": "
               + Quote(alternative.Symbol) + ",\n      \"diameter_mm\": " + Number(alternative.Diameter_mm)
               + ",\n      \"areaPerStrand_mm2\": " + Number(alternative.AreaPerStrand_mm2) + ",\n      \"standard\": "
               + Quote(alternative.Standard) + ",\n      \"publishedGrade\": " + Quote(alternative.PublishedGrade)
               + ",\n      \"theDrawingSpellsOutTheStrand\": "
               + (alternative.TheDrawingSpellsOutTheStrand ? "true" : "false") + ",\n      \"patterns\": [" + patterns
               + (alternative.Patterns.IsEmpty ? "" : "\n      ") + "]\n    }";
    }

    /// <summary>
    ///   The shortest string that reads back to the same value.
    /// </summary>
    private static string Number(double value) => value.ToString("R", CultureInfo.InvariantCulture);

    /// <summary>
    /// For a value, uses the "R" overload, giving the shortest invariant-culture text that parses
    /// back to the same double; for no value, writes null.
    /// </summary>
    private static string Number(double? value) => value is double number ? Number(number) : "null";

    /// <summary>
    /// Serialising a string gives it quoted and escaped, and a null string gives the literal null.
    /// </summary>
    private static string Quote(string value) => JsonSerializer.Serialize(value);
}

/// <summary>A strand ladder that failed its own check - a transcription defect, never a design one.</summary>
public sealed class StrandLadderException(string message) : Exception(message);
