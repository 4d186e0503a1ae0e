/*
 * Proposes fix levers for one check row of a state; the progress sink and the stop are both
 * nullable.
 */
using System;
using System.Threading.Tasks;

using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services.FixLevers;

public interface IFixLeverService {
    Task<FixLeverRun> ProposeFixLeversAsync(
        ApplicationState state,
        DesignCheckType row,
        IProgress<LeverTrial>? verified,
        EngineerStop? stop);
}
