/*
 * Keeps the steel material panel in step with its view model while the control is active: header
 * references, figures, value rows, notes, banners, the stress-strain chart and the custom grade
 * dialog all follow view model properties. Every subscription is created inside WhenActivated and
 * added to the same disposable, so all of them end when the control deactivates and are rebuilt on
 * the next activation. Most bindings flow one way from view model to controls. The stress-strain
 * model segment is the exception: it is kept in sync in both directions with IncludeHardening.
 * Grade editor openings are queued so that only one custom grade dialog is awaited at a time.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.WPF.Charts;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.Section.WPF.Views.Dialogs;
using ReactiveUI;
using Splat;

namespace ZalroNo.Section.WPF.Views.Materials;

public partial class SteelView : ReactiveUserControl<SteelViewModel>
{
    public SteelView()
    {
        InitializeComponent();

        // Captured once, before any subscription writes InfoContent, so every re-sync hands Apply
        // the XAML-defined popup content rather than content assigned by an earlier sync.
        var strengthPopup = StrengthHeader.InfoContent;
        var ductilityPopup = DuctilityHeader.InfoContent;

        this.WhenActivated(d =>
        {
            // The Table 3-1 badge and the panel's real 3-2/3-1f/3-5 figures are
            // per-standard, so the just-built panel replaces the XAML placeholders on
            // each re-sync.
            this.WhenAnyValue(x => x.ViewModel.PropertiesTable)
                .Subscribe(table =>
                {
                    // An empty badge becomes null through NullIfEmpty, so the header gets no
                    // reference instead of a blank one.
                    StrengthHeader.Reference = NullIfEmpty(table.Badge);
                    // Apply receives setter callbacks rather than the header itself, which lets
                    // the same call feed the strength and ductility headers.
                    StandardTableFigures.Apply(
                        table.Figure,
                        PropertiesFigure,
                        strengthPopup,
                        content => StrengthHeader.InfoContent = content,
                        tip => StrengthHeader.InfoToolTip = tip);
                    // With no figure, the continuation receives a null image URI and IsWide false.
                    StandardTableFigures.Continue(
                        PropertiesFigureContinuation,
                        table.Figure?.ContinuationImageUri,
                        table.Figure?.IsWide ?? false);
                })
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.DuctilityTable)
                .Subscribe(table =>
                {
                    // Same sequence as the strength table, applied to the ductility header and its
                    // own figure controls.
                    DuctilityHeader.Reference = NullIfEmpty(table.Badge);
                    StandardTableFigures.Apply(
                        table.Figure,
                        DuctilityFigure,
                        ductilityPopup,
                        content => DuctilityHeader.InfoContent = content,
                        tip => DuctilityHeader.InfoToolTip = tip);
                    StandardTableFigures.Continue(
                        DuctilityFigureContinuation,
                        table.Figure?.ContinuationImageUri,
                        table.Figure?.IsWide ?? false);
                })
                .DisposeWith(d);

            // The NullIfEmpty converter maps an empty bond reference to null before it reaches the
            // header.
            this.OneWayBind(ViewModel, vm => vm.BondReference, v => v.BondHeader.Reference, NullIfEmpty)
                .DisposeWith(d);

            // MainGrid → ViewModel resolves through the parent chain.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(d);

            // Resolved once per activation; if the theme is not registered, activation throws here
            // instead of the chart binding later with no theme.
            var chartTheme = Locator.Current.GetService<ISectionChartTheme>()
                ?? throw new InvalidOperationException("The Section chart theme is not registered.");

            // Take(1) wires the grade picker and chart to the first non-null view model of this
            // activation only; they are wired again only after deactivation and reactivation.
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .Take(1)
                .Subscribe(vm =>
                {
                    GradePicker.ViewModel = vm.GradePicker;

                    // The chart follows the active standard's curve tokens.
                    ChartSpecPresenter.Bind(
                            StressStrainChart,
                            vm.WhenAnyValue(x => x.StressStrainChart),
                            new HuedChartTheme(
                                chartTheme,
                                "ReinforcementStressCurveBrush",
                                "ReinforcementStressAreaBrush"))
                        .DisposeWith(d);
                })
                .DisposeWith(d);

            // A null banner clears heading, message and action label and collapses the banner; any
            // non-null banner makes it visible.
            this.WhenAnyValue(x => x.ViewModel.LibraryStatus.Banner)
                .Subscribe(banner =>
                {
                    LibraryBanner.Heading = banner?.Heading;
                    LibraryBanner.Message = banner?.Message;
                    LibraryBanner.ActionLabel = banner?.Action?.Label;
                    LibraryBanner.Visibility = (banner is not null).ToVisibility();
                })
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.LibraryStatus.RunBannerActionCommand)
                .BindTo(this, x => x.LibraryBanner.ActionCommand)
                .DisposeWith(d);

            // The popup receives the view model's content snapshot as is; the eps-y binding below
            // does the same.
            this.WhenAnyValue(x => x.ViewModel.FydPopupContent)
                .BindTo(this, x => x.FydInfoPopupContent.ContentSnapshot)
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.EpsYPopupContent)
                .BindTo(this, x => x.EpsYInfoPopupContent.ContentSnapshot)
                .DisposeWith(d);

            // Each time the grade editor opens, the custom grade dialog is shown;
            // dialogs are shown one after another.
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .Select(vm => vm.GradeEditor.WhenAnyValue(editor => editor.IsOpen))
                .Switch()
                .Where(isOpen => isOpen)
                .Select(_ => Observable.FromAsync(ShowCustomGradeDialogAsync))
                .Concat()
                .Subscribe().DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.AnnexCScopeNote)
                .BindTo(this, x => x.AnnexCScopeNote.Text)
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.GradeDescription)
                .BindTo(this, x => x.GradeDescriptionNote.LiteralText)
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.StressStrainModelRefusal)
                .BindTo(this, x => x.StressStrainChartRefusal.Subtitle)
                .DisposeWith(d);

            // Shares its source with the subtitle binding above; this subscription switches
            // between the refusal panel and the chart.
            this.WhenAnyValue(x => x.ViewModel.StressStrainModelRefusal)
                .Subscribe(refusal =>
                {
                    // An empty refusal string means the model is accepted. For "" the heading is
                    // null, the refusal panel collapses and the chart shows; any non-empty text
                    // reverses all three.
                    var refused = refusal.Length > 0;
                    StressStrainChartRefusal.Heading = refused
                        ? "No hardening branch for this bar"
                        : null;
                    StressStrainChartRefusal.Visibility = refused
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                    StressStrainChart.Visibility = refused
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                })
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.DuctilityDescription)
                .Subscribe(v => FractureStrainRow.Description = v)
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.BondDescription)
                .Subscribe(v => BondCoefficientRow.Description = v)
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.BondCoefficientDisplay)
                .Subscribe(v => BondCoefficientRow.Value = v)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.FykSourceLabel, v => v.FykRow.Source, NullIfEmpty)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.EsSourceLabel, v => v.EsRow.Source, NullIfEmpty)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.FractureStrainSourceLabel, v => v.FractureStrainRow.Source, NullIfEmpty)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.HardeningRatioSourceLabel, v => v.KFactorRow.Source, NullIfEmpty)
                .DisposeWith(d);

            // F1 keeps one decimal in the current culture, so 500 shows as "500.0"; fyd and Es
            // below use the same format.
            this.WhenAnyValue(x => x.ViewModel.FykValue)
                .Subscribe(v => FykRow.Value = $"{v:F1}")
                .DisposeWith(d);

            // A null compressive strength collapses the row, blanks its value and clears the
            // popup; otherwise fscd shows with one decimal.
            this.WhenAnyValue(x => x.ViewModel.CompressiveStrength)
                .Subscribe(v =>
                {
                    FscdRow.Visibility = v is null ? Visibility.Collapsed : Visibility.Visible;
                    FscdRow.Value = v is null ? string.Empty : $"{v.Fscd_MPa:F1}";
                    FscdInfoPopupContent.ContentSnapshot = v?.Popup;
                })
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.FydValue)
                .Subscribe(v => FydRow.Value = $"{v:F1}")
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.EsValue)
                .Subscribe(v => EsRow.Value = $"{v:F1}")
                .DisposeWith(d);

            // Partial factor and yield strain use two decimals, so 1.15 shows as "1.15".
            this.WhenAnyValue(x => x.ViewModel.GammaSValue)
                .Subscribe(v => GammaSRow.Value = $"{v:F2}")
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.HardeningRatioDisplay)
                .Subscribe(text => KFactorRow.Value = text)
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.FractureStrainDisplay)
                .Subscribe(text => FractureStrainRow.Value = text)
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.YieldStrainPermille)
                .Subscribe(v => YieldStrainRow.Value = $"{v:F2}")
                .DisposeWith(d);

            // The copy toast hooks on both popups are tied to activation like every other
            // subscription.
            AnchoredToastHelper.SubscribeCopyToast(EpsYInfoPopupContent).DisposeWith(d);
            AnchoredToastHelper.SubscribeCopyToast(FydInfoPopupContent).DisposeWith(d);

            // -------- Stress-strain model segment ↔ IncludeHardening --------
            this.WhenAnyValue(x => x.ViewModel.IncludeHardening)
                .Subscribe(v => StressStrainModelSegment.SelectedValue =
                    v ? "WithHardening" : "ElasticPlastic")
                .DisposeWith(d);

            // Reverse direction of the sync: only the exact value "WithHardening" sets
            // IncludeHardening true, and any other value, null included, sets it false.
            this.WhenAnyValue(x => x.StressStrainModelSegment.SelectedValue)
                .Subscribe(v =>
                {
                    // The guard skips writes while no view model is attached, which can happen
                    // when the segment reports its value before the view model is set.
                    if (ViewModel is not null)
                        ViewModel.IncludeHardening = v == "WithHardening";
                })
                .DisposeWith(d);
        });
    }

    /// <summary>
    /// Turns both null and "" into null; other strings, whitespace included, pass through
    /// unchanged.
    /// </summary>
    private static string? NullIfEmpty(string value) =>
        string.IsNullOrEmpty(value) ? null : value;

    /// <summary>
    /// Called from the Concat chain, so the next grade editor opening is handled only after the
    /// returned task completes.
    /// </summary>
    private Task<System.Reactive.Unit> ShowCustomGradeDialogAsync()
    {
        // Without a view model or editor there is nothing to show, so a completed Unit task lets
        // the queue move on at once.
        if (ViewModel?.GradeEditor is not { } editor)
            return Task.FromResult(System.Reactive.Unit.Default);
        return CustomSteelGradeEditorDialog.ShowAsync(this, editor);
    }
}
