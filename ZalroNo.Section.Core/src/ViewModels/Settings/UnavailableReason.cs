namespace ZalroNo.Section.Core.ViewModels.Settings;

/// <summary>
/// Why an option cannot be picked: a short badge drawn beside it and the
/// phrase read out in its place.
/// </summary>
public sealed record UnavailableReason
{
    /// <summary>
    /// The private constructor makes NotBuiltYet the only instance. Record equality compares Badge
    /// and Spoken.
    /// </summary>
    private UnavailableReason(string badge, string spoken)
    {
        Badge = badge;
        Spoken = spoken;
    }

    public string Badge { get; }

    public string Spoken { get; }

    public static readonly UnavailableReason NotBuiltYet = new UnavailableReason("SOON", "not built yet");
}
