using System.Text.Json.Serialization;


namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// One version of a design standard's material tables - the publication a building is checked against,
/// when the standard is reprinted with the same reference and different values.
/// </summary>
public record MaterialLibrary
{
    /// <summary>The library's stable identifier, e.g. <c>EN-1993-2017-05-18</c>.</summary>
    public required string Id { get; init; }

    /// <summary>The specification version name.</summary>
    public required string Name { get; init; }

    /// <summary>A human-readable description of the library.</summary>
    public required string Description { get; init; }

    /// <summary>Structured source pointer for provenance/export rows.</summary>
    public string? Reference { get; init; }

    /// <summary>The period the library is in force; omitted from the JSON when not recorded.</summary>
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public InForcePeriod? InForce { get; init; }

    /// <summary>Civil jurisdiction: CN, EU, US-OH, …</summary>
    public required string Region { get; init; }

    /// <summary>Document-family publisher. The JSON field is spelled <c>flagCode</c>.</summary>
    [JsonPropertyName("flagCode")]
    public required StandardFlag Flag { get; init; }

    /// <summary>True for every library the environment ships.</summary>
    public required bool IsBuiltIn { get; init; }

    /// <summary>Whether a later version replaces this one.</summary>
    public bool IsSuperseded { get; init; }

    /// <summary>The library's position in ordered listings.</summary>
    public int SortOrder { get; init; }

    /// <summary>A copy of this library.</summary>
    public MaterialLibrary Document() => new(this);

    /// <summary>The version name, followed by the source pointer where one is recorded.</summary>
    public string Citation() => Reference is null ? Name : Name + " " + Reference;
}
