using System;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The transient UI state of the design page (the disclosed panel and the
/// "show every proposal" projection).
/// </summary>
public sealed record DesignPageUiState
{
    /// <summary>
    /// Shared default with no panel open and only the selected proposal's design shown. Because the
    /// record is immutable, Toggling and with-expressions return new instances and leave this one
    /// untouched.
    /// </summary>
    public static DesignPageUiState Empty { get; } = new();

    /// <summary>
    /// The id of the currently disclosed panel, or <see langword="null"/> when
    /// all panels are collapsed.
    /// </summary>
    public Guid? OpenProposal { get; init; }

    /// <summary>
    /// Whether every proposal's design is displayed at once; otherwise only the
    /// selected proposal's design is shown.
    /// </summary>
    public bool ShowsEveryProposal { get; init; }

    /// <summary>
    /// Discloses <paramref name="proposal"/>, or collapses it when it was
    /// already the open panel.
    /// </summary>
    public DesignPageUiState Toggling(Guid proposal) =>
        this with { OpenProposal = OpenProposal == proposal ? null : proposal };
}
