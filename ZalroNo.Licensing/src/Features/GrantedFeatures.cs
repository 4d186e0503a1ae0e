namespace ZalroNo.Licensing.Features;

using ZalroNo.Licensing.Trial;
using ZalroNo.Licensing.Wire;

/// <summary>
/// What the signed-in identity still grants, as far as this machine last heard it.
/// </summary>
/// <remarks>
/// <para>
/// <b>Lost means the route is down, never revoked.</b> <see cref="Cached"/> is a snapshot of the
/// last answer, read back whenever the route cannot be reached.
/// </para>
/// <para>
/// <b>Bound to the machine that wrote it.</b> A copy carried to another machine reads back as
/// nothing at all.
/// </para>
/// </remarks>
public sealed class GrantedFeatures
{
    /// <summary>
    /// Passed with the fingerprint to MachineBoundJson on every load and save. The channel file
    /// uses a different value.
    /// </summary>
    private const string Purpose = "ZalroNo.Licensing.FeatureGrants";

    private readonly IFeatureGrantRoute _route;
    private readonly string _product;
    private readonly string _identity;
    private readonly IMachineFingerprint _fingerprint;
    private readonly string _path;

    /// <summary>A set of what is granted, kept at <see cref="DefaultPath"/>.</summary>
    /// <param name="route">The grant route to ask.</param>
    /// <param name="product">Which product is asking, and the product keying the cached answer on disk.</param>
    /// <param name="identity">
    /// The email the user signed in with. Without it there is no question to ask, and the cached
    /// answer stays whatever it stays.
    /// </param>
    /// <param name="fingerprint">The machine the fingerprint is taken from.</param>
    /// <param name="path">Where the answer is kept. <c>null</c> to take <see cref="DefaultPath"/>.</param>
    public GrantedFeatures(
        IFeatureGrantRoute route, string product, string identity, IMachineFingerprint fingerprint,
        string? path = null)
    {
        _route = route;
        _product = product;
        _identity = identity;
        _fingerprint = fingerprint;
        // Each product gets its own file by default, so two products never read each other's
        // grant.
        _path = path ?? DefaultPath(_product);
    }

    /// <summary>Where the grant is kept unless the caller says otherwise, keyed per product.</summary>
    /// <param name="product">Which product the cached answer belongs to.</param>
    public static string DefaultPath(string product) => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalroNo",
        "Licensing",
        $"features-{product.Trim().ToLowerInvariant()}.bin");

    /// <summary>What the last answer said, or an empty set before one has been heard.</summary>
    /// <remarks>
    /// Read locally and nothing else, so this never waits on a route: unreadable bytes and an
    /// answer left by another machine both read back as an empty set.
    /// </remarks>
    public IReadOnlySet<string>? Cached =>
        Names(MachineBoundJson.Load<Answer>(_path, Purpose, _fingerprint.Current)?.Features);

    /// <summary>A licence server's answer, as it is kept on disk.</summary>
    internal sealed record Answer(IReadOnlyList<string> Features);

    /// <summary>
    /// Asks the server, keeps the answer on <see cref="Cached"/>, and gives back whatever is
    /// current afterward.
    /// </summary>
    /// <remarks>
    /// A route that is down answers with the cached set.
    /// </remarks>
    /// <param name="cancellationToken">Cancels the wait on the server.</param>
    public async Task<IReadOnlySet<string>?> RefreshAsync(CancellationToken cancellationToken) =>
        await AskAsync(cancellationToken).ConfigureAwait(false) ?? Cached;

    /// <summary>Ask for the grant, or decide there is nothing to ask on yet.</summary>
    /// <remarks>Returns null when there is no identity to ask with or the server is unreachable.</remarks>
    public async Task<IReadOnlySet<string>?> AskAsync(CancellationToken cancellationToken)
    {
        // A blank identity sends no request. RefreshAsync then falls back to whatever is cached.
        if (string.IsNullOrWhiteSpace(_identity))
        {
            return null;
        }

        try
        {
            // Only the request sees the trimmed identity. The stored field keeps its original
            // spacing.
            FeatureGrantsResponse answer = await _route
                .GetFeatureGrantsAsync(new FeatureGrantsRequest(_identity.Trim(), _product), cancellationToken)
                .ConfigureAwait(false);

            // The raw list is saved and trimming happens on every read. If saving throws, the
            // catch below returns null and RefreshAsync falls back to the older cached set.
            MachineBoundJson.Save(_path, Purpose, _fingerprint.Current, new Answer(answer.Features));

            // Lookups against this set ignore case and surrounding spaces.
            return Names(answer.Features);
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            // Only reached when cancellation was not requested. A cancelled call throws to the
            // caller instead of falling back to the cache.
            return null;
        }
    }

    /// <summary>The answer as the set the gates ask about.</summary>
    /// <remarks>
    /// Trimmed before it is kept: this set is looked up against names a component sends, so a
    /// stray space must not turn a grant into a withhold.
    /// </remarks>
    private static IReadOnlySet<string> Names(IReadOnlyList<string>? features) =>
        (features ?? Array.Empty<string>()).Select(feature => feature.Trim())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
}
