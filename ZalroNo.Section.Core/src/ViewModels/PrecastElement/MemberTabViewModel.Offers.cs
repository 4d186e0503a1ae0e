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
        StrandRelease.NotStated
      , StrandRelease.Gradual
      , StrandRelease.Sudden
    ];

    /// <summary>The fire classes the gauge offers, each with no beam exposure set.</summary>
    private static readonly ImmutableArray<ZalroNo.Section.Core.PrecastElement.PrecastFire.Classed>
        OfferedFires =
        [
            .. FireClass.All.Select(fireClass =>
                new ZalroNo.Section.Core.PrecastElement.PrecastFire.Classed(fireClass, null))
        ];

    // The card, cement, concrete, fire, exposure, transfer and refusal properties are declared as [Reactive] fields
    // in MemberTabViewModel.cs and MemberTabViewModel.Constructor.cs.

    /// <summary>Whether two strand positions are the same.</summary>
    internal static bool SamePosition((double X, double Y) one, (double X, double Y) other) =>
        OwnStrandLayout.SamePosition(one.X, one.Y, other.X, other.Y);

    /// <summary>A strand position with its debonded lengths.</summary>
    private readonly record struct OwnStrandEdit(double X, double Y, DebondedLengths Debonded = default);
}
