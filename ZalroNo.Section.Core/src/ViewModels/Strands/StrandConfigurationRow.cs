namespace ZalroNo.Section.Core.ViewModels.Strands;

using System.Collections.Immutable;
using ZalroNo.Section.Core;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;

/// <summary>
/// One row of the strand-configuration list — everything the screen and the capture path need
/// about a single pattern, already worked out.
/// </summary>
/// <param name="Pattern">The pattern this row is about.</param>
/// <param name="Fit">
/// Where each of the pattern's tendons lands, and the ones that fall outside the section. Held
/// rather than the displayable strands so that the capture path never resolves the pattern a
/// second time and cannot disagree with what the row shows.
/// </param>
/// <param name="Section">The section those tendons were laid onto.</param>
/// <param name="Source">Whether the pattern is saved against the job or arrives with a drawing.</param>
public sealed record StrandConfigurationRow(
    SavedStrandPattern Pattern,
    StrandConfigurationFit Fit,
    GeometryState Section,
    StrandConfigurationSource Source)
{
    /// <summary>Identity — a pattern's name can be changed, the id cannot.</summary>
    public Guid Id => this.Pattern.Id;

    public string Name => this.Pattern.Name;

    public bool IsSaved => this.Source is StrandConfigurationSource.Saved;

    /// <summary>
    /// Captions of the tendons that came with the pattern and could not be drawn — empty for a
    /// pattern made on this job, which never names a borrowed tendon.
    /// </summary>
    public ImmutableArray<StrandRowUnread> Unread =>
        this.Source is StrandConfigurationSource.Incoming incoming ? incoming.Unread : [];

    /// <summary>
    /// What the pattern is and where it would go, as reported — nominal with the section it was
    /// made on for a saved one, what the job supplied for one with a drawing.
    /// </summary>
    public string Detail => this.Source switch
    {
        StrandConfigurationSource.Saved => StrandConfigurationCopy.Detail(this.Fit.Total, this.Pattern.SavedFromSection),
        StrandConfigurationSource.Incoming _ => StrandConfigurationCopy.IncomingDetail(this.Fit.Total),
    };

    /// <summary>
    /// Why tendons fall outside the section, when they do. Null when every one is placed and
    /// nothing is missing. A pattern or an arrangement the section cannot accommodate at all
    /// takes priority over its unread entries.
    /// </summary>
    public string? FitNote =>
        new[]
        {
            this.Fit.WholeRefusal is not null
                ? StrandConfigurationCopy.RefusedCount(this.Fit.Total)
                : this.Fit.RefusedCount > 0
                    ? StrandConfigurationCopy.RefusedCount(this.Fit.RefusedCount)
                    : null,
            this.Unread.IsEmpty
                ? null
                : StrandConfigurationCopy.UnreadCount(this.Unread.Length, this.Source is StrandConfigurationSource.Incoming incoming && incoming.AreCircles),
        }
            .OfType<string>()
            .ToList() is [_, ..] notes
                ? string.Join(", ", notes)
                : null;

    /// <summary>The tendons that found a home.</summary>
    public IReadOnlyList<StrandDisplayData> Strands => this.Fit.Fitting;

    /// <summary>
    /// The tendons that fall outside the section — the ones <see cref="FitNote"/> says were refused.
    /// Drawn off to the side rather than at the section, so they cannot be mistaken for an
    /// absence instead of a refusal. Empty for a job without a section on it.
    /// </summary>
    public IReadOnlyList<BarDisplayData> Refused => this.Fit.Refused;

    public override string ToString() => this.Name;
};
