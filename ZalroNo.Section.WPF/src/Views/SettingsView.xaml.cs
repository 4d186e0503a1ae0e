/*
 * Connects the settings view to its view model each time the view is activated. It mirrors the
 * view model into DataContext and fills the labels and option lists once for each non-null view
 * model. It binds the segmented choices, thresholds and toggles in both directions, and the hints
 * and visibility flags in one direction. The edition combo box is synced by hand, and the view
 * model has the final say through a deferred write-back. A highlight anchor scrolls to its block
 * and plays a cue, and every subscription is released on deactivation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AnimationHelper = ZalroNo.Desktop.Animations.AnimationHelper;
using InlineMath = ZalroNo.Desktop.Markup.InlineMath;
using NationalAnnexVersionOption = ZalroNo.Section.Core.ViewModels.NationalAnnexVersionOption;
using ISettingsChoice = ZalroNo.Section.Core.ViewModels.Settings.ISettingsChoice;
using NumberBoxHelper = ZalroNo.Section.WPF.Helpers.NumberBoxHelper;
using SettingsAnchor = ZalroNo.Section.WPF.ViewModels.SettingsAnchor;
using SettingsViewModel = ZalroNo.Section.WPF.ViewModels.SettingsViewModel;
using ReactiveUI;
using VisibilityExtensions = ZalroNo.Section.WPF.Helpers.VisibilityExtensions;

namespace ZalroNo.Section.WPF.Views;

/// <summary>
/// Hosts the Settings choice blocks. Wired in code-behind: the two segmented
/// containers need an explicit `SelectedValue` binding, and each option list is
/// bound locally to its own choice model.
/// </summary>
public partial class SettingsView : IViewFor<SettingsViewModel>
{
    public SettingsView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            // DataContext follows ViewModel so that XAML bindings in the view resolve against the
            // same view model these code-behind bindings use.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

            // Runs only when a new non-null view model is assigned, not on property changes, so
            // the content set there is read once per view model instance.
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .Subscribe(ApplyStaticContent)
                .DisposeWith(disposables);

            // A null Highlight is filtered out, so clearing the anchor has no effect here.
            this.WhenAnyValue(x => x.ViewModel.Highlight)
                .Where(anchor => anchor is not null)
                .Select(anchor => anchor!.Value)
                .Subscribe(ShowArrivalCue)
                .DisposeWith(disposables);

            // The segment's ItemsSource is set later in ApplyStaticContent; this binding only
            // carries the selected key both ways.
            this.Bind(ViewModel, vm => vm.EurocodeVersionChoice.SelectedKey,
                    v => v.EurocodeVersionSegment.SelectedValue)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.EurocodeVersionChoice.SelectedDescription,
                    v => v.EurocodeVersionHint.Text)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.NationalAnnexReference, v => v.NationalAnnexHint.Text)
                .DisposeWith(disposables);

            this.Bind(ViewModel, vm => vm.AxisConventionChoice.SelectedKey,
                    v => v.AxisConventionSegment.SelectedValue)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AxisConventionChoice.SelectedDescription,
                    v => v.AxisConventionHint.Text)
                .DisposeWith(disposables);

            // DistinctUntilChanged skips reassigning ItemsSource when the same collection
            // reference is emitted again.
            this.WhenAnyValue(x => x.ViewModel.NationalAnnexEditions)
                .DistinctUntilChanged()
                .Subscribe(editions => EditionComboBox.ItemsSource = editions)
                .DisposeWith(disposables);

            // View model changes the edition → mirror it in the combo box unless the user is picking
            this.WhenAnyValue(x => x.ViewModel.SelectedNationalAnnexEdition)
                .Subscribe(edition =>
                {
                    // While the drop-down is open, the user's pick takes precedence and reaches
                    // the view model through the SelectionChanged handler below.
                    if (!EditionComboBox.IsDropDownOpen)
                        EditionComboBox.SelectedItem = edition;
                })
                .DisposeWith(disposables);

            // SelectionChanged also fires when the mirror above sets SelectedItem, so the view
            // model can receive the edition it already holds.
            Observable.FromEventPattern<SelectionChangedEventHandler,
                    SelectionChangedEventArgs>(
                    h => EditionComboBox.SelectionChanged += h,
                    h => EditionComboBox.SelectionChanged -= h)
                .Subscribe(_ =>
                {
                    // A null selection, or an item that is not a NationalAnnexVersionOption, is
                    // not passed to the view model.
                    if (ViewModel is { } vm &&
                        EditionComboBox.SelectedItem is NationalAnnexVersionOption edition)
                    {
                        vm.SelectNationalAnnexEdition(edition);
                        // The view model may keep a different edition from the one picked.
                        // Deferring the write-back lets the current selection change finish before
                        // the combo box is set to the edition the view model actually holds.
                        Dispatcher.BeginInvoke(() => EditionComboBox.SelectedItem = vm.SelectedNationalAnnexEdition);
                    }
                })
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.NationalAnnexEditionsNote, v => v.EditionHint.Text)
                .DisposeWith(disposables);
            // The edition row is collapsed or shown purely from HasNationalAnnexEditions, whatever
            // the combo box contains.
            this.OneWayBind(ViewModel, vm => vm.HasNationalAnnexEditions, v => v.EditionRow.Visibility,
                    has => VisibilityExtensions.ToVisibility(has))
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.IsDesignLoadingAgeOffered,
                    v => v.DesignLoadingAgeBlock.Visibility, offered => VisibilityExtensions.ToVisibility(offered))
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.EarlyLoadingWarning, v => v.EarlyLoadingNote.Text)
                .DisposeWith(disposables);

            // Both thresholds bind two-way, so values typed in the number boxes flow straight into
            // the view model.
            this.Bind(ViewModel, vm => vm.UtilizationWarningPercent,
                    v => v.WarningThresholdBox.Value)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.UtilizationFailurePercent,
                    v => v.FailureThresholdBox.Value)
                .DisposeWith(disposables);
            // The mouse-wheel hookups return disposables, so they are detached together with the
            // bindings on deactivation.
            NumberBoxHelper.SubscribeMouseWheel(WarningThresholdBox).DisposeWith(disposables);
            NumberBoxHelper.SubscribeMouseWheel(FailureThresholdBox).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsWarningBandUnreachable, v => v.ThresholdOrderNote.Visibility,
                    unreachable => VisibilityExtensions.ToVisibility(unreachable))
                .DisposeWith(disposables);

            this.Bind(ViewModel, vm => vm.IsScrollToChangeEnabled, v => v.ScrollToChangeToggle.IsChecked)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.AreUndoRedoMessagesEnabled, v => v.UndoRedoMessagesToggle.IsChecked)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.IsStrandDetailingChecked, v => v.StrandDetailingRow.IsChecked)
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Sets content that stays fixed for one view model instance. Segmented containers receive
    /// ItemsSource directly, while the option lists go through BindOptions, which also replaces
    /// their DataContext.
    /// </summary>
    private void ApplyStaticContent(SettingsViewModel vm)
    {
        ProjectGroupCaption.Text = "Saved with the project";

        EurocodeVersionLabel.Text = vm.EurocodeVersionChoice.Title;
        EurocodeVersionSegment.ItemsSource = vm.EurocodeVersionChoice.Options;
        DefaultEditionNote.LiteralText = vm.DefaultEditionDisclosure;

        BindOptions(NationalAnnexOptions, vm.NationalAnnexChoice);
        NationalAnnexLabel.Text = vm.NationalAnnexChoice.Title;
        DefaultAnnexNote.LiteralText = vm.DefaultAnnexDisclosure;

        BindOptions(DesignLoadingAgeOptions, vm.DesignLoadingAgeChoice);
        DesignLoadingAgeLabel.Text = vm.DesignLoadingAgeChoice.Title;
        DesignLoadingAgeClause.Text = "EC2 §5.1.6(1)";
        InlineMath.SetText(DesignLoadingAgeDescription, vm.DesignLoadingAgeChoice.Description);

        AxisConventionLabel.Text = vm.AxisConventionChoice.Title;
        AxisConventionSegment.ItemsSource = vm.AxisConventionChoice.Options;

        BindOptions(ThemeOptions, vm.ThemeChoice);
        ThemeLabel.Text = vm.ThemeChoice.Title;

        BindOptions(UlsLoadPathOptions, vm.UlsLoadPathChoice);
        UlsLoadPathLabel.Text = vm.UlsLoadPathChoice.Title;
        InlineMath.SetText(UlsLoadPathDescription, vm.UlsLoadPathChoice.Description);

        BindOptions(MinimumEccentricityOptions, vm.MinimumEccentricityChoice);
        MinimumEccentricityLabel.Text = vm.MinimumEccentricityChoice.Title;
        InlineMath.SetText(MinimumEccentricityDescription, vm.MinimumEccentricityChoice.Description);
    }

    /// <summary>
    /// Maps the anchor to the block to scroll to and the element the storyboard animates.
    /// UlsFailureLoadPath is the only anchor with an arm, and the switch has no default.
    /// </summary>
    private void ShowArrivalCue(SettingsAnchor anchor)
    {
        var (block, cue) = anchor switch
        {
            SettingsAnchor.UlsFailureLoadPath => (UlsLoadPathBlock, UlsLoadPathArrivalCue)
        };

        // ContextIdle runs after work queued at higher priority, such as layout, so the block has
        // its final position before it is brought into view.
        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, () =>
        {
            block.BringIntoView();
            // With reduced motion the block is still scrolled into view; only the animation is
            // skipped.
            if (AnimationHelper.IsReducedMotion) return;
            ((Storyboard)FindResource("SettingArrivalCueStoryboard")).Begin(cue);
        });
    }

    /// <summary>
    /// Setting DataContext to the choice overrides the inherited view model, so bindings inside the
    /// host resolve against that choice while its items come from choice.Options.
    /// </summary>
    private static void BindOptions(ItemsControl host, ISettingsChoice choice)
    {
        host.DataContext = choice;
        host.ItemsSource = choice.Options;
    }
}
