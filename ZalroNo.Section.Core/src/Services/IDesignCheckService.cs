using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Only CalculateAllChecksAsync runs the checks; every other member works from a run already made.
/// Turn checks on or off through ReapplyActivation, which avoids a full recalculation.
/// </summary>
public interface IDesignCheckService {
    /// <summary>Runs every design check for the given inputs.</summary>
    Task<DesignCheckRun> CalculateAllChecksAsync(DesignCheckSnapshot inputs, CancellationToken ct);

    /// <summary>The figures for one check, read straight off the run.</summary>
    DesignCheckDetails BuildCheckDetails(DesignCheckRun results, DesignCheckType checkType);

    /// <summary>
    /// Produces the check details for the selected load case from the <paramref name="run"/>'s
    /// captured results rather than starting from scratch.
    /// </summary>
    Task<DesignCheckDetails> BuildCaseDetailsAsync(DesignCheckRun run, DesignCheckType checkType, Guid loadCaseId, CancellationToken ct);

    /// <summary>Applies the given deactivated checks to the run without re-running it.</summary>
    DesignCheckRun ReapplyActivation(DesignCheckRun run, ImmutableSortedSet<DesignCheckType> deactivatedChecks);
}
