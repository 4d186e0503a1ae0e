using System;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>One material quantity, as the code took it and where the code took the number from.</summary>
/// <typeparam name="T">The quantity - <see cref="UnitsNet.Pressure"/>, <see cref="UnitsNet.SpecificMass"/>.</typeparam>
/// <param name="Value">The quantity the resolver consumed.</param>
/// <param name="Source">The authority the number came from - see <see cref="MaterialValueSource"/>.</param>
/// <param name="Reference">
/// The standard that states the value, where it is not the resolving code itself, or left unstated so
/// <see cref="CitedIn"/> substitutes the resolving code's own reference.
/// </param>
public sealed record MaterialValue<T>(T Value, MaterialValueSource Source, string? Reference = null)
{
    /// <summary>The document the value is cited from; <paramref name="codeReference"/> where the value names none.</summary>
    public string CitedIn(string codeReference) =>
        Source is MaterialValueSource.Published or MaterialValueSource.PublishedMinimum
            ? Reference ?? throw new InvalidOperationException(
                $"A value published in another standard has to name the document it is stated in.")
            : Reference ?? codeReference;

    /// <summary>
    /// IsABound is computed from Source on every read, so it stays out of the JSON rather than
    /// being stored beside Source.
    /// </summary>
    [JsonIgnore]
    public bool IsABound => Source is MaterialValueSource.UserSupplied or MaterialValueSource.Published;
}
