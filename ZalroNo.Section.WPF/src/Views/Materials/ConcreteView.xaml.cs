/*
 * Connects a concrete material view model to this control's WPF elements, and only while the
 * control is active. Every binding and subscription is created inside WhenActivated and added to
 * its disposables, so all of them end on deactivation and are built again on the next activation.
 * Most links run one way: view-model values are formatted into output rows, figures, banners and
 * visibilities. Two-way links cover the maximum aggregate size, the strong coarse aggregate toggle
 * and the ULS model segment, and the segment is kept in sync by hand in both directions. A
 * reactive chain opens the custom-grade dialog each time the grade editor's IsOpen becomes true,
 * and it finishes one dialog before it starts the next.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using ZalroNo.Desktop.Markup;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.WPF.Charts;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.Section.WPF.Views.Dialogs;
using ZalroNo.UI.Models;
using ReactiveUI;
using Splat;

namespace ZalroNo.Section.WPF.Views.Materials;

public partial class ConcreteView : ReactiveUserControl<ConcreteViewModel>
{
    public ConcreteView()
    {
        InitializeComponent();

        // Captured off the header control once, before activation; the closure below
        // reuses this initial content.
        var propertiesPopup = PropertiesHeader.InfoContent;

        // Bind typed ConcreteViewModel via WhenActivated (lifecycle)
        this.WhenActivated(disposables =>
        {
            // Properties-table source line.
            this.WhenAnyValue(x => x.ViewModel.PropertiesTable)
                .Subscribe(table =>
                {
                    // The content captured before activation goes to Apply on every table change,
                    // together with setters for the header's info content and tooltip. Reading
                    // InfoContent at this point instead could return content that an earlier
                    // call's setter had already replaced.
                    PropertiesHeader.Reference = table.Badge;
                    StandardTableFigures.Apply(table.Figure, PropertiesFigure, propertiesPopup,
                        content => PropertiesHeader.InfoContent = content,
                        tip => PropertiesHeader.InfoToolTip = tip);
                })
                .DisposeWith(disposables);

            // Derived-from-design-code note with its figure toggle; the panel shows only
            // when a note is present.
            this.WhenAnyValue(x => x.ViewModel.DerivedFromDesignCodeNote, x => x.ViewModel.DerivedFromDesignCodeFigure)
                .Subscribe(t =>
                {
                    // WhenAnyValue on two properties emits both values together, so a change to
                    // either one refreshes the text, figure, tooltip and visibility in one pass.
                    var (note, figure) = t;
                    DerivedFromDesignCodeNote.Text = note;
                    StandardTableFigures.Fill(DerivedFromDesignCodeFigure, figure);
                    // When there is no figure, the null-conditional clears the toggle's tooltip
                    // instead of leaving the previous one in place.
                    DerivedFromDesignCodeFigureToggle.ToolTip = figure?.ToolTip;
                    // An empty note collapses the whole panel, even if a figure is present.
                    DerivedFromDesignCodePanel.Visibility = (note.Length > 0).ToVisibility();
                })
                .DisposeWith(disposables);

            // Mirrors the view model into DataContext, so plain XAML bindings in the markup
            // resolve against the same object as these code-behind bindings.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(disposables);

            // Apply concrete stress-strain theme tokens to the skeleton charts
            ISectionChartTheme chartTheme = Locator.Current.GetService<ISectionChartTheme>()
                                            ?? throw new InvalidOperationException("The Section chart theme is not registered.");
            // Take(1) attaches the grade picker and both charts to the first non-null view model
            // of each activation. If the view model is replaced later, they stay tied to the old
            // one until the control is activated again.
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .Take(1)
                .Subscribe(vm =>
                {
                    GradePicker.ViewModel = vm.GradePicker;
                    // Each chart gets its own HuedChartTheme, built from the registered theme and
                    // the same two brush keys. The inner subscriptions join the activation's
                    // disposables, so they end together with the outer ones.
                    ChartSpecPresenter
                        .Bind(
                            StressStrainChart,
                            vm.WhenAnyValue(x => x.StressStrainChart),
                            new HuedChartTheme(chartTheme, "ConcreteStressCurveBrush", "ConcreteStressAreaBrush")
                        )
                        .DisposeWith(disposables);
                    // The ULS chart follows the view model's UlsStressStrainChart stream with the
                    // same styling as the stress-strain chart above.
                    ChartSpecPresenter
                        .Bind(
                            UlsStressStrainChart,
                            vm.WhenAnyValue(x => x.UlsStressStrainChart),
                            new HuedChartTheme(chartTheme, "ConcreteStressCurveBrush", "ConcreteStressAreaBrush")
                        )
                        .DisposeWith(disposables);
                })
                .DisposeWith(disposables);

            // Grade-list provenance banner; hidden when there is nothing to report.
            this.WhenAnyValue(x => x.ViewModel.LibraryStatus.Banner)
                .Subscribe(banner =>
                {
                    // A null banner sets heading, message and action label to null and collapses
                    // the banner, so no text from the previous banner stays behind.
                    LibraryBanner.Heading = banner?.Heading;
                    LibraryBanner.Message = banner?.Message;
                    LibraryBanner.ActionLabel = banner?.Action?.Label;
                    LibraryBanner.Visibility = (banner is not null).ToVisibility();
                })
                .DisposeWith(disposables);
            // The action command is bound separately from the banner text. Clicking runs whatever
            // command LibraryStatus exposes at that moment.
            this.OneWayBind(ViewModel,
                vm => vm.LibraryStatus.RunBannerActionCommand,
                v => v.LibraryBanner.ActionCommand)
                .DisposeWith(disposables);

            // Coupling surfacing.
            this.OneWayBind(ViewModel,
                vm => vm.ProfileConcreteWarning,
                v => v.ProfileConcreteWarning.Text)
                .DisposeWith(disposables);

            // Derived ⓘ rows: a snapshot hangs the row's popup; a null snapshot detaches it.
            this.WhenAnyValue(x => x.ViewModel.FcmPopupContent)
                .Subscribe(content => HangTheCalculation(FcmRow, FcmInfoPopupContent, content))
                .DisposeWith(disposables);
            // Each derived row sets up the same pairing: the view model's snapshot, the row and
            // that row's own popup instance.
            this.WhenAnyValue(x => x.ViewModel.FctmPopupContent)
                .Subscribe(content => HangTheCalculation(FctmRow, FctmInfoPopupContent, content))
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.FctkPopupContent)
                .Subscribe(content => HangTheCalculation(FctkRow, FctkInfoPopupContent, content))
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.EcmPopupContent)
                .Subscribe(content => HangTheCalculation(EcmRow, EcmInfoPopupContent, content))
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.Ecu3PopupContent)
                .Subscribe(content => HangTheCalculation(Ecu3Row, Ecu3InfoPopupContent, content))
                .DisposeWith(disposables);

            // Fcd derivation ⓘ.
            this.OneWayBind(ViewModel, vm => vm.FcdPopupContent, v => v.FcdInfoPopupContent.ContentSnapshot)
                .DisposeWith(disposables);
            // Turns the flag into the segment's string keys, "ParabolicRectangular" or
            // "Rectangular".
            this.WhenAnyValue(x => x.ViewModel.UseParabolicRectangular)
                .Subscribe(useParabolic =>
                {
                    UlsModelSegment.SelectedValue = useParabolic ? "ParabolicRectangular" : "Rectangular";
                })
                .DisposeWith(disposables);

            // The reverse direction reads the selected key back into the flag. Any value other
            // than "ParabolicRectangular" counts as rectangular, and a cleared (null) selection is
            // ignored.
            this.WhenAnyValue(x => x.UlsModelSegment.SelectedValue)
                .WhereNotNull()
                .Subscribe(value =>
                {
                    // Checked because the segment can raise changes while no view model is
                    // attached.
                    if (ViewModel is not null)
                        ViewModel.UseParabolicRectangular = value == "ParabolicRectangular";
                })
                .DisposeWith(disposables);

            // Two-way binding: typing in the number box updates MaxAggregateSize, and changes to
            // the view model update the box.
            this.Bind(ViewModel, vm => vm.MaxAggregateSize, v => v.MaxAggregateSizeNumberBox.Value)
                .DisposeWith(disposables);
            // Mouse-wheel handling is tied to the activation as well, so it is removed on
            // deactivation.
            NumberBoxHelper.SubscribeMouseWheel(MaxAggregateSizeNumberBox)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.StrongCoarseAggregate, v => v.StrongCoarseAggregateToggle.IsChecked)
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.OffersStrongCoarseAggregate)
                .Subscribe(offers =>
                {
                    // One visibility is shared by the label, toggle and hint, so all three appear
                    // or hide together.
                    var visibility = offers.ToVisibility();
                    StrongCoarseAggregateLabel.Visibility = visibility;
                    StrongCoarseAggregateToggle.Visibility = visibility;
                    StrongCoarseAggregateHint.Visibility = visibility;
                })
                .DisposeWith(disposables);
             // A null hint becomes an empty string before it is handed to InlineMath.
             this.WhenAnyValue(x => x.ViewModel.StrongCoarseAggregateHint)
                 .Subscribe(hint => InlineMath.SetText(StrongCoarseAggregateHint, hint ?? ""))
                 .DisposeWith(disposables);

            // Each input row takes its formula symbol from the input and its value from evaluating
            // the input's expression. F1 keeps one decimal, so 30 is shown as "30.0" and 2.896 as
            // "2.9".
            this.OneWayBind(ViewModel, vm => vm.FckInput.Symbol, v => v.FckRow.Formula)
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.FckInput)
                .Subscribe(v => FckRow.Value = $"{v.Expr.Evaluate():F1}")
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.FcmInput.Symbol, v => v.FcmRow.Formula)
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.FcmInput)
                .Subscribe(v => FcmRow.Value = $"{v.Expr.Evaluate():F1}")
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.FctmInput.Symbol, v => v.FctmRow.Formula)
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.FctmInput)
                .Subscribe(v => FctmRow.Value = $"{v.Expr.Evaluate():F1}")
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.EcmInput.Symbol, v => v.EcmRow.Formula)
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.EcmInput)
                .Subscribe(v => EcmRow.Value = $"{v.Expr.Evaluate():F1}")
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.FctkInput.Symbol, v => v.FctkRow.Formula)
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.FctkInput)
                .Subscribe(v => FctkRow.Value = $"{v.Expr.Evaluate():F1}")
                .DisposeWith(disposables);

            // Ecu3 is already a number, so it is formatted directly with one decimal instead of
            // being evaluated.
            this.WhenAnyValue(x => x.ViewModel.Ecu3Value)
                .Subscribe(v => Ecu3Row.Value = $"{v:F1}")
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel.AlphaCCValue)
                .Subscribe(v =>
                {
                    // AlphaCC is nullable. A null value formats to an empty string and the next
                    // line hides the row, while 0.85 shows as "0.85".
                    AlphaCCRow.Value = $"{v:F2}";
                    AlphaCCRow.Visibility = v.HasValue.ToVisibility();
                })
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel.GammaCValue)
                .Subscribe(v => GammaCRow.Value = $"{v:F2}")
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel.LambdaValue)
                .Subscribe(v => LambdaRow.Value = $"{v:F2}")
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel.EtaValue)
                .Subscribe(v => EtaRow.Value = $"{v:F2}")
                .DisposeWith(disposables);

            // Alpha and beta use three decimals, so 0.8095 is shown as "0.810".
            this.WhenAnyValue(x => x.ViewModel.AlphaValue)
                .Subscribe(v => AlphaRow.Value = $"{v:F3}")
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel.BetaValue)
                .Subscribe(v => BetaRow.Value = $"{v:F3}")
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel.FcdValue)
                .Subscribe(v => FcdRow.Value = $"{v:F1}")
                .DisposeWith(disposables);

            // The rectangular model shows the lambda and eta rows, and the parabolic-rectangular
            // model shows alpha and beta. Exactly one pair is visible at a time, and the other
            // rows are not touched.
            this.WhenAnyValue(x => x.ViewModel.UseParabolicRectangular)
                .Subscribe(useParabolic =>
                {
                    var rectVisibility = (!useParabolic).ToVisibility();
                    var parabolicVisibility = useParabolic.ToVisibility();
                    LambdaRow.Visibility = rectVisibility;
                    EtaRow.Visibility = rectVisibility;
                    AlphaRow.Visibility = parabolicVisibility;
                    BetaRow.Visibility = parabolicVisibility;
                })
                .DisposeWith(disposables);

            // Copy toasts for the ⓘ calculation popups.
            AnchoredToastHelper.SubscribeCopyToast(FcmInfoPopupContent).DisposeWith(disposables);
            // Each calculation popup gets its own copy-toast subscription, all of which end with
            // the activation.
            AnchoredToastHelper.SubscribeCopyToast(FctmInfoPopupContent).DisposeWith(disposables);
            AnchoredToastHelper.SubscribeCopyToast(FctkInfoPopupContent).DisposeWith(disposables);
            AnchoredToastHelper.SubscribeCopyToast(EcmInfoPopupContent).DisposeWith(disposables);
            AnchoredToastHelper.SubscribeCopyToast(Ecu3InfoPopupContent).DisposeWith(disposables);
            AnchoredToastHelper.SubscribeCopyToast(FcdInfoPopupContent).DisposeWith(disposables);

            // Custom-grade dialog host: watches the current editor's IsOpen gate and shows
            // the dialog, one at a time.
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .Select(vm => vm.GradeEditor.WhenAnyValue(editor => editor.IsOpen))
                .Switch()
                .Where(isOpen => isOpen)
                .Select(_ => Observable.FromAsync(ShowCustomGradeDialogAsync))
                .Concat()
                .Subscribe()
                .DisposeWith(disposables);

            // Grade info note literalText — plain prose, not math
            this.OneWayBind(
                ViewModel,
                vm => vm.GradeDescription,
                v => v.GradeDescriptionNote.LiteralText
            ).DisposeWith(disposables);

            // Source figure captions
            this.OneWayBind(ViewModel, vm => vm.FckSourceLabel, v => v.FckRow.Source, NullIfEmpty)
                .DisposeWith(disposables);
            // The source captions go through NullIfEmpty, so an empty label and a missing label
            // both reach the row as null.
            this.OneWayBind(ViewModel, vm => vm.FcmSourceLabel, v => v.FcmRow.Source, NullIfEmpty)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.FctmSourceLabel, v => v.FctmRow.Source, NullIfEmpty)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.FctkSourceLabel, v => v.FctkRow.Source, NullIfEmpty)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.EcmSourceLabel, v => v.EcmRow.Source, NullIfEmpty)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.Ecu3SourceLabel, v => v.Ecu3Row.Source, NullIfEmpty)
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Maps "" to null and passes every other value through unchanged, so " " stays " ".
    /// </summary>
    private static string? NullIfEmpty(string? value) =>
        string.IsNullOrEmpty(value) ? null : value;

    /// <summary>
    /// A derived row hangs its calculation behind ⓘ; a null snapshot leaves the row without
    /// its popup. The panel instance is reused.
    /// </summary>
    private static void HangTheCalculation(global::ZalroNo.Section.WPF.Controls.OutputRow row,
        global::ZalroNo.Desktop.Controls.CalculationInfoPopup popup, PopupContent? content)
    {
        // A null snapshot leaves the popup's last content as it is. The row is detached on the
        // next line, so that old content is no longer reachable from the row.
        if (content is not null) popup.ContentSnapshot = content;
        // The row points at the shared popup only while a snapshot exists, and a null snapshot
        // removes the ⓘ popup from the row.
        row.InfoContent = content is null ? null : popup;
    }

    /// <summary>
    /// Called once for each IsOpen rising edge. Concat waits for the returned task before it starts
    /// the next dialog, and Switch drops the old editor's stream when the view model changes. With
    /// no editor, an already-completed Unit task lets the queue move on.
    /// </summary>
    private Task<Unit> ShowCustomGradeDialogAsync()
    {
        CustomConcreteGradeEditorViewModel? editor = ViewModel?.GradeEditor;
        return editor is null
            ? Task.FromResult(Unit.Default)
            : CustomConcreteGradeEditorDialog.ShowAsync(this, editor);
    }
}
