using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;

using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>The status a three-dimensional surface holds while it does not present a solved capacity.</summary>
public enum AnalysisStatus {
    /// <summary>A response has been requested and not yet delivered; any body the surface holds is the last solved one.</summary>
    Calculating,

    /// <summary>The body below is the answer for the section as drawn.</summary>
    UpToDate,

    /// <summary>No bar and no strand: a load acts on a section with nothing to resist it, so there is no capacity to present.</summary>
    NothingToAnalyse,

    /// <summary>The drawing's outline does not close, so no polygon can be read off it.</summary>
    SectionCannotBeBuilt,

    /// <summary>
    /// Nothing is being calculated and the design checks have not been
    /// computed for the section as it now stands, so a surface that derives
    /// its body from the check results has nothing to present.
    /// </summary>
    ChecksNotComputed,
}
