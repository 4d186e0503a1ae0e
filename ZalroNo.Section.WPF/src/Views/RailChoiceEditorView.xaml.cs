/*
 * Projects an IRailChoiceEditor view model onto the option picker, note texts, source-figure panel
 * and rationale button once the view is activated, and every binding and subscription is disposed
 * together when it deactivates. Only the selected key flows back to the view model; everything
 * else is one-way. Each change of SourceFigures rebuilds the figure panel from scratch. Each
 * change of a text or of the rationale also switches the matching control between visible and
 * collapsed.
 */
using System;
using System.Reactive.Disposables;
using ZalroNo.Desktop.Markup;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;
using ReactiveUI;
using ReactiveUI.Wpf;
using System.Windows;
using static ZalroNo.Section.WPF.RefusedEditBinding;

namespace ZalroNo.Section.WPF.Views
{
    /// <summary>
    /// Read-only projection of a method-selection gate:
    /// the segmented choice (value = <c>Key</c>), the option's
    /// <c>Selection</c> consequence, its spec's
    /// <see cref="StandardTableFigure"/> inputs (when figures are
    /// attached) with the source line as a hover, the option's
    /// rationale, the explicit <c>⚠ scope</c> note when set, and
    /// the figure-free source note.
    /// </summary>
    public partial class RailChoiceEditorView : ReactiveUserControl<IRailChoiceEditor>
    {
        public RailChoiceEditorView()
        {
            // Creates the named controls from the XAML, which the activation block below reads and
            // writes.
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.SectionHeader, v => v.HeaderText.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Options, v => v.OptionPicker.ItemsSource)
                    .DisposeWith(disposables);

                // Two-way: picking a segment writes the picker's SelectedValue into SelectedKey,
                // and a SelectedKey change in the view model moves the picker's selection.
                this.Bind(ViewModel, vm => vm!.SelectedKey, v => v.OptionPicker.SelectedValue)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel!.SelectionNote)
                    .Subscribe(s =>
                    {
                        InlineMath.SetText(SelectionNoteText, s ?? string.Empty);
                        // Both null and empty collapse the note, so a blank SelectionNote takes no
                        // space in the layout.
                        SelectionNoteText.Visibility = string.IsNullOrEmpty(s)
                            ? Visibility.Collapsed
                            : Visibility.Visible;
                    })
                    .DisposeWith(disposables);

                // ScopeNote is assigned as plain text, without the inline-math rendering the other
                // notes get and without any visibility switch here.
                this.WhenAnyValue(x => x.ViewModel!.ScopeNote)
                    .Subscribe(s => ScopeNote.Text = s)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel!.SourceFigures)
                    .Subscribe(figures =>
                    {
                        // Clearing first makes the panel mirror the new list exactly; without it,
                        // each change would append another copy of the figures.
                        SourceFiguresPanel.Children.Clear();
                        // Each figure gets its own CodeFigure, spaced by a 12-unit bottom margin;
                        // an empty list leaves the panel empty.
                        foreach (StandardTableFigure f in figures)
                        {
                            var cf = new CodeFigure
                            {
                                Margin = new Thickness(0, 0, 0, 12),
                            };
                            ZalroNo.Section.WPF.Helpers.StandardTableFigures.Fill(cf, f);
                            SourceFiguresPanel.Children.Add(cf);
                        }

                        // The figure's full source line is a hover
                        // (tooltip + accessible name).
                        var source = figures.Count > 0 ? figures[0].ToolTip : string.Empty;
                        // Only the first figure's ToolTip is used, so with three figures the
                        // button shows the source of figures[0] alone.
                        SourceFiguresButton.ToolTip = source;
                        System.Windows.Automation.AutomationProperties.SetName(SourceFiguresButton, source);
                        // The button is shown only when at least one figure exists, matching the
                        // empty-string tooltip used otherwise.
                        SourceFiguresButton.Visibility = figures.Count > 0
                            ? Visibility.Visible
                            : Visibility.Collapsed;
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel!.Rationale)
                    .Subscribe(r =>
                    {
                        // A null rationale clears the popup title and text through the
                        // null-conditional reads, and the button is then collapsed below.
                        RationalePopup.Title = r?.Title;
                        RationalePopup.Text = r?.Text;
                        // The option's rationale also reads on hover,
                        // not only inside the opened popup.
                        RationaleButton.ToolTip = r?.Title;
                        System.Windows.Automation.AutomationProperties.SetName(
                            RationaleButton, r?.Title ?? string.Empty);
                        RationaleButton.Visibility = r == null ? Visibility.Collapsed : Visibility.Visible;
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel!.SourceNote)
                    .Subscribe(s =>
                    {
                        InlineMath.SetText(SourceNoteText, s ?? string.Empty);
                        // Unlike SelectionNote, only null collapses this note; an empty string
                        // keeps the block visible with no text.
                        SourceNoteText.Visibility = s == null ? Visibility.Collapsed : Visibility.Visible;
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
