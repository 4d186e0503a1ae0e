/*
 * Code-behind for a reactive control that edits a view model's shear links: bar diameter, bend
 * diameter, spacing, cover, legs or transverse spacing, cot theta, flange or ledge junction bars,
 * and steel grades. Inside one activation block it two-way binds number boxes, segmented choices
 * and a diameter combo box to the view model. It also toggles row visibility from the view model's
 * flags and feeds its messages, labels and commands to text blocks, a banner and a button. It
 * hands each grade picker its own view model and shows a custom grade dialog whenever either grade
 * editor reports it is open. All of this is tied to the activation's disposables, so it is torn
 * down on deactivation and rebuilt on the next activation.
 */
using System;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.UI.Controls;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Controls.StatusPatterns;
using ZalroNo.Section.WPF.Views.Dialogs;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Controls.Reinforcement;

public partial class LinksInput : ReactiveUserControl<ShearReinforcementViewModel>
{
    public LinksInput()
    {
        InitializeComponent();
        // Every subscription below is added to this activation's disposables, so deactivating the
        // control drops them all and activating it again builds them afresh against the current
        // view model.
        this.WhenActivated(disposables =>
        {
            // Setting the view model as DataContext lets bindings declared in the control's markup
            // resolve against it as well.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(disposables);
            // The combo box gets the offered diameters and the current text, and every text the
            // user commits is written straight back to DiameterText.
            BarDiameterComboBoxBinding.Bind(DiameterComboBox,
                    this.WhenAnyValue(x => x.ViewModel.DiameterOffers),
                    this.WhenAnyValue(x => x.ViewModel.DiameterText),
                    text => ViewModel.DiameterText = text)
                .DisposeWith(disposables);

            this.Bind(ViewModel, vm => vm.BendDiameter, v => v.BendDiameterNumberBox.Value)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ResetBendDiameterCommand, v => v.ResetBendDiameterButton)
                .DisposeWith(disposables);
            // The reset button appears only while the bend diameter is overridden, so there is
            // something to reset.
            this.WhenAnyValue(x => x.ViewModel.IsBendDiameterOverridden)
                .Subscribe(overridden => ResetBendDiameterButton.Visibility = overridden.ToVisibility())
                .DisposeWith(disposables);

            this.Bind(ViewModel, vm => vm.Spacing, v => v.SpacingNumberBox.Value).DisposeWith(disposables);

            // The segment shows the view model's cover kind, and a user choice writes back through
            // the non-null view model.
            SegmentedChoiceBinding.Bind<LinkCoverKind>(LinkCoverSegment,
                this.WhenAnyValue(x => x.ViewModel.CoverKind),
                kind => ViewModel!.CoverKind = kind).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.CustomCover, v => v.CustomCoverNumberBox.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.RequiredCoverText, v => v.RequiredCoverText.Text).DisposeWith(disposables);
            // Required shows the read-only required cover and Custom shows the editable cover box;
            // any other kind hides both.
            this.WhenAnyValue(x => x.ViewModel.CoverKind)
                .Subscribe(kind =>
                {
                    RequiredCoverText.Visibility = (kind == LinkCoverKind.Required).ToVisibility();
                    CustomCoverNumberBox.Visibility = (kind == LinkCoverKind.Custom).ToVisibility();
                })
                .DisposeWith(disposables);
            // The whole cover row is hidden when the view model offers no link cover choice.
            this.WhenAnyValue(x => x.ViewModel.OffersLinkCover)
                .Subscribe(offers => LinkCoverRow.Visibility = offers.ToVisibility())
                .DisposeWith(disposables);

            // The column zone choice works like the cover choice, and its row is shown only while
            // the view model reads the zone.
            SegmentedChoiceBinding.Bind<ColumnLinkZone>(ColumnZoneSegment,
                this.WhenAnyValue(x => x.ViewModel.ColumnZone),
                zone => ViewModel!.ColumnZone = zone).DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.ReadsColumnZone)
                .Subscribe(reads => ColumnZoneRow.Visibility = reads.ToVisibility())
                .DisposeWith(disposables);

