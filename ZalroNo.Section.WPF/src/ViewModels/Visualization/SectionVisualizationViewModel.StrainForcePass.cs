/*
 * Produces the strain/force diagram pass outcomes as observables. Settled emits one ready-made
 * state with no capacity. SettledTask runs a solver on the task pool and turns any exception into
 * a logged withheld state, so the sequence yields a pass instead of an error. StrainForcePass is a
 * closed pair: keep the current state, or settle on a new one.
 */
using System;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Visualization.StrainForce;
using ZalroNo.UI;
using ReactiveUI;
using Serilog;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

public partial class SectionVisualizationViewModel : ReactiveObject, IDisposable, INotifyDisposed
{
    /// <summary>
    /// Shared withheld state with fixed wording for a cracked section whose Stage II diagram was
    /// not computed.
    /// </summary>
    private static readonly StrainForceDiagramState CrackedDiagramNotComputed =
        new StrainForceDiagramState.Withheld(
            "This section cracks, but its cracked (Stage II) strain and force diagram "
            + "could not be computed for this load case. The crack-width check still "
            + "warns and the ULS result is unaffected.");

    private static IObservable<StrainForcePass> Settled(StrainForceDiagramState state)
        => Observable.Return<StrainForcePass>(new StrainForcePass.Settled(state, null));

    /// <summary>
    /// The Catch handler logs the failure and swaps the error for a settled withheld state with a
    /// null capacity.
    /// </summary>
    private static IObservable<StrainForcePass> SettledTask(Func<StrainForcePass> solve)
        => Observable.Start(solve, RxSchedulers.TaskpoolScheduler)
            .Catch<StrainForcePass, Exception>(
                ex =>
                {
                    Log.Warning(ex, "Strain/force diagram analysis failed");
                    return Settled(new StrainForceDiagramState.Withheld(
                        "The strain and force diagram could not be computed for this load case."));
                });

    /// <summary>
    ///     Outcome of one strain/force diagram pass: either hold the current
    ///     state, or settle on a new state and capacity.
    /// </summary>
    private abstract record StrainForcePass
    {
        /// <summary>
        /// A private constructor lets only the nested Hold and Settled records derive.
        /// </summary>
        private StrainForcePass()
        {
        }

        public sealed record Hold : StrainForcePass;

        /// <summary>
        /// Capacity is null when settled through the Settled helper.
        /// </summary>
        public sealed record Settled(
            StrainForceDiagramState State,
            Interaction3DPoint? Capacity) : StrainForcePass;
    }
}
