using System;
using System.Collections.Immutable;
using System.Linq;

using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;

using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public sealed partial class MemberTabViewModel : PrecastTabViewModel, IDisposable, IStrandRowEdits, IStrandPatternHost, IBuildsAhead
{
    /// <summary>The releases the member can choose.</summary>
    private static readonly ImmutableArray<StrandRelease> OfferedReleases =
    [
        StrandRelease.Transfer
      , StrandRelease.Girder
      , StrandRelease.Deck
    ];

    /// <summary>The fire classes the gauge offers, each with no beam exposure set.</summary>
    private static readonly ImmutableArray<ZalroNo.Section.Core.PrecastElement.PrecastFire.Classed>
        OfferedFires =
        [
            .. FireClass.All.Select(fireClass =>
                new ZalroNo.Section.Core.PrecastElement.PrecastFire.Classed(fireClass, null))
        ];

    /// <summary>
    /// The cement input's text. The Reactive attribute has the source generator write this partial
    /// property's body, so setting it sends a change notice to the view. Whether the cement class
    /// was stated is held separately in CementClassNotStated.
    /// </summary>
    [Reactive]
    public partial string Cement { get; set; }

    /// <summary>
    /// The concrete input's text. Its body also comes from the source generator, so every set sends
    /// a change notice. A grade that was not stated is flagged separately by
    /// ConcreteGradeNotStated.
    /// </summary>
    [Reactive]
    public partial string Concrete { get; set; }

    /// <summary>Whether the concrete grade was not stated.</summary>
    [Reactive]
    public partial bool ConcreteGradeNotStated { get; set; }

    /// <summary>The card's title line — the member's designation.</summary>
    [Reactive]
    public partial string CardTitle { get; set; }

    /// <summary>The body of the read-out card — one line per quantity.</summary>
    [Reactive]
    public partial ImmutableArray<string> CardLines { get; set; }

    /// <summary>The <see cref="MemberVerdictSurface"/> the card shows.</summary>
    [Reactive]
    public partial MemberVerdictSurface Standing { get; set; }

    /// <summary>The note beside the cement class.</summary>
    [Reactive]
    public partial string CementClassNote { get; set; }

    /// <summary>Whether the cement-class notation should say <i>not stated</i>.</summary>
    [Reactive]
    public partial bool CementClassNotStated { get; set; }

    /// <summary>The parts of the release readout.</summary>
    [Reactive]
    public partial ImmutableArray<TextPart> ReleaseChipParts { get; set; }

    /// <summary>The caption beneath the release notation.</summary>
    [Reactive]
    public partial string TransferNote { get; set; }

    /// <summary>The free-edges input's text.</summary>
    [Reactive]
    public partial string FreeEdges { get; set; }

    /// <summary>The note against the free-edges chip.</summary>
    [Reactive]
    public partial string FreeEdgesNote { get; set; }

    /// <summary>Whether the free-edges notation should say <i>not stated</i>.</summary>
    [Reactive]
    public partial bool FreeEdgesNotStated { get; set; }

    /// <summary>The free-edges options.</summary>
    [Reactive]
    public partial ImmutableArray<FreeEdgesOption> FreeEdgesOptions { get; set; }

    /// <summary>The fire-class gauge's text.</summary>
    [Reactive]
    public partial string Fire { get; set; }

    /// <summary>Whether the gauge holds a fire class.</summary>
    [Reactive]
    public partial bool IsFireCode { get; set; }

    /// <summary>The fire-class chooser's rows.</summary>
    [Reactive]
    public partial ImmutableArray<FireOption> FireClassOptions { get; set; }

    /// <summary>The exposure gauge's text.</summary>
    [Reactive]
    public partial string Exposure { get; set; }

    /// <summary>The note on the maximum permitted crack width for the member's exposure class.</summary>
    [Reactive]
    public partial string MaxCrackWidthNote { get; set; }

    /// <summary>The exposure classes the chooser offers.</summary>
    [Reactive]
    public partial ImmutableArray<ExposureClassOption> ExposureClassOptions { get; set; }

    /// <summary>The cement classes the chooser offers.</summary>
    [Reactive]
    public partial ImmutableArray<CementClassOption> CementClasses { get; set; }

    /// <summary>The releases the chooser offers.</summary>
    [Reactive]
    public partial ImmutableArray<StrandReleaseOption> Releases { get; set; }

    /// <summary>The sources the creep can be counted from.</summary>
    [Reactive]
    public partial ImmutableArray<CreepCountedFromOption> CreepCountedFromOptions { get; set; }

    /// <summary>The count-from note.</summary>
    [Reactive]
    public partial string CreepCountedFromNote { get; set; }

    /// <summary>Whether transfer is set by strength rather than by age.</summary>
    [Reactive]
    public partial bool IsTransferByStrength { get; set; }

    /// <summary>The transfer-age refusal caption.</summary>
    [Reactive]
    public partial string TransferAgeRefusal { get; set; }

    /// <summary>The transfer bases offered.</summary>
    [Reactive]
    public partial ImmutableArray<TransferBasisOption> TransferBases { get; set; }

    /// <summary>The transfer strength reading.</summary>
    [Reactive]
    public partial string TransferStrengthReading { get; set; }

    /// <summary>The strength growth chart at transfer.</summary>
    [Reactive]
    public partial ChartSpec TransferStrengthGrowth { get; set; }

    /// <summary>The refusals the profile engine found.</summary>
    [Reactive]
    public partial ImmutableArray<MemberProfileRefusal> Refusals { get; set; }

    /// <summary>Whether the prestress profile was refused.</summary>
    [Reactive]
    public partial bool IsRefused { get; set; }

    /// <summary>The profile refusal's notation.</summary>
    [Reactive]
    public partial string ProfileRefusal { get; set; }

    /// <summary>The reasons for the refusals.</summary>
    [Reactive]
    public partial ImmutableArray<string> RefusalReasons { get; set; }

    /// <summary>The refusal report's text.</summary>
    [Reactive]
    public partial string RefusalMessage { get; set; }

    /// <summary>Whether two strand positions are the same.</summary>
    internal static bool SamePosition((double X, double Y) one, (double X, double Y) other) =>
        OwnStrandLayout.SamePosition(one.X, one.Y, other.X, other.Y);

    /// <summary>A strand position with its debonded lengths.</summary>
    private readonly record struct OwnStrandEdit(double X, double Y, DebondedLengths Debonded = default);
}
