using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using ZalroNo.Section.Core.Visualization.StrainForce;
using ZalroNo.Section.WPF.Controls.StatusPatterns;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// The strain-force surface's textual states: while the diagram awaits input its overlay says what it waits for;
/// a withheld diagram shows the banner with the reason; a drawn diagram shows neither.
/// </summary>
internal static class StrainForceSurfaceBinder
{
    public static IDisposable Bind(IObservable<StrainForceDiagramState> state, FrameworkElement awaitingOverlay,
        ChartEmptyStatePanel awaiting, StatusBanner withheld) =>
        state.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(s =>
        {
            awaitingOverlay.Visibility = (s is StrainForceDiagramState.AwaitingInput).ToVisibility();
            withheld.Visibility = (s is StrainForceDiagramState.Withheld).ToVisibility();
            switch (s)
            {
                case StrainForceDiagramState.AwaitingInput input:
                    awaiting.Heading = input.Reason;
                    break;
                case StrainForceDiagramState.Withheld w:
                    withheld.Message = w.Explanation;
                    break;
            }
        });
}
