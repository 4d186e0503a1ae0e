/*
 * Returns one disposable that holds both subscriptions, so disposing it stops both updates
 * together.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.ViewModels.Visualization;
using ZalroNo.Section.WPF.Controls;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// One-way style sync from a viewport view model's dimension style
/// (DimensionStrokeThickness / InverseZoomLevel) to dimension controls'
/// dependency properties (StrokeThickness / InverseScale).
/// </summary>
internal static class DimensionControlScale
{
    public static IDisposable BindAll(this SectionViewportViewModel viewport,
        params DimensionLineControl[] controls)
    {
        ArgumentNullException.ThrowIfNull(viewport);
        ArgumentNullException.ThrowIfNull(controls);

        var cd = new CompositeDisposable();

        // WhenAnyValue emits the current value when subscribed, so the controls get their
        // thickness at once, not only on the next change.
        viewport.WhenAnyValue(v => v.DimensionStrokeThickness)
            .Subscribe(thickness =>
            {
                // Every control in the array gets the same value. An empty array makes each update
                // do nothing.
                foreach (var c in controls)
                    c.StrokeThickness = thickness;
            })
            .DisposeWith(cd);

        viewport.WhenAnyValue(v => v.InverseZoomLevel)
            .Subscribe(inverseScale =>
            {
                foreach (var c in controls)
                    c.InverseScale = inverseScale;
            })
            .DisposeWith(cd);

        // The caller owns this object and should dispose it when the controls leave the view,
        // which releases their references.
        return cd;
    }
}
