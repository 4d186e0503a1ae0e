using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Serialization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The data the results spreadsheets read: one <see cref="ResultsReadRow"/> per design check, plus the run's
/// <see cref="RunVerification"/>.
/// </summary>
public sealed record ResultsReadSet
{
    /// <summary>The checks, in the run's order.</summary>
    public required ImmutableList<ResultsReadRow> Rows { get; init; }

    /// <summary>The design verification verdict of the run.</summary>
    public required RunVerification Verdict { get; init; }

    /// <summary>
    /// ImmutableList has reference equality, so the generated record equality would call two equal
    /// sets unequal. Rows are compared item by item instead.
    /// </summary>
    public bool Equals(ResultsReadSet? other)
        => other is not null && Verdict == other.Verdict && Rows.SequenceEqual(other.Rows);

    /// <summary>
    /// Only the verdict and the row count are hashed. Equal sets always share both, so the hash
    /// stays consistent with Equals.
    /// </summary>
    public override int GetHashCode()
        => HashCode.Combine(Verdict, Rows.Count);
}

/// <summary>
/// One design check of a <see cref="ResultsReadSet"/>, identified by its <see cref="DesignCheckType"/>. Equality is by value.
/// </summary>
public sealed record ResultsReadRow
{
    /// <summary>The engine's check type.</summary>
    public required DesignCheckType CheckType { get; init; }

    /// <summary>Whether the design code activated this check.</summary>
    public required bool IsActivated { get; init; }

    /// <summary>The check's status.</summary>
    public required DesignCheckStatus Status { get; init; }

    /// <summary>The utilization in percent, or <c>null</c> when there is none.</summary>
    [JsonNumberHandling(JsonNumberHandling.AllowNamedFloatingPointLiterals)]
    public double? UtilizationPercent { get; init; }

    /// <summary>The headline value as display text ("2145.0 kN"), or <c>null</c>.</summary>
    public string? HeadlineValue { get; init; }

    /// <summary>The governing combination's name as display text.</summary>
    public required string GoverningLoadCase { get; init; }

    /// <summary>A summary of the section faces, or <c>null</c>.</summary>
    public string? FaceSummary { get; init; }
}

/// <summary>
/// Tolerant serializer for <see cref="ResultsReadSet"/>: a payload the record shape no longer reads comes back null
/// instead of throwing.
/// </summary>
internal sealed class ToleratedResultsReadSet : JsonConverter<ResultsReadSet>
{
    public override ResultsReadSet? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The whole value is read first, so the reader has moved past it even when deserializing
        // fails and null is returned.
        var element = JsonElement.ParseValue(ref reader);

        try
        {
            // Only JsonException is absorbed; any other failure still throws.
            return element.Deserialize<ResultsReadSet>(options);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public override void Write(Utf8JsonWriter writer, ResultsReadSet value, JsonSerializerOptions options)
        => JsonSerializer.Serialize(writer, value, options);
}
