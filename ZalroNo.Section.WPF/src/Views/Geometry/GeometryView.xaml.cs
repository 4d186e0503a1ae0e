/*
 * Wires a geometry editor panel to its view model: the section type segments, the dimension number
 * fields, the profile sheet and annex banner, the sawing offer, the topping panel, the section
 * preview and the computed property rows. All bindings and subscriptions are created inside
 * WhenActivated and added to one CompositeDisposable, so they end together when the view
 * deactivates. A seven-entry table pairs each number field with its Dimension. That table is
 * reused for the shared ceiling, for reporting clamps, for preview highlighting on focus, and for
 * focusing a field when the preview is clicked. The picker, import and outline editor windows open
 * when the matching view model flag becomes true.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalroNo.Section.WPF.Behaviors;
using ZalroNo.Desktop.Controls;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.PrefabCatalog;
using ZalroNo.Section.Core;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.WPF.ViewModels.Geometry;
using ZalroNo.UI.Controls;
using ZalroNo.Section.WPF.Helpers;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Geometry;

/// <summary>
/// The Properties tab's left column: it groups segment, width, and height for easy editing.
/// </summary>
public partial class GeometryView : ReactiveUserControl<GeometryViewModel>
{
    /// <summary>Dormant sawn-width offer: while it is false the layout switch keeps
    /// <see cref="SawnWidthPanel"/> hidden.</summary>
    public static readonly bool OffersSawingToWidth = false;
    /// <summary>
    /// The raised-to-minimum copy is formatted with an empty value and stripped of a trailing
    /// period and spaces, so ClampedUp can match real notes by prefix.
    /// </summary>
    private static readonly string RaisedNote =
        NumberFieldCopy.RaisedToMinimum(string.Empty).TrimEnd('.').TrimEnd();
    /// <summary>
    /// Built the same way from the lowered-to-maximum copy. ClampedUp tests RaisedNote first, so a
    /// note that starts with both prefixes counts as clamped up.
    /// </summary>
    private static readonly string LoweredNote =
        NumberFieldCopy.LoweredToMaximum(string.Empty).TrimEnd('.').TrimEnd();

    // A clamp note is recognised by its stable prefix, never the full copy:
    // a raised note means clamped up, a lowered note means clamped down.
    private static bool? ClampedUp(string note) =>
        note is null ? null
            : note.StartsWith(RaisedNote, StringComparison.Ordinal) ? true
            : note.StartsWith(LoweredNote, StringComparison.Ordinal) ? false
            : null;

    /// <summary>
    /// Holds the picker window while it exists. Its Closed handler and the failure path clear it,
    /// which lets OpenPickerWindow tell a loaded window from a closed one.
    /// </summary>
    private ZalroNo.Section.WPF.Windows.SectionPickerWindow? _pickerWindow;

    public GeometryView()
    {
        // Must run before anything else, because the fields listed by NumberBoxByDimension are
        // created here and would be null before it.
        InitializeComponent();

        foreach (var (box, _) in NumberBoxByDimension())
        {
            // Gives all seven fields the same ceiling of 100000 once, at construction. The web
            // width field's ceiling is later replaced whenever WebWidthMaximum is bound.
            box.Maximum = 100_000;
        }

        // Everything in this block runs on each activation, and everything added to disposables is
        // torn down on deactivation, so reactivating does not stack handlers.
        this.WhenActivated(disposables =>
        {
            // The segment cards follow the picker's own segment order.
            this.OneWayBind(ViewModel, vm => vm.Picker.Segments, v => v.SectionTypeSegments.ItemsSource)
                .DisposeWith(disposables);
            // Selection follows the view model; only a user's pick activates a segment.
            this.WhenAnyValue(x => x.ViewModel!.Picker.SelectedSegmentValue)
                .Subscribe(CheckSegment)
                .DisposeWith(disposables);
            // Null selections are dropped before they reach ActivateSegment.
            SectionTypeSegments.Events().UserSelectionChanged
                .WhereNotNull()
                .SubscribeResilient(ActivateSegment)
                .DisposeWith(disposables);
            // WhenAnyValue emits the current value on subscribe, so a flag that is already true
            // opens the picker as soon as the view activates. False values are ignored here.
            this.WhenAnyValue(x => x.ViewModel!.Picker.IsWindowOpen)
                .Where(isOpen => isOpen)
                .SubscribeResilient(_ => OpenPickerWindow())
                .DisposeWith(disposables);
            // Switch follows the Import of whichever view model is current and drops the old one's
            // IsOpen stream on a swap. A view model without Import contributes an empty stream, so
            // nothing opens.
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .Select(vm => vm.Import is not { } import
                    ? Observable.Empty<bool>()
                    : import.WhenAnyValue(i => i.IsOpen))
                .Switch()
                .Where(isOpen => isOpen)
                .SubscribeResilient(_ => OpenImportWindow())
                .DisposeWith(disposables);
            // The picked profile's sheet, its notes and its correction offer.
            this.OneWayBind(ViewModel, vm => vm.ProfileSheet, v => v.ProfileSheet.Sheet)
                .DisposeWith(disposables);
            // The standing and withdrawal notes, the concrete grade, its warning and the
            // correction offer all go to the same profile sheet control.
            this.OneWayBind(ViewModel, vm => vm.ProfileStandingNote, v => v.ProfileSheet.StandingNote)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ProfileWithdrawalNote, v => v.ProfileSheet.WithdrawalNote)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.CurrentConcreteGrade, v => v.ProfileSheet.CurrentConcreteGrade)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ProfileConcreteWarning, v => v.ProfileSheet.ConcreteWarning)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ProfileCorrectionOffer, v => v.ProfileSheet.CorrectionOffer)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.TakeProfileCorrectionCommand,
                    v => v.ProfileSheet.CorrectionActionCommand)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.DismissProfileCorrectionCommand,
                    v => v.ProfileSheet.CorrectionDismissCommand)
                .DisposeWith(disposables);
            // The annex offer banner, and the profile card that shows up only
            // once a profile sheet is there.
            this.OneWayBind(ViewModel, vm => vm.ProfileAnnexOffer.Message, v => v.AnnexOfferBanner.Message)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ProfileAnnexOffer.ActionLabel, v => v.AnnexOfferBanner.ActionLabel)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.TakeAnnexOfferCommand, v => v.AnnexOfferBanner.ActionCommand)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.DismissAnnexOfferCommand, v => v.AnnexOfferBanner.CloseCommand)
                .DisposeWith(disposables);
            // The banner's visibility depends only on whether an offer object exists, not on
            // whether its Message is empty.
            this.WhenAnyValue(x => x.ViewModel!.ProfileAnnexOffer)
                .Subscribe(offer => AnnexOfferBanner.Visibility = (offer is not null).ToVisibility())
                .DisposeWith(disposables);
            // The card stays hidden while the view model has no profile sheet, even though its
            // notes are still bound.
            this.WhenAnyValue(x => x.ViewModel!.ProfileSheet)
                .Subscribe(sheet => ProfileCard.Visibility = (sheet is not null).ToVisibility())
                .DisposeWith(disposables);
            // The dimension rows show whatever labels the view model hands them.
            this.OneWayBind(ViewModel, vm => vm.WidthLabel, v => v.WidthRow.Label)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.HeightLabel, v => v.HeightRow.Label)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.DiameterLabel, v => v.DiameterRow.Label)
                .DisposeWith(disposables);
            // This label goes to a separate text block rather than a row label, matching the
            // flange width number box, which stands outside a row.
            this.OneWayBind(ViewModel, vm => vm.FlangeWidthLabel, v => v.FlangeWidthLabelText.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.FlangeDepthLabel, v => v.FlangeThicknessRow.Label)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.WebWidthLabel, v => v.WebWidthRow.Label)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.TotalHeightLabel, v => v.TotalHeightRow.Label)
                .DisposeWith(disposables);

            // These are two-way. An entry typed into a field writes to the view model, and view
            // model changes show in the field.
            this.Bind(ViewModel, vm => vm.Width, v => v.WidthRow.Value).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.Height, v => v.HeightRow.Value).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.FlangeWidth, v => v.FlangeWidthNumberBox.Value).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.FlangeThickness, v => v.FlangeThicknessRow.Value).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.WebWidth, v => v.WebWidthRow.Value).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.TotalHeight, v => v.TotalHeightRow.Value).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.Diameter, v => v.DiameterRow.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.DimensionSizeNote, v => v.DimensionSizeNote.Text)
                .DisposeWith(disposables);

            // Live limits from the view model.
            this.OneWayBind(ViewModel, vm => vm.TotalHeightMinimum,
                v => v.TotalHeightRow.Field.Minimum).DisposeWith(disposables);
            // Unlike the shared ceiling set in the constructor, these limits follow the view model
            // each time it changes them.
            this.OneWayBind(ViewModel, vm => vm.FlangeWidthMinimum,
                v => v.FlangeWidthNumberBox.Minimum).DisposeWith(disposables);
            // This overrides the constructor's 100000 ceiling for the web width field only.
            this.OneWayBind(ViewModel, vm => vm.WebWidthMaximum,
                v => v.WebWidthRow.Field.Maximum).DisposeWith(disposables);
            // A clamped commit is reported to the view model with the committed
            // value and the direction of the clamp.
            foreach (var (box, dimension) in NumberBoxByDimension())
            {
                // Each field's ClampNote is classified by prefix. Notes that match neither prefix,
                // and fields with no committed Value, are ignored. For example, a raised note with
                // a Value of 250 on the width field calls NoteClamp(Width, 250, true).
                box.WhenAnyValue(b => b.ClampNote)
                    .Subscribe(note =>
                    {
                        if (ClampedUp(note) is { } clampedUp && box.Value is { } committed)
                        {
                            ViewModel?.NoteClamp(dimension, committed, clampedUp);
                        }
                    })
                    .DisposeWith(disposables);
            }

            // The layout switch: T-section, circle, no typed dimensions, a stated
            // outline, or the sawn-width offer decide which panels show.
            this.WhenAnyValue(v => v.ViewModel!.IsTSection, v => v.ViewModel!.IsCircle, v => v.ViewModel!.HasNoTypedDimensions, v => v.ViewModel!.Boundary.IsShown, v => v.ViewModel!.Sawing.IsShown)
                .Subscribe(tuple =>
                {
                    // Five view model flags arrive as one tuple, so every panel is recomputed from
                    // the same snapshot whenever any of them changes.
                    var (isTSection, isCircle, hasNoTypedDimensions, showsStatedOutline, showsSawnWidth) = tuple;
                    // This gate also feeds the Continuation flag below, so the sawn-width state
                    // cannot affect the heading while the offer is off.
                    showsSawnWidth &= OffersSawingToWidth;
                    DimensionsHeader.Visibility = (!hasNoTypedDimensions).ToVisibility();
                    // The heading continues when typed dimensions exist or when the sawn-width
                    // panel shows.
                    SectionPropertiesHeading.Continuation = !hasNoTypedDimensions || showsSawnWidth;
                    SawnWidthPanel.Visibility = showsSawnWidth.ToVisibility();
                    // The common panel shows only when none of the four special cases holds. For
                    // example, a circle shows the circular panel alone. A stated outline hides the
                    // common panel and shows no dimension panel of its own here.
                    CommonDimensionsPanel.Visibility =
                        (!isTSection && !isCircle && !hasNoTypedDimensions && !showsStatedOutline).ToVisibility();
                    CircularDimensionsPanel.Visibility = isCircle.ToVisibility();
                    TSectionDimensionsPanel.Visibility = isTSection.ToVisibility();
                    // This switch sets the button to hidden on every change of the five inputs,
                    // whatever the command binding below allows.
                    EditOutlineButton.Visibility = false.ToVisibility();
                })
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.Boundary.OpenCommand, v => v.EditOutlineButton)
                .DisposeWith(disposables);

            // The sawing offer: width and edge are two-way, and the enabled state
            // and its reason come from the view model.
            this.Bind(ViewModel, vm => vm.Sawing.Width, v => v.SawnWidthNumberBox.Value).DisposeWith(disposables);
            // The edge is bound two-way by hand: the segment follows the view model's Edge stream,
            // and a user's choice is written back through the setter callback.
            SawnEdgeSegment.Bind(this.WhenAnyValue(x => x.ViewModel!.Sawing.Edge), edge => ViewModel!.Sawing.Edge = edge)
                .DisposeWith(disposables);
            // The width entry and the edge segment are enabled and disabled together.
            this.WhenAnyValue(x => x.ViewModel!.Sawing.IsEnabled)
                .Subscribe(enabled =>
                {
                    SawnWidthNumberBox.IsEnabled = enabled;
                    SawnEdgeSegment.IsEnabled = enabled;
                })
                .DisposeWith(disposables);
            // The hint shows for any non-null reason, including an empty string, and hides only
            // when the reason is null.
            this.WhenAnyValue(x => x.ViewModel!.Sawing.DisabledReason)
                .Subscribe(reason =>
                {
                    SawnWidthDisabledHint.Text = reason;
                    SawnWidthDisabledHint.Visibility = (reason is not null).ToVisibility();
                })
                .DisposeWith(disposables);
            // Plain notes the view model supplies as-is.
            this.OneWayBind(ViewModel, vm => vm.Sawing.Remaining, v => v.SawnRemainingNote.LiteralText)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.Sawing.SawnAway, v => v.SawnAwayNote.LiteralText)
                .DisposeWith(disposables);
            // A refused width shows its reason beside the entry; leaving this
            // view dismisses it.
            this.WhenAnyObservable(x => x.ViewModel!.Sawing.Refused)
                .Subscribe(reason => SawnWidthCallout.Show(SawnWidthNumberBox, reason))
                .DisposeWith(disposables);
            disposables.Add(Disposable.Create(SawnWidthCallout.Dismiss));

            // The topping bindings share this activation's disposables, so they end with the rest.
            BindTopping(disposables);

            // The outline editor window opens whenever the view model asks for it.
            this.WhenAnyValue(x => x.ViewModel!.Boundary.IsWindowOpen)
                .Where(isOpen => isOpen)
                .SubscribeResilient(_ => OpenOutlineEditorWindow())
                .DisposeWith(disposables);

            // The slab strip has no width of its own, so its width entry is disabled.
            this.WhenAnyValue(x => x.ViewModel!.IsSlabStrip)
                .Subscribe(isSlabStrip => WidthRow.Field.IsEnabled = !isSlabStrip)
                .DisposeWith(disposables);

            // The preview receives the set of dimensions it may offer for editing. Clicks on them
            // come back through DimensionClicked below.
            this.OneWayBind(ViewModel, vm => vm.EditableDimensions, v => v.SectionPreview.EditableDimensions)
                .DisposeWith(disposables);
            // Null geometries are skipped, so the preview keeps showing its last geometry instead
            // of being cleared.
            this.WhenAnyValue(x => x.ViewModel!.CurrentGeometry)
                .WhereNotNull()
                .Subscribe(geometry => SectionPreview.SectionGeometry = geometry)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.AreaText, v => v.AreaRow.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.WeightText, v => v.WeightRow.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.CentroidYText, v => v.CentroidYRow.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ElasticCentroidYText, v => v.ElasticCentroidYRow.Value)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IxxText, v => v.IxxRow.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IyyText, v => v.IyyRow.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.NotionalSizeText, v => v.NotionalSizeRow.Value)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.PerimeterText, v => v.PerimeterRow.Value)
                .DisposeWith(disposables);

            // This subscription changes the panel's opacity, and the error subscription below
            // changes its visibility. The two act on the panel independently.
            this.WhenAnyValue(x => x.ViewModel!.ArePropertiesInFlight)
                .Subscribe(inFlight =>
                {
                    SectionPropertiesPanel.Opacity = inFlight ? 0.45 : 1.0;
                    SectionPropertiesRecomputeBar.IsActive = inFlight;
                })
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.SectionPropertiesError, v => v.SectionPropertiesErrorBanner.Message)
                .DisposeWith(disposables);
            // A null or empty error shows the properties panel and hides the banner. Any non-empty
            // message swaps them.
            this.WhenAnyValue(x => x.ViewModel!.SectionPropertiesError)
                .Subscribe(error =>
                {
                    var hasError = !string.IsNullOrEmpty(error);
                    SectionPropertiesErrorBanner.Visibility = hasError.ToVisibility();
                    SectionPropertiesPanel.Visibility = (!hasError).ToVisibility();
                })
                .DisposeWith(disposables);

            // Each output's info popup, with its copy toast.
            this.OneWayBind(ViewModel, vm => vm.H0PopupContent, v => v.H0InfoPopupContent.ContentSnapshot)
                .DisposeWith(disposables);
            // Each popup gets its own copy-toast subscription, added to disposables so it ends
            // when the view deactivates.
            H0InfoPopupContent.SubscribeCopyToast().DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IxxPopupContent, v => v.IxxInfoPopupContent.ContentSnapshot)
                .DisposeWith(disposables);
            IxxInfoPopupContent.SubscribeCopyToast().DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IyyPopupContent, v => v.IyyInfoPopupContent.ContentSnapshot)
                .DisposeWith(disposables);
            IyyInfoPopupContent.SubscribeCopyToast().DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.WeightPopupContent, v => v.WeightInfoPopupContent.ContentSnapshot)
                .DisposeWith(disposables);
            WeightInfoPopupContent.SubscribeCopyToast().DisposeWith(disposables);

            // The handler is attached here and detached when the subscription is disposed, so
            // preview clicks stop reaching this view after deactivation.
            Observable.FromEvent<Dimension>(
                    h => SectionPreview.DimensionClicked += h,
                    h => SectionPreview.DimensionClicked -= h)
                .Subscribe(FocusDimensionInput)
                .DisposeWith(disposables);

            // Runs after the bindings, so the initial highlight check sees fields that are already
            // set up.
            TrackNumberBoxFocus(disposables);

            // Mouse wheel handling covers the same seven fields as the dimension table.
            WidthRow.Field.SubscribeMouseWheel().DisposeWith(disposables);
            HeightRow.Field.SubscribeMouseWheel().DisposeWith(disposables);
            DiameterRow.Field.SubscribeMouseWheel().DisposeWith(disposables);
            FlangeWidthNumberBox.SubscribeMouseWheel().DisposeWith(disposables);
            FlangeThicknessRow.Field.SubscribeMouseWheel().DisposeWith(disposables);
            WebWidthRow.Field.SubscribeMouseWheel().DisposeWith(disposables);
            TotalHeightRow.Field.SubscribeMouseWheel().DisposeWith(disposables);

            // Flange thickness steps by 25 and the other six fields step by 50.
            WidthRow.Field.SubscribeAdaptiveSmallChange(50).DisposeWith(disposables);
            HeightRow.Field.SubscribeAdaptiveSmallChange(50).DisposeWith(disposables);
            DiameterRow.Field.SubscribeAdaptiveSmallChange(50).DisposeWith(disposables);
            FlangeWidthNumberBox.SubscribeAdaptiveSmallChange(50).DisposeWith(disposables);
            FlangeThicknessRow.Field.SubscribeAdaptiveSmallChange(25).DisposeWith(disposables);
            WebWidthRow.Field.SubscribeAdaptiveSmallChange(50).DisposeWith(disposables);
            TotalHeightRow.Field.SubscribeAdaptiveSmallChange(50).DisposeWith(disposables);
        });
    }

    private void BindTopping(CompositeDisposable disposables)
    {
        // The whole topping panel follows IsShown, while the loading note below follows IsCast
        // alone.
        this.WhenAnyValue(x => x.ViewModel!.Topping.IsShown)
            .Subscribe(shown => StructuralToppingPanel.Visibility = shown.ToVisibility())
            .DisposeWith(disposables);
        this.WhenAnyValue(x => x.ViewModel!.Topping.IsCast)
            .Subscribe(cast => ToppingLoadingConditionsNote.Visibility = cast.ToVisibility())
            .DisposeWith(disposables);
        // The hint shows only when the topping is both shown and cast.
        this.WhenAnyValue(x => x.ViewModel!.Topping.IsShown, x => x.ViewModel!.Topping.IsCast)
            .Subscribe(t => SectionPropertiesWithoutToppingHint.Visibility = (t.Item1 && t.Item2).ToVisibility())
            .DisposeWith(disposables);
        // Each non-null view model hands its Topping to the rows control, so the rows follow a
        // view model swap.
        this.WhenAnyValue(x => x.ViewModel)
            .WhereNotNull()
            .Subscribe(vm => ToppingRows.ViewModel = vm.Topping)
            .DisposeWith(disposables);
    }

    private void CheckSegment(string? value)
    {
#pragma warning disable BZ0008
        // View model changes reach the control only by this direct assignment. A user's pick comes
        // back through UserSelectionChanged instead.
        SectionTypeSegments.SelectedValue = value;
#pragma warning restore BZ0008
    }

    private void ActivateSegment(string? value)
    {
        if (ViewModel is { } viewModel)
        {
            // The command runs fire-and-forget. Its result is not awaited before the overflow
            // check below.
            _ = viewModel.Picker.ActivateSegmentCommand.Execute(value).SubscribeResilient(_ => { });
            // The overflow entry is not a section: put the current selection back.
            if (value == "__more__")
            {
                // Falls back to an empty string when the picker has nothing selected.
                CheckSegment(viewModel.Picker.Selected?.Id ?? string.Empty);
            }
        }
    }

    private void OpenPickerWindow()
    {
        // Without a view model there is no picker to show, so the request is dropped.
        if (ViewModel is not { } viewModel)
        {
            return;
        }

        // Already open: bring it to the front rather than opening a second window.
        if (_pickerWindow is { IsLoaded: true })
        {
            _pickerWindow.Activate();
            return;
        }

        // Let outside-press popups know a dialog is opening over the owner.
        if (Window.GetWindow(this) is { } owner)
        {
            // The owner window is notified before the dialog is created and shown.
            OutsidePressClosesPopupBehavior.ADialogOpensOver(owner);
        }

        try
        {
            // The window is bound to the picker's own view model and owned by this view's window.
            _pickerWindow = new ZalroNo.Section.WPF.Windows.SectionPickerWindow(viewModel.Picker)
            {
                Owner = Window.GetWindow(this),
            };
            // Clearing the field on close means the next request builds a new window rather than
            // activating a closed one.
            _pickerWindow.Closed += (_, _) => _pickerWindow = null;
            // ShowDialog blocks until the window closes, so the Closed handler has already cleared
            // the field by the time it returns.
            _pickerWindow.ShowDialog();
        }
        catch
        {
            // A failure while the window is open still cancels the picker.
            _pickerWindow = null;
            // The picker is cancelled, and the original exception is then rethrown to the caller.
            _ = viewModel.Picker.CancelCommand.Execute().SubscribeResilient(_ => { });
            throw;
        }
    }

    /// <summary>Opens the outline editor window over this view's window.</summary>
    private void OpenOutlineEditorWindow()
    {
        // Returns quietly when there is no view model or it has no Boundary.
        if (ViewModel?.Boundary is not { } boundary)
        {
            return;
        }
        // Uses this view's window as the owner for the editor.
        ZalroNo.Section.WPF.Windows.OutlineEditorWindow.Show(Window.GetWindow(this), boundary);
    }

    private void OpenImportWindow()
    {
        // Returns quietly when there is no view model or it has no Import.
        if (ViewModel?.Import is not { } import)
        {
            return;
        }
        ZalroNo.Section.WPF.Windows.SectionImportWindow.Show(Window.GetWindow(this), import);
    }

    /// <summary>
    /// A dimension missing from the table makes FirstOrDefault return the default tuple, whose box
    /// is null. Callers must handle that null.
    /// </summary>
    private NumberField? NumberBoxByDimension(Dimension dimension) =>
        NumberBoxByDimension().FirstOrDefault(e => e.dimension == dimension).box;

    /// <summary>
    /// A new array is built on each call, in a fixed order. The order decides which entry
    /// FirstOrDefault returns.
    /// </summary>
    private (NumberField box, Dimension dimension)[] NumberBoxByDimension() =>
    [
        (WidthRow.Field, Dimension.Width),
        (HeightRow.Field, Dimension.Height),
        (DiameterRow.Field, Dimension.Diameter),
        (FlangeWidthNumberBox, Dimension.FlangeWidth),
        (FlangeThicknessRow.Field, Dimension.FlangeDepth),
        (WebWidthRow.Field, Dimension.WebWidth),
        (TotalHeightRow.Field, Dimension.TotalHeight),
    ];

    /// <summary>
    /// Ties keyboard focus in each number field to the preview's highlighted dimension.
    /// </summary>
    private void TrackNumberBoxFocus(CompositeDisposable disposables)
    {
        foreach (var (box, dimension) in NumberBoxByDimension())
        {
            Observable.FromEventPattern<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
                    h => box.IsKeyboardFocusWithinChanged += h,
                    h => box.IsKeyboardFocusWithinChanged -= h)
                .Subscribe(e =>
                {
                    // Losing focus clears the highlight only while it still names this field's
                    // dimension. For example, if height gains focus before width reports its loss,
                    // the height highlight survives.
                    if ((bool)e.EventArgs.NewValue)
                    {
                        SectionPreview.HighlightedDimension = dimension;
                    }
                    else if (SectionPreview.HighlightedDimension == dimension)
                    {
                        SectionPreview.HighlightedDimension = null;
                    }
                })
                .DisposeWith(disposables);

            // The event reports only changes, so a field that already has focus at activation is
            // highlighted here.
            if (box.IsKeyboardFocusWithin)
            {
                SectionPreview.HighlightedDimension = dimension;
            }
        }
    }

    /// <summary>
    /// Moves keyboard focus to the field for a dimension clicked in the preview.
    /// </summary>
    private void FocusDimensionInput(Dimension dimension)
    {
        var target = NumberBoxByDimension(dimension);
        // Dimensions with no field in the table are ignored.
        if (target is null)
        {
            return;
        }

        // Focusing is queued at Input priority rather than run inline, so it happens after the
        // dispatcher's current work.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
        {
            target.BringIntoView();
            target.Focus();
            // Focus moves to the inner TextBox, and its whole text is selected so that typing
            // replaces the value.
            if (FindVisualChild<TextBox>(target) is { } inner)
            {
                Keyboard.Focus(inner);
                inner.SelectAll();
            }
        }));
    }

    /// <summary>
    /// Searches the visual tree depth-first and returns the first match in child order.
    /// </summary>
    private static T? FindVisualChild<T>(System.Windows.DependencyObject? parent)
        where T : System.Windows.DependencyObject
    {
        for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is T match)
            {
                return match;
            }
            if (FindVisualChild<T>(child) is { } nested)
            {
                return nested;
            }
        }
        // Reached only when no descendant is of type T.
        return null;
    }
}
