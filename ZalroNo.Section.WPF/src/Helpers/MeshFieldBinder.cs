/*
 * Wires the mesh tab's controls to the visualization view model's mesh field. One-way bindings
 * push bands, legend, titles and message text into the view. Subscriptions on the mesh field set
 * visibility, opacity and the excluded-concrete fill from its values, and the shading commands are
 * bound to both the main and overflow toggles. Every binding and subscription joins the caller's
 * CompositeDisposable, so disposing it detaches the whole tab.
 */
using System.Reactive.Disposables;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Section.WPF.Views.Visualization;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Binds the Mesh tab to <see cref="SectionVisualizationViewModel"/>:
/// the banded contour fill, the qualitative legend, the overflow toggles,
/// ghosting and the non-structural message.
/// </summary>
/// <remarks>
/// Declarative WhenAnyValue/OneWayBind wiring only. The two mesh-edge toggles
/// go through <c>RefusedEditBinding</c>, and only they do.
/// </remarks>
internal static class MeshFieldBinder
{
    /// <summary>
    /// Opacity of the band items while the field is ghosted; full opacity is restored when ghosting
    /// ends.
    /// </summary>
    private const double GhostOpacity = 0.45;

    public static void Bind(
        CompositeDisposable d,
        MeshTabView view,
        SectionVisualizationViewModel host)
    {
        MeshFieldViewModel mesh = host.MeshField;

        // The contour for the case's action, one band per item.
        view.OneWayBind(host, x => x.MeshField.Bands, v => v.MeshFieldBandsItems.ItemsSource)
            .DisposeWith(d);

        // The mesh's hairline thickness travels with the bands' items.
        view.OneWayBind(host, x => x.Viewport.MeshEdgeStrokeThickness, v => v.MeshFieldBandsItems.Tag)
            .DisposeWith(d);

        // The toolbar toggle and the overflow check box both bind to the same ShowMeshEdges
        // through RefusedEditBinding rather than a plain two-way bind, and the edge path's
        // visibility follows that value through the subscription below.
        RefusedEditBinding.Bind(view, host, x => x.MeshField.ShowMeshEdges, v => v.MeshShowEdgesToggle.IsChecked)
            .DisposeWith(d);
        RefusedEditBinding.Bind(view, host, x => x.MeshField.ShowMeshEdges, v => v.MeshOverflowShowEdgesCheck.IsChecked)
            .DisposeWith(d);
        mesh.WhenAnyValue(x => x.ShowMeshEdges)
            .Subscribe(show => view.MeshEdgesPath.Visibility = show.ToVisibility())
            .DisposeWith(d);

        view.OneWayBind(host, x => x.MeshField.LegendRows, v => v.MeshFieldLegendItems.ItemsSource)
            .DisposeWith(d);
        view.OneWayBind(host, x => x.MeshField.Title, v => v.MeshFieldTitleText.Text)
            .DisposeWith(d);
        view.OneWayBind(host, x => x.MeshField.MinimumLabel, v => v.MeshFieldMinimumText.Text)
            .DisposeWith(d);
        view.OneWayBind(host, x => x.MeshField.BasisNote, v => v.MeshFieldBasisText.Text)
            .DisposeWith(d);
        // The legend card shows only for a non-null list with at least one row, so null or empty
        // hides it.
        mesh.WhenAnyValue(x => x.LegendRows)
            .Subscribe(rows => view.MeshFieldLegendCard.Visibility = (rows is { Count: > 0 }).ToVisibility())
            .DisposeWith(d);

        view.OneWayBind(host, x => x.MeshField.Message, v => v.MeshFieldMessageText.Text)
            .DisposeWith(d);
        // A null or empty message hides the card.
        mesh.WhenAnyValue(x => x.Message)
            .Subscribe(message => view.MeshFieldMessageCard.Visibility = (!string.IsNullOrEmpty(message)).ToVisibility())
            .DisposeWith(d);

        mesh.WhenAnyValue(x => x.IsGhosted)
            .Subscribe(ghosted => view.MeshFieldBandsItems.Opacity = ghosted ? GhostOpacity : 1.0)
            .DisposeWith(d);

        // Structurally excluded concrete in its own token while bands are shown.
        mesh.WhenAnyValue(x => x.Bands)
            .Subscribe(bands =>
            {
                // SetResourceReference keeps the fill a dynamic resource lookup, so it follows
                // theme changes; with at least one band the excluded-concrete brush is used, and
                // with null or no bands the plain section fill.
                view.MeshFillPath.SetResourceReference(
                    System.Windows.Shapes.Shape.FillProperty,
                    bands is { Count: > 0 } ? "MeshExcludedConcreteBrush" : "SectionFillBrush");
            })
            .DisposeWith(d);

        // Checked state comes only from the view model: clicking a toggle runs the command bound
        // below, which is what changes IsShadingStress or IsShadingStrain, and the overflow
        // toggles mirror the same two flags.
        view.OneWayBind(host, x => x.MeshField.IsShadingStress, v => v.MeshShadeStressToggle.IsChecked)
            .DisposeWith(d);
        view.OneWayBind(host, x => x.MeshField.IsShadingStrain, v => v.MeshShadeStrainToggle.IsChecked)
            .DisposeWith(d);
        view.OneWayBind(host, x => x.MeshField.IsShadingStress, v => v.MeshOverflowShadeStressToggle.IsChecked)
            .DisposeWith(d);
        view.OneWayBind(host, x => x.MeshField.IsShadingStrain, v => v.MeshOverflowShadeStrainToggle.IsChecked)
            .DisposeWith(d);

        view.BindCommand(host, x => x.MeshField.ToggleStress, v => v.MeshShadeStressToggle)
            .DisposeWith(d);
        view.BindCommand(host, x => x.MeshField.ToggleStrain, v => v.MeshShadeStrainToggle)
            .DisposeWith(d);
        view.BindCommand(host, x => x.MeshField.ToggleStress, v => v.MeshOverflowShadeStressToggle)
            .DisposeWith(d);
        view.BindCommand(host, x => x.MeshField.ToggleStrain, v => v.MeshOverflowShadeStrainToggle)
            .DisposeWith(d);

        // Only the two main toggles are hidden when shading is unsupported; the overflow toggles
        // keep their visibility.
        mesh.WhenAnyValue(x => x.SupportsShading)
            .Subscribe(supported =>
            {
                view.MeshShadeStressToggle.Visibility = supported.ToVisibility();
                view.MeshShadeStrainToggle.Visibility = supported.ToVisibility();
            })
            .DisposeWith(d);
    }
}
