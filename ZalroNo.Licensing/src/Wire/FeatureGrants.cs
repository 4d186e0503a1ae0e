namespace ZalroNo.Licensing.Wire;

/// <summary>Ask the licensing service whether an owned Bundle's feature flags still apply to this machine (docs/03-wire-protocol.md).</summary>
public sealed record FeatureGrantsRequest(string Identity, string Product);

/// <summary>
/// The names of feature flags an owned Bundle still grants on this machine. A flag the Bundle granted earlier but that is absent now has
/// been retired — its grantor stopped the Bundle bundling it and the new build has not yet reached this machine — so the claiming
/// product must stop reporting it as licensed.
/// </summary>
public sealed record FeatureGrantsResponse(IReadOnlyList<string> Features);