            // The number box holds a nullable double, so the leg count is converted both ways.
            // Typed values are rounded to the nearest integer, with ties going to the even
            // neighbour: 2.6 gives 3 legs and 2.5 gives 2. A cleared box writes back the current
            // leg count, so the count never becomes empty.
            this.Bind(ViewModel, vm => vm.LegCount, v => v.LegCountNumberBox.Value,
                    n => n is { } i ? i : null,
                    v => v is { } d ? (int)Math.Round(d) : ViewModel!.LegCount)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.TransverseSpacing, v => v.TransverseSpacingNumberBox.Value).DisposeWith(disposables);
            // Exactly one of the two rows is visible: slabs show transverse spacing, and other
            // members show the leg count.
            this.WhenAnyValue(x => x.ViewModel.IsSlab)
                .Subscribe(isSlab =>
                {
                    LegsRow.Visibility = (!isSlab).ToVisibility();
                    TransverseSpacingRow.Visibility = isSlab.ToVisibility();
                })
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel.HasWebFlangeJunction)
                .Subscribe(has => FlangeJunctionRows.Visibility = has.ToVisibility())
                .DisposeWith(disposables);
            // The same inputs serve ledges and flanges, so only the labels and the tooltip wording
            // change with HasLedges.
            this.WhenAnyValue(x => x.ViewModel.HasLedges)
                .Subscribe(ledges =>
                {
                    FlangeBarsLabel.Text = ledges ? "Ledge bars Ø / s" : "Flange bars Ø / s";
                    FlangeBarSteelLabel.Text = ledges ? "Ledge bar steel" : "Flange bar steel";
                    FlangeTransverseDiameterBox.ToolTip = ledges
                        ? "Transverse bars in the ledge, crossing where the ledge meets the web. One value serves every ledge of the section."
                        : "Transverse bars in the flange, crossing where the flange meets the web. One value serves every flange of the section.";
                })
                .DisposeWith(disposables);

            // The pickers follow the current non-null view model, so a later view model
            // re-attaches both pickers.
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .DistinctUntilChanged()
                .Subscribe(vm =>
                {
                    GradePicker.ViewModel = vm.GradePicker;
                    FlangeGradePicker.ViewModel = vm.FlangeGradePicker;
                })
                .DisposeWith(disposables);

            // Switch listens only to the latest view model's editor, and Where reacts only when
            // IsOpen becomes true. FromAsync starts the dialog only when subscribed, and Concat
            // runs the dialogs one after another. If IsOpen turns true again while a dialog is
            // showing, the next dialog waits for the first to finish. The editor is read from
            // ViewModel when each dialog starts, not from the view model that raised the change.
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .Select(vm => vm.GradeEditor.WhenAnyValue(editor => editor.IsOpen))
                .Switch()
                .Where(isOpen => isOpen)
                .Select(_ => Observable.FromAsync(() => ShowCustomGradeDialogAsync(ViewModel?.GradeEditor)))
                .Concat()
                .Subscribe()
                .DisposeWith(disposables);

            // This is the same pipeline as for the main grade editor, applied to the flange grade
            // editor and its dialog.
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .Select(vm => vm.FlangeGradeEditor.WhenAnyValue(editor => editor.IsOpen))
                .Switch()
                .Where(isOpen => isOpen)
                .Select(_ => Observable.FromAsync(() => ShowCustomGradeDialogAsync(ViewModel?.FlangeGradeEditor)))
                .Concat()
                .Subscribe()
                .DisposeWith(disposables);

            // Both cot theta boxes take their upper limits from the view model, so the allowed
            // range can change with the section.
            this.OneWayBind(ViewModel, vm => vm.CotThetaMaximum, v => v.CotThetaBox.Maximum)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.CotTheta, v => v.CotThetaBox.Value).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.WebFlangeShearAssumptions.CotThetaF, v => v.CotThetaFBox.Value).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.WebFlangeShearAssumptions.CotThetaFMaximum, v => v.CotThetaFBox.Maximum)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.WebFlangeShearAssumptions.CotThetaFRanges, v => v.CotThetaFRangesText.Text)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.WebFlangeShearAssumptions.FlangeTransverseDiameter,
                    v => v.FlangeTransverseDiameterBox.Value)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.WebFlangeShearAssumptions.FlangeTransverseSpacing,
                    v => v.FlangeTransverseSpacingBox.Value)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.JunctionBarsFigure, v => v.JunctionBarsFigureView.Figure)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.ValidationMessage, v => v.ValidationText.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.CageMessage, v => v.CageDisclosureText.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.LinkFit.Message, v => v.LinkFitBanner.Message)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.LinkFit.MoveTheBarsInLabel, v => v.LinkFitBanner.ActionLabel)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.LinkFit.MoveTheBarsInCommand, v => v.LinkFitBanner.ActionCommand)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.LinkFit.EnlargeTheLinkLabel, v => v.LinkFitBanner.SecondaryActionLabel)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.LinkFit.EnlargeTheLinkCommand, v => v.LinkFitBanner.SecondaryActionCommand)
                .DisposeWith(disposables);
            // The banner is shown only when the fit message is non-null and non-empty; its labels
            // and commands are bound above regardless.
            this.WhenAnyValue(x => x.ViewModel.LinkFit.Message)
                .Subscribe(message => LinkFitBanner.Visibility = (!string.IsNullOrEmpty(message)).ToVisibility())
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.RequestOutlineCageLabel, v => v.RequestOutlineCageButton.Content)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.RequestOutlineCageCommand, v => v.RequestOutlineCageButton)
                .DisposeWith(disposables);
            // The outline cage button is hidden entirely, not just disabled, while the view model
            // says a cage cannot be requested.
            this.WhenAnyValue(x => x.ViewModel.CanRequestOutlineCage)
                .Select(can => can.ToVisibility())
                .BindTo(this, v => v.RequestOutlineCageButton.Visibility)
                .DisposeWith(disposables);

            // Each mouse wheel hook returns a disposable, so the wheel handling ends with the
            // activation like the bindings do.
            NumberBoxHelper.SubscribeMouseWheel(BendDiameterNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(CustomCoverNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(SpacingNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(LegCountNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(TransverseSpacingNumberBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(CotThetaBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(CotThetaFBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(FlangeTransverseDiameterBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(FlangeTransverseSpacingBox).DisposeWith(disposables);
        });
    }

    /// <summary>
    /// A null editor yields an already completed Unit, so the Concat queue moves on without opening
    /// a dialog; otherwise the returned task completes when the dialog's own task does.
    /// </summary>
    Task<Unit> ShowCustomGradeDialogAsync(CustomSteelGradeEditorViewModel? editor)
    {
        return editor is null
            ? Task.FromResult(Unit.Default)
            : CustomSteelGradeEditorDialog.ShowAsync(this, editor);
    }
}
