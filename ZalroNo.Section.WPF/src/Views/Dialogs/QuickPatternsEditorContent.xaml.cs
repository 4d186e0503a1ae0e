/*
 * Builds a QuickPatternsDialogViewModel from the section geometry, seat, existing bars, faces and
 * settings, then wires the XAML controls to it by hand with Rx subscriptions instead of bindings.
 * Checkbox Checked and Unchecked events push flags into the view model, while WhenAnyValue streams
 * push summary texts and parameter-row visibilities back into the view. PreviewChanged and
 * DisplayOptionsChanged repaint the section preview on the main-thread scheduler. Every
 * subscription is held in one CompositeDisposable, which is disposed together with the view model
 * when the control unloads.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using GeometryState = ZalroNo.Section.Core.State.GeometryState;
using ReinforcementLayout = ZalroNo.Section.Core.State.ReinforcementLayout;
using Unit = System.Reactive.Unit;
using Visibility = System.Windows.Visibility;

namespace ZalroNo.Section.WPF.Views.Dialogs;

/// <summary>
/// WPF content view for quick reinforcement pattern generation.
/// </summary>
public partial class QuickPatternsEditorContent : UserControl
{
   /// <summary>
   /// Created in the constructor before InitializeComponent, so DataContext and every subscription
   /// can reference it from the start.
   /// </summary>
   public QuickPatternsDialogViewModel ViewModel { get; }
   /// <summary>
   /// These pass-throughs read the view model on each access, so callers see its state at the
   /// moment they read, not a snapshot.
   /// </summary>
   public IReadOnlyList<ReinforcementBarState> GeneratedBars => ViewModel.GeneratedBars;
   public bool AppendMode => ViewModel.AppendMode;
   public ReinforcementLayoutRequest Request => ViewModel.Request;

   // Resolves the settings service from the App container.
   public QuickPatternsEditorContent(
       GeometryState geometry,
       LayoutSeat seat,
       ImmutableList<ReinforcementBarState> existingBars,
       BarFaces faces,
       ReinforcementLayout.Pattern? livePattern = null,
       bool startFromLivePattern = false)
        : this(geometry, seat, existingBars, faces,
               App.Services.GetRequiredService<IAppSettingsService>(),
               livePattern, startFromLivePattern)
   {
   }

   /// <summary>
   /// Owns every subscription made in the constructor; OnUnloaded disposes them all at once.
   /// </summary>
   private readonly CompositeDisposable _subscriptions = new();

   /// <summary>
   /// The first constructor delegates here after resolving the settings service, so this overload
   /// holds all of the wiring.
   /// </summary>
   public QuickPatternsEditorContent(
       GeometryState geometry,
       LayoutSeat seat,
       ImmutableList<ReinforcementBarState> existingBars,
       BarFaces faces,
       IAppSettingsService settingsService,
       ReinforcementLayout.Pattern? livePattern = null,
       bool startFromLivePattern = false)
   {
      ViewModel = new QuickPatternsDialogViewModel(geometry, seat, existingBars, faces, settingsService, livePattern, startFromLivePattern);
      InitializeComponent();
      DataContext = ViewModel;
      // One-way wiring from each checkbox into the view model; the view model's initial values are
      // copied back onto the checkboxes further down.
      ShowDimensionLinesCheckBox.Events().Checked.Subscribe(_ => ViewModel.ShowDimensionLines = true)
          .DisposeWith(_subscriptions);
      ShowDimensionLinesCheckBox.Events().Unchecked.Subscribe(_ => ViewModel.ShowDimensionLines = false)
        .DisposeWith(_subscriptions);
      ShowBarLabelsCheckBox.Events().Checked.Subscribe(_ => ViewModel.ShowBarLabels = true)
        .DisposeWith(_subscriptions);
      ShowBarLabelsCheckBox.Events().Unchecked.Subscribe(_ => ViewModel.ShowBarLabels = false)
       .DisposeWith(_subscriptions);
      ReplaceCheckBox.Events().Checked.Subscribe(_ => ViewModel.ReplaceMode = true)
        .DisposeWith(_subscriptions);
      ReplaceCheckBox.Events().Unchecked.Subscribe(_ => ViewModel.ReplaceMode = false)
        .DisposeWith(_subscriptions);
      // ObserveOn moves the callback onto the main-thread scheduler before it touches
      // PreviewControl, which is a WPF element.
      ViewModel.PreviewChanged.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(_ => UpdatePreviewControl()).DisposeWith(_subscriptions);
      ViewModel.DisplayOptionsChanged.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(_ => UpdatePreviewDisplay()).DisposeWith(_subscriptions);
      // WhenAnyValue emits the current value as soon as it is subscribed, so each text block is
      // filled immediately and then kept in sync.
      ViewModel.WhenAnyValue(x => x.BarCountText).Subscribe(t => BarCountText.Text = t).DisposeWith(_subscriptions);
      ViewModel.WhenAnyValue(x => x.DiameterText).Subscribe(t => DiameterText.Text = t).DisposeWith(_subscriptions);
      ViewModel.WhenAnyValue(x => x.AreaText).Subscribe(t => AreaText.Text = t).DisposeWith(_subscriptions);
      ViewModel.WhenAnyValue(x => x.PatternNameText).Subscribe(t => PatternNameText.Text = t).DisposeWith(_subscriptions);
      // The collision warning panel is shown only while the view model reports a preview note; its
      // text is updated separately below.
      ViewModel.WhenAnyValue(x => x.HasPreviewNote)
         .Subscribe(has => CollisionWarningPanel.Visibility = has.ToVisibility())
         .DisposeWith(_subscriptions);
      ViewModel.WhenAnyValue(x => x.PreviewNoteText).Subscribe(t => CollisionWarningPanel.Text = t).DisposeWith(_subscriptions);

      // Per-pattern parameter visibility driven by the ViewModel's state flags.
      ViewModel.WhenAnyValue(x => x.ShowTopBarsRow).Subscribe(v => TopBarsRow.Visibility = v.ToVisibility()).DisposeWith(_subscriptions);
      // Each row follows its own flag, so the parameter rows that are visible change together
      // whenever the selected pattern changes the flags.
      ViewModel.WhenAnyValue(x => x.ShowTopDiameterRow).Subscribe(v => TopDiameterRow.Visibility = v.ToVisibility()).DisposeWith(_subscriptions);
      ViewModel.WhenAnyValue(x => x.ShowSlabBottomBarsRow).Subscribe(v => SlabBottomBarsRow.Visibility = v.ToVisibility()).DisposeWith(_subscriptions);
      ViewModel.WhenAnyValue(x => x.ShowBottomBarsRow).Subscribe(v => BottomBarsRow.Visibility = v.ToVisibility()).DisposeWith(_subscriptions);
      ViewModel.WhenAnyValue(x => x.ShowSideBarsRow).Subscribe(v => SideBarsRow.Visibility = v.ToVisibility()).DisposeWith(_subscriptions);
      ViewModel.WhenAnyValue(x => x.ShowTopLayersRow).Subscribe(v => TopLayersRow.Visibility = v.ToVisibility()).DisposeWith(_subscriptions);
      ViewModel.WhenAnyValue(x => x.ShowBottomLayersRow).Subscribe(v => BottomLayersRow.Visibility = v.ToVisibility()).DisposeWith(_subscriptions);
      ViewModel.WhenAnyValue(x => x.ShowSpacingRow).Subscribe(v => SpacingRow.Visibility = v.ToVisibility()).DisposeWith(_subscriptions);

      // Initialize checkboxes and static column-name labels.
      ShowDimensionLinesCheckBox.IsChecked = ViewModel.ShowDimensionLines;
      // These assignments come after the Checked subscriptions, so setting a box to true raises
      // Checked and writes the same value back into the view model.
      ShowBarLabelsCheckBox.IsChecked = ViewModel.ShowBarLabels;
      ReplaceCheckBox.IsChecked = ViewModel.ReplaceMode;

      // BottomBarsRow's column-name TextBlock is the first child (the field has no Label slot).
      var bottomBarsLabel = BottomBarsRow.Children.OfType<TextBlock>().FirstOrDefault();
      // If the row holds no TextBlock, the label keeps whatever text the XAML gave it.
      if (bottomBarsLabel is not null) bottomBarsLabel.Text = ViewModel.BottomBarsLabel;

      // Preview setup and mouse-wheel hooks wait until the control is loaded; cleanup is tied to
      // Unloaded.
      Loaded += OnLoaded;
      Unloaded += OnUnloaded;
   }
   private void OnLoaded(object sender, RoutedEventArgs e)
   {
      // Geometry and cover are assigned before the two update calls, so the first draw already has
      // the section outline and cover lines.
      PreviewControl.SectionGeometry = ViewModel.Geometry;
      PreviewControl.CoverDistance = ViewModel.Cover;
      // PreviewControl.ExistingBars are recomputed in UpdatePreviewControl:
      // in replace mode the user's existing rebar is hidden (it gets replaced), so the
      // canvas shows only the just-generated bars.
      UpdatePreviewDisplay();
      UpdatePreviewControl();

      // Lets the mouse wheel change each numeric input through the shared helper.
      NumberBoxHelper.SubscribeMouseWheel(CoverInput);
      NumberBoxHelper.SubscribeMouseWheel(TopBarsInput);
      NumberBoxHelper.SubscribeMouseWheel(BottomBarsInput);
      NumberBoxHelper.SubscribeMouseWheel(SideBarsInput);
      NumberBoxHelper.SubscribeMouseWheel(TopLayersInput);
      NumberBoxHelper.SubscribeMouseWheel(BottomLayersInput);
      NumberBoxHelper.SubscribeMouseWheel(SpacingInput);
      NumberBoxHelper.SubscribeMouseWheel(StackBarsInput);
   }

   private void OnUnloaded(object sender, RoutedEventArgs e)
   {
      // Subscriptions are disposed before the view model, so no callback can reach the view model
      // once it has been disposed.
      _subscriptions.Dispose();
      ViewModel.Dispose();
   }

   /// <summary>
   /// Handles the display toggles only. Cover is set here as well as in UpdatePreviewControl, so
   /// either event keeps the cover line current.
   /// </summary>
   private void UpdatePreviewDisplay()
   {
      PreviewControl.ShowDimensions = ViewModel.ShowDimensionLines;
      PreviewControl.ShowBarLabels = ViewModel.ShowBarLabels;
      // Show cover lines (always visible for context)
      PreviewControl.ShowCoverLines = true;
      PreviewControl.CoverDistance = ViewModel.Cover;
   }

   private void UpdatePreviewControl()
   {
      // In replace mode ExistingBars is an empty array; otherwise each existing bar is mapped to
      // its X, Y and Diameter for drawing.
      PreviewControl.CoverDistance = ViewModel.Cover;

      // Replace mode hides the user's existing rebar — it gets replaced by the new pattern.
      PreviewControl.ExistingBars = ViewModel.ReplaceMode
         ? Array.Empty<BarDisplayData>()
         : ViewModel.ExistingBars.Select(b =>
             new BarDisplayData(b.X, b.Y, b.Diameter)).ToList();

      // ToList hands the preview new lists on every update, so it never holds the view model's own
      // collections; colliding bars are passed so the preview can show them apart from the other
      // bars.
      PreviewControl.Bars = ViewModel.PreviewBars.ToList();
      PreviewControl.CollidingBars = ViewModel.CollidingBars.ToList();
   }
}
