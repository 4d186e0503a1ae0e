/*
 * Keeps an exposure-class view model and this WPF control in sync through ReactiveUI subscriptions
 * that are all created when the view activates and disposed when it deactivates. Choices such as
 * exposure class, freeze-thaw, life class, corrosion sensitivity, PC clinker and structural class
 * flow both ways between segmented controls or the combo box and the view model. The IsAutomatic
 * flag decides whether read-only derived requirement rows or editable number boxes are shown. The
 * number boxes display the automatic or manual value and write edits back only in manual mode.
 * Reference-table images from the view model fill three expanders, which are hidden when no image
 * is given.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.WPF.Helpers;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using System.Linq;
using System;

namespace ZalroNo.Section.WPF.Views;

/// <summary>Visningspakke for <see cref="ExposureClassViewModel"/>: automatisk tilstand med afledte krav (min. dæklag, max. sprækkevidde, beton-styrke, bestandighedsparametre eller struktur-ækvivalent beton) og manuel tilstand med inputfelter for c_nom, w_max og ζ.</summary>
public partial class ExposureClassView : ReactiveUserControl<ExposureClassViewModel>
{
    /// <summary>Sentinel-SelectedValue for frost-tø SegmentedRadioGroup's "Ingen frost-tø"-segment.</summary>
    public const string NoFreezeThawSegment = "None";

    /// <summary>
    /// All wiring happens inside WhenActivated rather than directly in the constructor, so
    /// subscriptions to the view model exist only while the control is active.
    /// </summary>
    public ExposureClassView()
    {
        // The activation block refers to named XAML elements such as ModeToggle and the number
        // boxes, and those fields are assigned here, so this call has to come first.
        InitializeComponent();

        // Every subscription registered with DisposeWith(disposables) is removed on deactivation
        // and registered again on the next activation, and the plain assignments in this block,
        // such as the placeholder and twin texts, are also repeated then.
        this.WhenActivated(disposables =>
        {
            // Pointing DataContext at the view model lets any XAML bindings resolve against the
            // same object that the code-behind bindings use.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(disposables);

            // VM → View: synk SelectedValue ved programmatisk auto/manual-switch
            this.WhenAnyValue(x => x.ViewModel.IsAutomatic)
                .Subscribe(isAuto => ModeToggle.SelectedValue = isAuto ? "Auto" : "Manual")
                .DisposeWith(disposables);

            // View → VM
            this.WhenAnyValue(x => x.ModeToggle.SelectedValue)
                .Where(v => v != null)
                .Subscribe(val => ViewModel!.IsAutomatic = val == "Auto")
                .DisposeWith(disposables);

            // Eksponeringsklasse ↔ SelectedExposureClassItem på VM
            this.Bind(ViewModel, vm => vm.SelectedExposureClassItem, v => v.ExposureClassComboBox.SelectedItem)
                .DisposeWith(disposables);

            // Frost-tø SegmentedRadioGroup med "Ingen" som ekstra inline-segment.
            SegmentedChoiceBinding.BindWithNone(FreezeThawSegment, NoFreezeThawSegment, this.WhenAnyValue(x => x.ViewModel!.FreezeThawClass),
                    freezeThaw => ViewModel!.FreezeThawClass = freezeThaw)
                .DisposeWith(disposables);

            // Parametre-panel: vis kun i automatisk tilstand (afledte krav)
            this.WhenAnyValue(x => x.ViewModel!.IsAutomatic)
                .Subscribe(isAuto => DurabilityParametersPanel.Visibility = isAuto.ToVisibility())
                .DisposeWith(disposables);

            // Vis enten Struktur eller Durability-params — 1:1 gensidigt udelukkende
            this.WhenAnyValue(x => x.ViewModel!.IsStructuralClassUsed)
                .Subscribe(isStructural =>
                {
                    // The two panels always get opposite visibilities, so exactly one of them is
                    // visible for any value of IsStructuralClassUsed.
                    SwedishParamsPanel.Visibility = (!isStructural).ToVisibility();
                    StructuralClassPanel.Visibility = isStructural.ToVisibility();
                })
                .DisposeWith(disposables);

            // Livsklasse-SegmentedRadioGroup ↔ LifeClass på VM
            SegmentedChoiceBinding.Bind(LifeClassSegment, this.WhenAnyValue(x => x.ViewModel!.LifeClass),
                    v => ViewModel!.LifeClass = v)
                .DisposeWith(disposables);

            // Korrosionsfølsomheds-segmented knap ↔ CorrosionSensitivity på VM
            SegmentedChoiceBinding.Bind(CorrosionSensitivitySegment, this.WhenAnyValue(x => x.ViewModel!.CorrosionSensitivity),
                    v => ViewModel!.CorrosionSensitivity = v)
                .DisposeWith(disposables);

            // VctEkv is shown rounded to 2 decimals. A blank input emits NewValue = null,
            // which we ignore rather than overwriting the VM.
            this.WhenAnyValue(x => x.ViewModel!.MaxVctEkv)
                .Subscribe(v => VctEkvNumberBox.Value = Math.Round(v, 2))
                .DisposeWith(disposables);
            // This is the only write path from the VctEkv box, and unlike the crack-width, cover
            // and ζ boxes below it is not filtered by IsAutomatic.
            VctEkvNumberBox.Events().ValueChanged
                .Subscribe(e =>
                {
                    // The property pattern matches only a non-null double, so clearing the box
                    // leaves MaxVctEkv unchanged.
                    if (e.NewValue is { } v)
                        ViewModel!.MaxVctEkv = v;
                })
                .DisposeWith(disposables);

            // PC-klinker segmented-knap ↔ PcKlinkerValue på VM
            SegmentedChoiceBinding.Bind(PcKlinkerSegment, this.WhenAnyValue(x => x.ViewModel!.PcKlinkerValue),
                    v => ViewModel!.PcKlinkerValue = v)
                .DisposeWith(disposables);

            // Struktur klasse: segmented-knap ↔ StructuralClass på VM
            SegmentedChoiceBinding.Bind(StructuralClassSegment, this.WhenAnyValue(x => x.ViewModel!.StructuralClass),
                    v => ViewModel!.StructuralClass = v)
                .DisposeWith(disposables);

            // Vis afledede krav-panel (auto) eller manuelle input-felter (manuel)
            this.WhenAnyValue(x => x.ViewModel!.IsAutomatic)
                .Subscribe(isAuto =>
                {
                    // This panel swap uses the same IsAutomatic stream as the durability-parameter
                    // panel above, so both change together on a mode switch.
                    AutoDerivedPanel.Visibility = isAuto.ToVisibility();
                    ManualDerivedPanel.Visibility = (!isAuto).ToVisibility();
                })
                .DisposeWith(disposables);

            // Min. dæklag
            this.WhenAnyValue(x => x.ViewModel!.AutoNominalCover)
                .Subscribe(v => AutoCoverRow.Value = $"{v:F0}")
                .DisposeWith(disposables);
            // The cover row's label, formula symbol and note come from the view model, while its
            // value text is formatted here with no decimals.
            this.OneWayBind(ViewModel, v => v.AutoNominalCoverLabel, v => v.AutoCoverRow.Label)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, v => v.AutoNominalCoverSymbol, v => v.AutoCoverRow.Formula)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, v => v.AutoNominalCoverNote, v => v.AutoCoverRow.Description)
                .DisposeWith(disposables);

            // Max sprækkevidde wk — switch over the requirement and drive both the
            // read-only cell (AutoCrackWidthRow) and the NumberField visibility.
            this.WhenAnyValue(x => x.ViewModel!.AutoCrackWidthRequirement)
                .Subscribe(requirement =>
                {
                    // The switch expression has one arm for each of the three requirement cases
                    // and no discard arm, so any other subtype would raise a
                    // SwitchExpressionException. A Limit shows its millimetre value with two
                    // decimals.
                    AutoCrackWidthRow.Value = requirement switch
                    {
                        ExposureCrackWidthRequirement.Limit l => l.WMax.Value.Millimeters.AsDecimals(2),
                        ExposureCrackWidthRequirement.NoRequirement => "No requirement",
                        ExposureCrackWidthRequirement.DecompressionGoverns => "Decompression"
                    };
                    // Only a numeric limit gets the "mm" unit. The two text states show an empty
                    // unit.
                    AutoCrackWidthRow.Unit = requirement is ExposureCrackWidthRequirement.Limit ? "mm" : string.Empty;
                    // Under decompression there is no numeric width to edit, so the manual box and
                    // its unit are replaced by a fixed text.
                    var isDecompression = requirement is ExposureCrackWidthRequirement.DecompressionGoverns;
                    WMaxNumberBox.Visibility = (!isDecompression).ToVisibility();
                    WMaxUnitText.Visibility = (!isDecompression).ToVisibility();
                    WMaxDecompressionText.Visibility = isDecompression.ToVisibility();
                })
                .DisposeWith(disposables);

            // This text is fixed and does not depend on the view model, so it is assigned directly
            // instead of being bound.
            WMaxDecompressionText.Text = "Decompression";
            // Width twin matches the widest possible state of the max-crackwidth row
            // so the value column doesn't reflow when the value swaps.
            WidestCrackWidthValueTwin.Value = new[] { "No requirement", "Decompression" }.MaxBy(text => text.Length);
            // The twin carries the "mm" unit too, so the reserved width includes the unit column.
            // MaxBy picks "No requirement", which has 14 characters, over "Decompression", which
            // has 13.
            WidestCrackWidthValueTwin.Unit = "mm";

            // ζ
            this.WhenAnyValue(x => x.ViewModel!.AutoZetaFactor)
                .Subscribe(v => ZetaRow.Value = $"{v:F1}")
                .DisposeWith(disposables);

            // The minimum grade is passed through as the view model supplies it, with no
            // formatting here.
            this.WhenAnyValue(x => x.ViewModel!.AutoMinConcreteGrade)
                .Subscribe(v => AutoGradeRow.Value = v)
                .DisposeWith(disposables);

            // The same row is labelled as a hard minimum or as a recommendation, depending on
            // IsMinGradeRequired.
            this.WhenAnyValue(x => x.ViewModel!.IsMinGradeRequired)
                .Subscribe(isRequired => AutoGradeRow.Label = isRequired ? "Min grade" : "Recommended min. grade")
                .DisposeWith(disposables);

            // A null limit shows "-", and a present one shows two decimals.
            this.WhenAnyValue(x => x.ViewModel!.AutoMaxVctEkvLimit)
                .Subscribe(v => MaxVctEkvRow.Value = v is { } limit ? limit.AsDecimals(2) : "-")
                .DisposeWith(disposables);

            // One flag controls the ζ row in both the automatic and the manual panel, so switching
            // mode never shows ζ in one and hides it in the other.
            this.WhenAnyValue(x => x.ViewModel!.ShowZetaRow)
                .Subscribe(show =>
                {
                    ZetaRow.Visibility = show.ToVisibility();
                    ManualZetaRow.Visibility = show.ToVisibility();
                })
                .DisposeWith(disposables);

            // These rows have no manual counterpart, so each is driven by its own flag alone.
            this.WhenAnyValue(x => x.ViewModel!.ShowMaxVctEkvRow)
                .Subscribe(show => MaxVctEkvRow.Visibility = show.ToVisibility())
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel!.ShowPcKlinker)
                .Subscribe(show => PcKlinkerRow.Visibility = show.ToVisibility())
                .DisposeWith(disposables);

            // When the box value is null, because there is no automatic or manual crack-width
            // limit, the box shows this placeholder text instead of a number.
            WMaxNumberBox.PlaceholderText = "No requirement";

            // Manuel-mode: max. sprækkevidde NumberField forhandler ui-værdien mellem VM (double?) og UI (double?)
            this.WhenAnyValue(x => x.ViewModel!.IsAutomatic, x => x.ViewModel!.ManualMaxCrackWidth, x => x.ViewModel!.AutoMaxCrackWidth)
                .Subscribe(_ =>
                {
                    // The three-property WhenAnyValue re-runs when the mode or either width
                    // changes. It picks the automatic width in auto mode and the manual width
                    // otherwise, then rounds it to two decimals, so 0.204 shows as 0.2. A null
                    // width clears the box.
                    var effective = ViewModel!.IsAutomatic ? ViewModel.AutoMaxCrackWidth : ViewModel.ManualMaxCrackWidth;
                    WMaxNumberBox.Value = effective is { } v ? Math.Round(v, 2) : null;
                })
                .DisposeWith(disposables);

            // Manuel-mode: c_nom NumberField forhandler ui-værdien mellem VM (double) og UI (double)
            this.WhenAnyValue(x => x.ViewModel!.IsAutomatic, x => x.ViewModel!.ManualNominalCover, x => x.ViewModel!.AutoNominalCover)
                .Subscribe(_ =>
                {
                    // This works like the crack-width box, but cover is a non-null double rounded
                    // to one decimal, so a cover of 35.46 is shown as 35.5.
                    var effective = ViewModel!.IsAutomatic ? ViewModel.AutoNominalCover : ViewModel.ManualNominalCover;
                    CNomNumberBox.Value = Math.Round(effective, 1);
                })
                .DisposeWith(disposables);

            // Manuel-mode: ζ NumberField forhandler ui-værdien mellem VM (double) og UI (double)
            this.WhenAnyValue(x => x.ViewModel!.IsAutomatic, x => x.ViewModel!.ManualZetaFactor, x => x.ViewModel!.AutoZetaFactor)
                .Subscribe(_ =>
                {
                    // ζ uses the same selection and one-decimal rounding as cover, so a factor of
                    // 0.43 would be shown as 0.4.
                    var effective = ViewModel!.IsAutomatic ? ViewModel.AutoZetaFactor : ViewModel.ManualZetaFactor;
                    ZetaNumberBox.Value = Math.Round(effective, 1);
                })
                .DisposeWith(disposables);

            // The IsAutomatic filter drops box changes in auto mode, so showing the automatic
            // width never overwrites the stored manual value. In manual mode, clearing the box is
            // passed on as null and stored as no limit.
            WMaxNumberBox.Events().ValueChanged
                .Where(_ => !ViewModel!.IsAutomatic)
                .Subscribe(e => ViewModel!.ManualMaxCrackWidth = e.NewValue is { } v ? Math.Round(v, 2) : null)
                .DisposeWith(disposables);

            // Unlike crack width, a blank cover box is ignored rather than stored, because
            // ManualNominalCover takes a plain double. Values are rounded to one decimal before
            // they are stored.
            CNomNumberBox.Events().ValueChanged
                .Where(_ => !ViewModel!.IsAutomatic)
                .Subscribe(e => { if (e.NewValue is { } v) ViewModel!.ManualNominalCover = Math.Round(v, 1); })
                .DisposeWith(disposables);

            // This follows the same manual-only, ignore-blank and one-decimal rule as the cover
            // box.
            ZetaNumberBox.Events().ValueChanged
                .Where(_ => !ViewModel!.IsAutomatic)
                .Subscribe(e => { if (e.NewValue is { } v) ViewModel!.ManualZetaFactor = Math.Round(v, 1); })
                .DisposeWith(disposables);

            // Popup-bindings
            this.OneWayBind(ViewModel, vm => vm.CoverPopupContent, v => v.CoverPopup.ContentSnapshot).DisposeWith(disposables);
            // The automatic and manual variants of a popup each bind their own view-model content,
            // so each one can show its own explanation.
            this.OneWayBind(ViewModel, vm => vm.ManualCoverPopupContent, v => v.ManualCoverPopup.ContentSnapshot).DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.CrackWidthPopupContent, v => v.CrackWidthPopup.ContentSnapshot).DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.ZetaPopupContent, v => v.ZetaPopup.ContentSnapshot).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ManualZetaPopupContent, v => v.ManualZetaPopup.ContentSnapshot).DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.GradePopupContent, v => v.GradePopup.ContentSnapshot).DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.MaxVctEkvPopupContent, v => v.MaxVctEkvPopup.ContentSnapshot).DisposeWith(disposables);

            // Popups — kopier-til-clipboard toast.
            CoverPopup.SubscribeCopyToast().DisposeWith(disposables);
            // Each popup listed here gets its own copy-to-clipboard toast subscription, which is
            // disposed together with the rest.
            ManualCoverPopup.SubscribeCopyToast().DisposeWith(disposables);
            CrackWidthPopup.SubscribeCopyToast().DisposeWith(disposables);
            ZetaPopup.SubscribeCopyToast().DisposeWith(disposables);
            ManualZetaPopup.SubscribeCopyToast().DisposeWith(disposables);
            GradePopup.SubscribeCopyToast().DisposeWith(disposables);

            // Requirement checks
            this.OneWayBind(ViewModel, vm => vm.RequirementChecks, v => v.RequirementChecksControl.ItemsSource)
                .DisposeWith(disposables);
            // The checks list is shown only when it has at least one item, and an empty list
            // collapses the whole section.
            this.WhenAnyValue(x => x.ViewModel!.RequirementChecks)
                .Select(checks => (checks.Count > 0).ToVisibility())
                .Subscribe(vis => RequirementChecksSection.Visibility = vis)
                .DisposeWith(disposables);

            // NumberBox MouseWheel-support
            WMaxNumberBox.SubscribeMouseWheel().DisposeWith(disposables);
            // Mouse-wheel stepping is attached to all four editable number boxes, including the
            // VctEkv box.
            CNomNumberBox.SubscribeMouseWheel().DisposeWith(disposables);
            ZetaNumberBox.SubscribeMouseWheel().DisposeWith(disposables);
            VctEkvNumberBox.SubscribeMouseWheel().DisposeWith(disposables);

            // NA reference table images
            this.WhenAnyValue(x => x.ViewModel!.CurrentNAImages)
                .Subscribe(ApplyNAImages)
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Each of the three NA reference images in the set goes to its own expander and figure pair,
    /// so a missing table hides only its own section.
    /// </summary>
    private void ApplyNAImages(NAImageSet imgs)
    {
        SetImage(MinCoverSection,    MinCoverTableFigure,          imgs.MinCoverTable);
        SetImage(CrackWidthSection,  MaxCrackWidthTableFigure,     imgs.MaxCrackWidthTable);
        SetImage(CrackSafetySection, CrackSafetyFactorTableFigure,  imgs.CrackSafetyFactorTable);
    }

    /// <summary>
    /// A null URI clears the figure and collapses its expander, and a non-null one loads a bitmap
    /// and shows the section.
    /// </summary>
    private static void SetImage(Expander section, Controls.CodeFigure target, string? packUri)
    {
        // Clearing Source here stops a figure from keeping the previous table image when the new
        // image set has none.
        if (packUri is null)
        {
            target.Source = null;
            section.Visibility = Visibility.Collapsed;
            return;
        }
        // The string is parsed with the Uri constructor, so it must be an absolute URI such as a
        // pack URI, and a malformed string throws a UriFormatException.
        target.Source = new BitmapImage(new Uri(packUri));
        section.Visibility = Visibility.Visible;
    }
}
