/*
 * Wires a ReactiveUI prestress editor view to its view model: two-way bindings for the numeric
 * inputs and choices, one-way bindings for computed losses, popups and notes, and visibility rules
 * driven by the tendon system, loss mode and member type. All wiring happens inside one
 * WhenActivated scope, so every subscription ends together on deactivation and is rebuilt on the
 * next activation. A separate step reads the shared StateStore and, for slab members, builds a
 * slab prestress editor on first need, hiding the discrete strand editor. Placement rejections
 * from the view model show a callout on the strand table cell they name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Prestress;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using Microsoft.Extensions.DependencyInjection;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Prestress;

/// <summary>
/// Thin view binding <see cref="PrestressingViewModel"/>.
/// No business logic / math in code-behind.
/// </summary>
public partial class PrestressingView : ReactiveUserControl<PrestressingViewModel>
{
    /// <summary>
    /// Only XAML setup runs at construction; every binding waits for activation, because ViewModel
    /// may not be assigned yet.
    /// </summary>
    public PrestressingView()
    {
        InitializeComponent();

        // The popup's capped width (CalculationInfoPopup.MaxWidth). The popup
        // widens only while open, never past this cap.
        double percentLossPopupCap = PercentLossInfoPopup.MaxWidth;

        // The percent-loss cap is read once, before this handler, because the binding below
        // rewrites PercentLossInfoPopup.MaxWidth; reading it on a later activation would return an
        // earlier computed width instead of the original cap.
        this.WhenActivated(disposables =>
        {
            // DataContext follows ViewModel so markup bindings resolve against the same instance
            // the code bindings use.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

            // With no view model at activation, nothing below is wired, not even the member-type
            // swap; a view model assigned later gets only the DataContext until the view is
            // activated again.
            if (ViewModel is null) return;

            // The member-type swap is wired first and shares the same disposables, so its slab
            // view model is torn down with the rest of this scope.
            SetupMemberTypeSwap(disposables);

            // Tendon system: selectable combo or read-only text.
            this.WhenAnyValue(x => x.ViewModel!.IsSystemSelectorEnabled)
                .Subscribe(selectable =>
                {
                    // The combo and the read-only text take opposite visibility from the same
                    // flag, so exactly one of them shows.
                    SystemComboBox.Visibility = selectable.ToVisibility();
                    SystemReadOnlyText.Visibility = (!selectable).ToVisibility();
                })
                .DisposeWith(disposables);

            // Grade names only feed the list; the selected grade is pushed separately below.
            this.OneWayBind(ViewModel, x => x.GradeNames, x => x.GradeComboBox.ItemsSource)
                .DisposeWith(disposables);
            // The transfer list is the source of the items the transfer combo selection is matched
            // against further down.
            this.OneWayBind(ViewModel, x => x.TransferCombinations, x => x.TransferComboBox.ItemsSource)
                .DisposeWith(disposables);

            // ── Strands & grade ──
            this.WhenAnyValue(x => x.ViewModel!.GradeNames, x => x.ViewModel!.StrandGrade)
                .Subscribe(pair =>
                {
                    // Both the list and the grade trigger this, so when GradeNames is replaced and
                    // the combo's selection is lost, the current grade is selected again.
                    GradeComboBox.SelectedItem = pair.Item2;
                })
                .DisposeWith(disposables);

            GradeComboBox.Events().SelectionChanged.Subscribe(_ =>
                {
                    // Only string selections reach the view model; a null selection, such as while
                    // the items are being swapped, leaves StrandGrade unchanged.
                    if (GradeComboBox.SelectedItem is string g) ViewModel.StrandGrade = g;
                })
                .DisposeWith(disposables);

            // Scalar edits.
            this.Bind(ViewModel, x => x.DefaultStrandArea, x => x.AreaNumberBox.Value)
                .DisposeWith(disposables);
            // Like the other Bind calls here, this is two-way: typing updates the view model and
            // view-model changes refresh the box.
            this.Bind(ViewModel, x => x.IndividualStrandDiameter, x => x.StrandDiameterNumberBox.Value)
                .DisposeWith(disposables);
            this.Bind(ViewModel, x => x.DefaultInitialStress, x => x.InitialStressNumberBox.Value)
                .DisposeWith(disposables);
            this.Bind(ViewModel, x => x.DuctDiameter, x => x.DuctDiameterNumberBox.Value)
                .DisposeWith(disposables);

            // ── Transfer ──
            this.Bind(ViewModel, x => x.AgeAtTransfer, x => x.AgeNumberBox.Value)
                .DisposeWith(disposables);
            this.Bind(ViewModel, x => x.StrengthAtTransfer, x => x.TransferStrengthNumberBox.Value)
                .DisposeWith(disposables);
            this.Bind(ViewModel, x => x.DistanceFromMemberEnd, x => x.DistanceFromMemberEndNumberBox.Value)
                .DisposeWith(disposables);
            this.Bind(ViewModel, x => x.ReleaseTensileStrength, x => x.ReleaseTensileStrengthNumberBox.Value)
                .DisposeWith(disposables);

            // ── Losses: manual inputs ──
            this.Bind(ViewModel, x => x.ManualElasticLoss, x => x.ElasticLossNumberBox.Value)
                .DisposeWith(disposables);
            this.Bind(ViewModel, x => x.ManualTimeDependentLoss, x => x.TimeDependentLossNumberBox.Value)
                .DisposeWith(disposables);

            // ── Mouse-wheel stepping via the shared helper ──
            NumberBoxHelper.SubscribeMouseWheel(AreaNumberBox).DisposeWith(disposables);
            // Each wheel subscription is disposed with the activation scope, so reactivating the
            // view does not stack duplicate wheel handlers on a box.
            NumberBoxHelper.SubscribeMouseWheel(StrandDiameterNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(InitialStressNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(DuctDiameterNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(AgeNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(TransferStrengthNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(DistanceFromMemberEndNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(ReleaseTensileStrengthNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(ElasticLossNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(TimeDependentLossNumberBox).DisposeWith(disposables);

            // Relaxation class: segment value is the class number as invariant text.
            this.WhenAnyValue(x => x.ViewModel!.RelaxationClass)
                .Subscribe(rc => RelaxationSegment.SelectedValue =
                    ((int)rc).ToString(System.Globalization.CultureInfo.InvariantCulture))
                .DisposeWith(disposables);
            // The reverse of the write above: a segment value of "2" parses to 2 and is cast back
            // to the enum, so segment values must be the enum's integers written in invariant
            // form; null selections are skipped so the class is never reset by a cleared segment.
            this.WhenAnyValue(x => x.RelaxationSegment.SelectedValue)
                .Where(v => v is not null)
                .Subscribe(v => ViewModel.RelaxationClass = (RelaxationClass)int.Parse(v!, System.Globalization.CultureInfo.InvariantCulture))
                .DisposeWith(disposables);

            // ── Tendon system ──
            // System: index mirror of TendonSystemKind.
            this.WhenAnyValue(x => x.ViewModel!.SystemType)
                .Subscribe(t =>
                {
                    // The combo's item order must match the enum's numeric order, because the
                    // index and the enum value are cast directly into each other here and in the
                    // selection handler below.
                    SystemComboBox.SelectedIndex = (int)t;
                    // The duct row is shown for every system other than pre-tensioned, while the
                    // transfer-increase row is shown only for pre-tensioned.
                    DuctDiameterRow.Visibility = (t != TendonSystemKind.PreTensioned).ToVisibility();
                    TransferCompressionIncreaseRow.Visibility =
                        (t == TendonSystemKind.PreTensioned).ToVisibility();
                    // One visibility value drives the four member-end and strand-release elements,
                    // so they always appear and disappear together with pre-tensioning.
                    var member = (t == TendonSystemKind.PreTensioned).ToVisibility();
                    DistanceFromMemberEndRow.Visibility = member;
                    DistanceFromMemberEndNote.Visibility = member;
                    StrandReleaseRow.Visibility = member;
                    StrandReleaseNote.Visibility = member;
                })
                .DisposeWith(disposables);

            // The release tensile strength row follows its own view-model flag, not the system
            // type, so it can be hidden even for a pre-tensioned system.
            this.WhenAnyValue(x => x.ViewModel!.ReadsReleaseTensileStrength)
                .Subscribe(reads =>
                {
                    // Row and note share the flag so a note never shows without its input.
                    ReleaseTensileStrengthRow.Visibility = reads.ToVisibility();
                    ReleaseTensileStrengthNote.Visibility = reads.ToVisibility();
                })
                .DisposeWith(disposables);

            // The toggle's IsChecked is bound two-way, so the user's choice and later view-model
            // changes both reach the other side.
            this.Bind(ViewModel, x => x.AllowTransferCompressionIncrease, x => x.TransferCompressionIncreaseToggle.IsChecked)
                .DisposeWith(disposables);

            // SelectedIndex is -1 while the combo has no selection; the filter keeps that from
            // being cast into an enum value.
            SystemComboBox.Events().SelectionChanged
                .Where(_ => SystemComboBox.SelectedIndex >= 0)
                .Subscribe(_ => ViewModel.SystemType = (TendonSystemKind)SystemComboBox.SelectedIndex)
                .DisposeWith(disposables);

            // The strand table shows the strand count only for post-tensioning.
            this.WhenAnyValue(x => x.ViewModel!.IsPostTensioned)
                .Subscribe(pt =>
                {
                    // The strand count column follows IsPostTensioned, not SystemType, so it
                    // depends only on that flag.
                    StrandTable.ShowsStrandCount = pt;
                })
                .DisposeWith(disposables);

            // The chip flags are moved onto the UI thread before touching the table, since a
            // control may only be changed there.
            this.WhenAnyValue(x => x.ViewModel!.Placement.AnyVisibleErrorChip)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(any => StrandTable.ShowsPlacementDots = any)
                .DisposeWith(disposables);

            // Cover-violation chips in the table follow the view model's own flag, independently
            // of the placement chips above.
            this.WhenAnyValue(x => x.ViewModel!.AnyVisibleCoverViolationChip)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(any => StrandTable.ShowsCoverChips = any)
                .DisposeWith(disposables);

            // Detailing & clearance checks, sourced from the cover service.
            void CheckStrandSource(PrestressingViewModel? vm) =>
                DetailingChecksControl.DataContext = vm?.Cover;
            // The checks control gets the cover object as its DataContext, or null when there is
            // no view model, so item templates bind against the cover rather than this view model.
            this.WhenAnyValue(x => x.ViewModel).Subscribe(CheckStrandSource).DisposeWith(disposables);
            this.OneWayBind(ViewModel, x => x.Cover.DetailingChecks, x => x.DetailingChecksControl.ItemsSource)
                .DisposeWith(disposables);
            // An empty check list collapses the whole section; one or more checks make it visible.
            this.WhenAnyValue(x => x.ViewModel!.Cover.DetailingChecks)
                .Select(checks => checks.Count > 0 ? Visibility.Visible : Visibility.Collapsed)
                .Subscribe(vis => DetailingChecksSection.Visibility = vis)
                .DisposeWith(disposables);

            // Transfer combination: none selected means prestress only.
            this.WhenAnyValue(x => x.ViewModel!.SelectedTransferCombination)
                .Subscribe(item =>
                {
                    // Setting SelectedItem to null clears the combo, which represents a
                    // prestress-only transfer.
                    TransferComboBox.SelectedItem = item;
                    // The prestress-only button appears only while a combination is chosen;
                    // clicking it sets the selection to null, which hides the button again through
                    // this handler.
                    PrestressOnlyButton.Visibility = (item is not null).ToVisibility();
                })
                .DisposeWith(disposables);

            // A selection that is not a load case item, or no selection, becomes null, the same as
            // prestress only.
            TransferComboBox.Events().SelectionChanged
                .Subscribe(_ => ViewModel.SelectedTransferCombination = TransferComboBox.SelectedItem as LoadCaseItemViewModel)
                .DisposeWith(disposables);

            // Clicking does not touch the combo directly; the null assignment reaches it through
            // the handler above.
            PrestressOnlyButton.Events().Click
                .Subscribe(_ => ViewModel.SelectedTransferCombination = null)
                .DisposeWith(disposables);

            // Transfer strength: stated directly or derived from the age.
            this.WhenAnyValue(x => x.ViewModel!.IsTransferByStrength)
                .Subscribe(stated =>
                {
                    // The toggle's values are compared as the exact strings "Stated" and
                    // "FromAge"; in the handler below, any value other than "Stated" means
                    // strength from age.
                    TransferBasisToggle.SelectedValue = stated ? "Stated" : "FromAge";
                    // The strength box and its unit are hidden when the strength comes from the
                    // age, but the box stays bound to StrengthAtTransfer.
                    TransferStrengthNumberBox.Visibility = stated.ToVisibility();
                    TransferStrengthUnit.Visibility = stated.ToVisibility();
                })
                .DisposeWith(disposables);

            // This listens to the user selection event rather than to SelectedValue, unlike the
            // loss-mode toggle below.
            TransferBasisToggle.Events().UserSelectionChanged
                .Where(v => v is not null)
                .Subscribe(v => ViewModel.IsTransferByStrength = v == "Stated")
                .DisposeWith(disposables);

            // The segment is driven by the StrandRelease stream and user picks are written back
            // through the lambda; the returned disposable ties both directions to the activation
            // scope.
            SegmentedChoiceBinding.Bind(
                    StrandReleaseSegment,
                    this.WhenAnyValue(x => x.ViewModel!.StrandRelease),
                    release => ViewModel.StrandRelease = release)
                .DisposeWith(disposables);

            // Loss mode: manual inputs or computed losses.
            this.WhenAnyValue(x => x.ViewModel!.IsManualLoss)
                .Subscribe(manual =>
                {
                    // Manual shows the input panel and hides the computed-loss hint; computed does
                    // the reverse.
                    LossModeToggle.SelectedValue = manual ? "Manual" : "Computed";
                    ManualLossPanel.Visibility = manual.ToVisibility();
                    ComputedLossHint.Visibility = (!manual).ToVisibility();
                })
                .DisposeWith(disposables);

            // Because this observes SelectedValue itself, the assignment above also feeds back
            // here and sets IsManualLoss to the value it already holds.
            this.WhenAnyValue(x => x.LossModeToggle.SelectedValue)
                .Where(v => v is not null)
                .Subscribe(v => ViewModel.IsManualLoss = v == "Manual")
                .DisposeWith(disposables);

            // Strand table is row data: it binds the view model's strand rows directly.
            this.OneWayBind(ViewModel, x => x.Strands, x => x.StrandTable.Strands)
                .DisposeWith(disposables);

            // HasStrands is passed in its own binding, alongside the row collection bound just
            // above.
            this.OneWayBind(ViewModel, x => x.HasStrands, x => x.StrandTable.HasStrands)
                .DisposeWith(disposables);

            // Selection is two-way, so selecting a row in the table and setting SelectedStrand in
            // the view model stay in step.
            this.Bind(ViewModel, x => x.SelectedStrand, x => x.StrandTable.SelectedStrand)
                .DisposeWith(disposables);

            // The table gets the add and remove commands from the view model, so their can-execute
            // state comes from the view model too.
            this.OneWayBind(ViewModel, x => x.AddStrandCommand, x => x.StrandTable.AddCommand)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, x => x.RemoveStrandCommand, x => x.StrandTable.RemoveCommand)
                .DisposeWith(disposables);
            // Removing one strand and removing the selection are separate commands, each bound to
            // its own table property.
            this.OneWayBind(ViewModel, x => x.RemoveSelectedStrandsCommand, x => x.StrandTable.RemoveSelectedCommand)
                .DisposeWith(disposables);

            // Prestress sections show only for a prestressed section.
            this.WhenAnyValue(x => x.ViewModel!.IsPrestressed, x => x.ViewModel!.IsPostTensioned)
                .Subscribe(t =>
                {
                    // The four prestress sections follow IsPrestressed alone; the loss scope note
                    // needs both flags, so it shows only for a prestressed, post-tensioned
                    // section.
                    var (pre, post) = t;
                    TendonSystemSection.Visibility = pre.ToVisibility();
                    TransferSection.Visibility = pre.ToVisibility();
                    LossesSection.Visibility = pre.ToVisibility();
                    PrestressLossesSection.Visibility = pre.ToVisibility();
                    LossScopeNote.Visibility = (pre && post).ToVisibility();
                })
                .DisposeWith(disposables);

            // Here StrandPatterns is the view's pattern control, while the handler below reads the
            // view model's StrandPatterns band; the two share a name but are different objects.
            this.OneWayBind(ViewModel, x => x.PickStrandRungCommand, x => x.StrandPatterns.RungCommand)
                .DisposeWith(disposables);

            // Both pattern commands come from the view model and are handed to the same pattern
            // control.
            this.OneWayBind(ViewModel, x => x.PickStrandAlternativeCommand, x => x.StrandPatterns.AlternativeCommand)
                .DisposeWith(disposables);

            // Strand-pattern band, its published group and the provenance popup.
            this.WhenAnyValue(x => x.ViewModel!.StrandPatterns)
                .Subscribe(band =>
                {
                    // A null band hides the whole band and, through the null-conditional reads,
                    // clears the strip, heading and provenance too.
                    StrandPatternsBand.Visibility = (band is not null).ToVisibility();
                    // The published strip may be null even when the band exists; the group below
                    // is then collapsed.
                    StrandPatterns.Strip = band?.Published;
                    PublishedStrandPatternsGroup.Visibility = (band?.Published is not null).ToVisibility();
                    PublishedStrandPatternsHeading.Text = band?.PublishedHeading;
                    // The provenance popup hangs on the heading's "?".
                    StrandPatternsProvenance.Text = band?.Provenance;
                    // InfoContent is the provenance text element itself, and null when there is no
                    // provenance, so the header offers no info content in that case.
                    StrandsHeader.InfoContent = band?.Provenance is null ? null : StrandPatternsProvenance;
                })
                .DisposeWith(disposables);

            // Grade-divergence note.
            this.OneWayBind(ViewModel, x => x.StrandGradeWarning, x => x.StrandGradeWarning.Text)
                .DisposeWith(disposables);
            // Each note's text is bound one-way straight to a view-model string.
            this.OneWayBind(ViewModel, x => x.StrandPatternNote, x => x.StrandPatternNote.Text)
                .DisposeWith(disposables);
            // The initial stress and transfer strength source notes show where the current value
            // came from, as given by the view model.
            this.OneWayBind(ViewModel, x => x.InitialStressSource, x => x.InitialStressSourceNote.Text)
                .DisposeWith(disposables);
            // Like the note above, a view-model change refreshes this text.
            this.OneWayBind(ViewModel, x => x.StrengthAtTransferSource, x => x.TransferStrengthSourceNote.Text)
                .DisposeWith(disposables);

            // ── Computed losses ──
            this.OneWayBind(ViewModel, x => x.LossProjection.InitialStress, x => x.SigmaP0Row.Value).DisposeWith(disposables);
            // Each computed-loss row binds one value of the loss projection, so replacing the
            // projection refreshes every row at once.
            this.OneWayBind(ViewModel, x => x.LossProjection.ElasticShorteningLoss, x => x.ElasticLossRow.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, x => x.LossProjection.SigmaPm0, x => x.SigmaPm0Row.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, x => x.LossProjection.TimeDependentLoss, x => x.TimeDependentRow.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, x => x.LossProjection.SigmaPmInfinity, x => x.SigmaPmInfinityRow.Value).DisposeWith(disposables);
            // The percentage loss has its own row beside the stress values above.
            this.OneWayBind(ViewModel, x => x.LossProjection.PercentageLoss, x => x.PercentLossRow.Value).DisposeWith(disposables);
            // Topping shrinkage row: shown only when the projection carries one.
            this.OneWayBind(ViewModel, x => x.LossProjection.ToppingShrinkage, x => x.ToppingShrinkageRow.Value)
                .DisposeWith(disposables);
            // The row's visibility comes from HasToppingShrinkage through the converter lambda, so
            // the value binding above can hold a value the user never sees.
            this.OneWayBind(ViewModel, x => x.LossProjection.HasToppingShrinkage, x => x.ToppingShrinkageRow.Visibility,
                    has => has.ToVisibility())
                .DisposeWith(disposables);

            // Each loss row carries its own "?" calculation popup.
            this.OneWayBind(ViewModel, x => x.SigmaP0PopupContent, x => x.SigmaP0InfoPopup.ContentSnapshot).DisposeWith(disposables);
            // Each popup's ContentSnapshot binds to its own view-model property, one popup per
            // row.
            this.OneWayBind(ViewModel, x => x.ElasticLossPopupContent, x => x.ElasticLossInfoPopup.ContentSnapshot).DisposeWith(disposables);
            this.OneWayBind(ViewModel, x => x.SigmaPm0PopupContent, x => x.SigmaPm0InfoPopup.ContentSnapshot).DisposeWith(disposables);
            this.OneWayBind(ViewModel, x => x.TimeDependentPopupContent, x => x.TimeDependentInfoPopup.ContentSnapshot).DisposeWith(disposables);
            this.OneWayBind(ViewModel, x => x.SigmaPmInfinityPopupContent, x => x.SigmaPmInfinityInfoPopup.ContentSnapshot).DisposeWith(disposables);
            this.OneWayBind(ViewModel, x => x.PercentLossPopupContent, x => x.PercentLossInfoPopup.ContentSnapshot).DisposeWith(disposables);

            // The topping popup is bound even while its row is hidden.
            this.OneWayBind(ViewModel, x => x.ToppingShrinkagePopupContent, x => x.ToppingShrinkageInfoPopup.ContentSnapshot).DisposeWith(disposables);

            // The percent-loss popup grows with its content, capped at its default width.
            this.OneWayBind(ViewModel, x => x.PercentLossPopupContent, x => x.PercentLossInfoPopup.MaxWidth,
                    content => CalculationInfoPopupWidth.MaxWidthFor(content, percentLossPopupCap))
                .DisposeWith(disposables);

            // Projection notes feed a plain item list; the list is replaced whenever the
            // projection is.
            this.OneWayBind(ViewModel, x => x.LossProjection.Notes, x => x.LossNotesItems.ItemsSource)
                .DisposeWith(disposables);

            // No computable projection → a state line in the results slot.
            this.WhenAnyValue(x => x.ViewModel!.LossProjection)
                .Subscribe(p =>
                {
                    // HasLosses chooses between the results and the empty-state line, so exactly
                    // one of them is visible.
                    LossResultsContent.Visibility = p.HasLosses.ToVisibility();
                    LossEmptyState.Visibility = (!p.HasLosses).ToVisibility();
                    // The empty-state text is set even when results show; it is simply hidden
                    // then.
                    LossEmptyState.LiteralText = p.EmptyNote;
                    // A projection that cannot be computed is shown as a warning; any other empty
                    // state, such as missing inputs, is shown as information.
                    LossEmptyState.Severity = p.IsNotComputable ? StatusSeverity.Warning : StatusSeverity.Info;
                })
                .DisposeWith(disposables);

            // While losses are being recomputed the results dim.
            this.WhenAnyValue(x => x.ViewModel!.LossesInFlight)
                .Subscribe(inFlight => LossResultsContent.Opacity = inFlight ? 0.45 : 1.0)
                .DisposeWith(disposables);

            // Copy toast for every calculation popup.
            AnchoredToastHelper.SubscribeCopyToast(SigmaP0InfoPopup).DisposeWith(disposables);
            // Each calculation popup gets its own copy-toast subscription, all disposed with the
            // activation scope.
            AnchoredToastHelper.SubscribeCopyToast(ElasticLossInfoPopup).DisposeWith(disposables);
            AnchoredToastHelper.SubscribeCopyToast(SigmaPm0InfoPopup).DisposeWith(disposables);
            AnchoredToastHelper.SubscribeCopyToast(TimeDependentInfoPopup).DisposeWith(disposables);
            AnchoredToastHelper.SubscribeCopyToast(SigmaPmInfinityInfoPopup).DisposeWith(disposables);
            AnchoredToastHelper.SubscribeCopyToast(PercentLossInfoPopup).DisposeWith(disposables);
            AnchoredToastHelper.SubscribeCopyToast(ToppingShrinkageInfoPopup).DisposeWith(disposables);

            // A rejected placement is surfaced, never a silent edit — the callout
            // is driven by the rejection event.
            disposables.Add(Disposable.Create(PlacementRejectCallout.Dismiss));
            // WhenAnyObservable switches to the new view model's rejection stream whenever
            // ViewModel changes; each rejection is marshalled to the UI thread and shown at its
            // cell, and the dismiss registered just above closes any open callout on deactivation.
            this.WhenAnyObservable(x => x.ViewModel!.PlacementRejected)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(r => PlacementRejectCallout.Show(ResolveStrandCell(r), r.Message))
                .DisposeWith(disposables);

        });
    }

    /// <summary>The cell the rejection names, resolved against the strand rows.</summary>
    private FrameworkElement? ResolveStrandCell(
        ZalroNo.Section.Core.ViewModels.Reinforcement.ReinforcementPlacementRejection rejection)
    {
        // The strand is matched by Id against the rejection's piece id; with no view model or no
        // matching strand the result is null.
        var strand = ViewModel?.Strands.FirstOrDefault(s => s.Id == rejection.PieceId);
        // The cell is looked up by the edited field within that strand's row; a null cell is
        // passed to the callout as is.
        return strand is null ? null : StrandTable.CellFor(strand, rejection.EditedField);
    }

    /// <summary>
    /// Member-type swap: subscribe to StateStore.IsSlab; on true, lazy-load
    /// SlabPrestressView into the editor slot while hiding the discrete strand
    /// editor. Symmetric on false. Disposal rides the outer WhenActivated
    /// scope's CompositeDisposable, so the slab VM is disposed deterministically.
    /// </summary>
    private void SetupMemberTypeSwap(CompositeDisposable disposables)
    {
        // When not running under the App and no test services are set, the swap is never wired, so
        // the discrete strand editor keeps its markup visibility and the slab editor never
        // appears.
        if (Application.Current is not App && App.TestServices is null)
            return;

        // The store and the services needed by the slab view model are resolved once per
        // activation, before any slab state arrives.
        var store = App.Services.GetRequiredService<StateStore>();
        var sectionProvider = App.Services.GetRequiredService<ZalroNo.Section.Core.Services.IConcreteSectionProvider>();
        var coverAdequacy = App.Services.GetRequiredService<ZalroNo.Section.Core.Services.ICoverAdequacyService>();
        var conventionSource = App.Services.GetRequiredService<ZalroNo.Section.Core.Services.ICoordinateConventionSource>();
        var validityProvider = App.Services.GetRequiredService<ZalroNo.Section.Core.Validation.IReinforcementValidityProvider>();

        // Only two facts are kept, whether the member is a slab and whether the system is
        // pre-tensioned, and DistinctUntilChanged drops repeats, so a state change that alters
        // neither does not re-run the handler.
        store.State
            .Select(s => (s.IsSlab, Pre: s.Prestressing.System is TendonSystem.PreTensioned))
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(x =>
            {
                var (isSlab, isPre) = x;

                // The slab editor is built only the first time a slab state arrives while the host
                // is empty; switching back to a non-slab member hides it but keeps it alive.
                if (isSlab && SlabPrestressEditorHost.Content is null)
                {
                    // The view model created here is the one the cleanup below disposes.
                    _slabViewModel = new SlabPrestressViewModel(
                        store,
                        coverAdequacy,
                        validityProvider,
                        conventionSource, sectionProvider);

                    // Host content and the field hold the same slab view model, so clearing the
                    // content and disposing the field in the cleanup end that instance together.
                    SlabPrestressEditorHost.Content = new SlabPrestressView
                    {
                        ViewModel = _slabViewModel,
                    };
                }

                // Slab members hide the discrete editor and the strand area row; non-slab members
                // show them and hide the slab host.
                DiscreteStrandEditor.Visibility = (!isSlab).ToVisibility();
                StrandAreaRow.Visibility = (!isSlab).ToVisibility();
                // The strand diameter row needs both conditions: a non-slab member with a
                // pre-tensioned system.
                StrandDiameterRow.Visibility = (!isSlab && isPre).ToVisibility();
                SlabPrestressEditorHost.Visibility = isSlab.ToVisibility();
            })
            .DisposeWith(disposables);

        // On deactivation the host is emptied and the slab view model disposed, so the next
        // activation's first slab state builds a fresh one through the Content null check.
        Disposable.Create(() =>
        {
            SlabPrestressEditorHost.Content = null;
            _slabViewModel?.Dispose();
            _slabViewModel = null;
        }).DisposeWith(disposables);
    }

    /// <summary>
    /// Holds only the slab view model built by the member-type swap; it stays null until a slab
    /// state first arrives and is reset to null on deactivation.
    /// </summary>
    private SlabPrestressViewModel? _slabViewModel;
}
