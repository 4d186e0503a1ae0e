namespace ZalroNo.Section.DomainObjects.LoadCases;

/// <summary>
/// The defaulted <see cref="LoadAction"/> for an action's kind or type code: the payload a new load of that kind
/// starts with under a national annex (imposed loads start as category A, snow in the annex's first snow class,
/// a custom action with zero combination factors).
/// </summary>
public static class LoadActionDefaults
{
    /// <summary>The kind of an action (its origin without its payload).</summary>
    public static LoadActionKind KindOf(LoadAction action) =>
        action.Match(
            _ => LoadActionKind.Permanent,
            _ => LoadActionKind.Accidental,
            _ => LoadActionKind.Imposed,
            _ => LoadActionKind.Snow,
            _ => LoadActionKind.Wind,
            _ => LoadActionKind.Temperature,
            _ => LoadActionKind.Custom);

    /// <summary>The action a new load of <paramref name="kind"/> starts as under the national annex <paramref name="nationalAnnexCode"/>.</summary>
    public static LoadAction DefaultFor(LoadActionKind kind, string nationalAnnexCode) => kind switch
    {
        LoadActionKind.Permanent => new LoadAction.Permanent(),
        LoadActionKind.Accidental => new LoadAction.Accidental(),
        LoadActionKind.Imposed => new LoadAction.Imposed(ImposedCategory.CategoryA),
        LoadActionKind.Snow => new LoadAction.Snow(SnowClassPicker.DefaultFor(nationalAnnexCode)),
        LoadActionKind.Wind => new LoadAction.Wind(),
        LoadActionKind.Temperature => new LoadAction.Temperature(),
        LoadActionKind.Custom => new LoadAction.Custom(0, 0, 0),
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null),
    };

    /// <summary>
    /// The action for a load type code (G, Q, W, S, T or A; case-insensitive) under the national annex
    /// <paramref name="nationalAnnexCode"/>: G permanent, Q imposed, W wind, S snow, T temperature, A accidental.
    /// </summary>
    public static LoadAction FromTypeCode(string typeCode, string nationalAnnexCode) =>
        DefaultFor(typeCode.Trim().ToUpperInvariant() switch
        {
            "G" => LoadActionKind.Permanent,
            "Q" => LoadActionKind.Imposed,
            "W" => LoadActionKind.Wind,
            "S" => LoadActionKind.Snow,
            "T" => LoadActionKind.Temperature,
            "A" => LoadActionKind.Accidental,
            _ => throw new ArgumentException($"Unknown load type code '{typeCode}'.", nameof(typeCode)),
        }, nationalAnnexCode);
}
