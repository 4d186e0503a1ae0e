using System;

using ZalroNo.Section.Core.State;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

public interface IStrandRungAppraiser {
    /// <summary>How many runs the picker's own pass keeps at a go.</summary>
    int ConcurrentRuns { get; }

    /// <summary>
    /// Each rung is appraised as a stream. ConcurrentRuns limits how many the picker runs together.
    /// </summary>
    IObservable<RungStanding> Appraise(OfferedRung rung);

    /// <summary>
    /// Null where no premises are awaited for this profile and pattern.
    /// </summary>
    AwaitedPremises? Awaited(HollowCoreProfile profile, StrandPatternRef pattern);

    RungPremises Own { get; }
}
