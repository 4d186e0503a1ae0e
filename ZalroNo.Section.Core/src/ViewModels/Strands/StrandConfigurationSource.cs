namespace ZalroNo.Section.Core.ViewModels.Strands;

using System.Collections.Immutable;

/// <summary>
/// Where the strand configuration is read from — the catalogue's saved patterns, or a file a scan has read.
/// </summary>
public abstract record StrandConfigurationSource
{
    /// <summary>
    /// The private constructor limits subclasses to the two nested records, so a source is always
    /// either Saved or Incoming.
    /// </summary>
    private StrandConfigurationSource()
    {
    }

    /// <summary>The catalogue's, saved.</summary>
    public sealed record Saved : StrandConfigurationSource;

    /// <summary>A file, as a scan has read it.</summary>
    /// <param name="Unread">Everything the scan could not read, in source order.</param>
    /// <param name="AreCircles">Whether every bar reads as a circle.</param>
    public sealed record Incoming(ImmutableArray<StrandRowUnread> Unread, bool AreCircles) : StrandConfigurationSource;
}
