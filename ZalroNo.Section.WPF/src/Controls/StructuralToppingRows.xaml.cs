using System.Windows;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// The cast-in-situ topping rows: the "Cast in-situ" toggle with the thickness, casting age,
/// days-before-it-acts, grade and interface roughness inputs it reveals, the "links across the
/// interface" row and the topping's mesh row. The consuming page may hand in an under-cast
/// toggle through <see cref="UnderCastToggle"/>, which is shown beside the "Cast in-situ" toggle.
/// </summary>
public partial class StructuralToppingRows : ReactiveUserControl<IStructuralToppingEditor>
{

    public StructuralToppingRows()
    {
        // Creates the named elements that the activation block and the UnderCastToggle callback
        // write into.
        InitializeComponent();

        // Bindings live only while the control is active; deactivation disposes them all, so a
        // later activation binds afresh without stacking subscriptions.
        this.WhenActivated(disposables =>
        {
            // The inputs panel (thickness, grade, roughness) shows while the layer is cast.
            this.WhenAnyValue(x => x.ViewModel!.IsCast)
                .Subscribe(cast => ToppingInputsPanel.Visibility = cast.ToVisibility())
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.IsCast,
                      v => v.ToppingCastToggle.IsChecked)
                .DisposeWith(disposables);

            // Thickness — the cast layer's depth.
            this.Bind(ViewModel, vm => vm.Thickness,
                      v => v.ToppingThicknessNumberBox.Value)
                .DisposeWith(disposables);

            // Casting age — shown only where offered; the hint shows while it's unstated.
            this.WhenAnyValue(x => x.ViewModel!.OffersCastingAge)
                .Subscribe(offered => ToppingCastingAgeRow.Visibility = offered.ToVisibility())
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.CastingAge,
                      v => v.ToppingCastingAgeNumberBox.Value)
                .DisposeWith(disposables);

            // Days-before-it-acts — shown only where offered.
            this.WhenAnyValue(x => x.ViewModel!.OffersDaysBeforeItActs)
                .Subscribe(offered => ToppingDaysBeforeItActsRow.Visibility = offered.ToVisibility())
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.DaysBeforeItActs,
                      v => v.ToppingDaysBeforeItActsNumberBox.Value)
                .DisposeWith(disposables);
            // Gated on OffersCastingAge so the hint stays hidden whenever its row is, even if the
            // age is still unstated. It also sits inside ToppingInputsPanel, so it is hidden while
            // the layer isn't cast.
            this.WhenAnyValue(x => x.ViewModel!.OffersCastingAge, x => x.ViewModel!.CastingAgeIsUnstated,
                              (offered, unstated) => offered && unstated)
                .Subscribe(unstated => ToppingCastingAgeHint.Visibility = unstated.ToVisibility())
                .DisposeWith(disposables);

            // The grade picker follows the current view model.
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .Subscribe(vm => ToppingGradePicker.ViewModel = vm.GradePicker)
                .DisposeWith(disposables);

            // Roughness — segment choice; "unstated" hint when nothing's chosen.
            SegmentedChoiceBinding.Bind<InterfaceRoughness>(ToppingRoughnessSegment,
                             this.WhenAnyValue(x => x.ViewModel!.Roughness),
                             roughness => ViewModel!.Roughness = roughness)
                .DisposeWith(disposables);
            // No IsCast check is needed because the hint sits inside ToppingInputsPanel.
            this.WhenAnyValue(x => x.ViewModel!.RoughnessIsUnstated)
                .Subscribe(unstated => ToppingRoughnessHint.Visibility = unstated.ToVisibility())
                .DisposeWith(disposables);

            // Links across the interface — shown only where offered; the hint shows while they're on.
            this.WhenAnyValue(x => x.ViewModel!.OffersLinksAcrossTheInterface)
                .Subscribe(offered => ToppingLinksRow.Visibility = offered.ToVisibility())
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.LinksCrossTheInterface,
                      v => v.ToppingLinksToggle.IsChecked)
                .DisposeWith(disposables);
            // Gated on the offer so a leftover true value shows no hint once the row is hidden.
            // The links row and hint sit outside ToppingInputsPanel, so IsCast does not hide them.
            this.WhenAnyValue(x => x.ViewModel!.OffersLinksAcrossTheInterface, x => x.ViewModel!.LinksCrossTheInterface,
                              (offered, on) => offered && on)
                .Subscribe(on => ToppingLinksHint.Visibility = on.ToVisibility())
                .DisposeWith(disposables);

            // Mesh — the topping's mesh: toggle + inputs (Ø / spacing / cover).
            this.WhenAnyValue(x => x.ViewModel!.HasMesh)
                .Subscribe(mesh => ToppingMeshInputsPanel.Visibility = mesh.ToVisibility())
                .DisposeWith(disposables);
            // The mesh toggle sits outside ToppingInputsPanel and shows whether or not the layer
            // is cast.
            this.Bind(ViewModel, vm => vm.HasMesh,
                      v => v.ToppingMeshToggle.IsChecked)
                .DisposeWith(disposables);
            // Hiding the panel doesn't clear these values; the bindings keep them while HasMesh is
            // off.
            this.Bind(ViewModel, vm => vm.MeshDiameter,
                      v => v.ToppingMeshDiameterNumberBox.Value)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.MeshSpacing,
                      v => v.ToppingMeshSpacingNumberBox.Value)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.MeshCover,
                      v => v.ToppingMeshCoverNumberBox.Value)
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Identifies the <see cref="UnderCastToggle"/> dependency property; a change is pushed
    /// to the under-cast toggle presenter.
    /// </summary>
    public static readonly DependencyProperty UnderCastToggleProperty =
        DependencyProperty.Register(
            nameof(UnderCastToggle),
            typeof(object),
            typeof(StructuralToppingRows),
            new PropertyMetadata(null, (d, e) =>
                     ((StructuralToppingRows)d).UnderCastTogglePresenter.Content = e.NewValue));

    /// <summary>
    /// The under-cast toggle supplied by the consuming page, shown beside the "Cast in-situ" toggle.
    /// </summary>
    public object? UnderCastToggle
    {
        // XAML and bindings set the dependency property directly and skip this wrapper, so any
        // logic belongs in the registered callback, not here.
        get => GetValue(UnderCastToggleProperty);
        set => SetValue(UnderCastToggleProperty, value);
    }
}
