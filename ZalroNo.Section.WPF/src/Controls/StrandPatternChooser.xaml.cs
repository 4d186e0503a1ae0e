using System.Linq;
using System.Windows;
using System.Windows.Input;
using ZalroNo.Section.Core.SectionPicker;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// The picker for a strand pattern: a row of alternatives and a row of rungs (shapes),
/// each user selection handed to its command.
/// </summary>
public partial class StrandPatternChooser : System.Windows.Controls.UserControl
{
    /// <summary>The row being configured: its rungs and proposed alternatives.</summary>
    public static readonly DependencyProperty StripProperty =
        DependencyProperty.Register(
            nameof(Strip),
            typeof(StrandLadderStrip),
            typeof(StrandPatternChooser),
            new PropertyMetadata(default(StrandLadderStrip), OnStripChanged));

    /// <summary>Selecting a shape — the dialog owns the change.</summary>
    public static readonly DependencyProperty RungCommandProperty =
        DependencyProperty.Register(
            nameof(RungCommand),
            typeof(ICommand),
            typeof(StrandPatternChooser),
            new PropertyMetadata(default(ICommand)));

    /// <summary>Selecting the alternative letter.</summary>
    public static readonly DependencyProperty AlternativeCommandProperty =
        DependencyProperty.Register(
            nameof(AlternativeCommand),
            typeof(ICommand),
            typeof(StrandPatternChooser),
            new PropertyMetadata(default(ICommand)));

    /// <summary>The rung/alternatives row being configured.</summary>
    public StrandLadderStrip Strip
    {
        get => (StrandLadderStrip)GetValue(StripProperty);
        set => SetValue(StripProperty, value);
    }

    /// <summary>Command executed with a <see cref="StrandRungRow"/> parameter.</summary>
    public ICommand RungCommand
    {
        get => (ICommand)GetValue(RungCommandProperty);
        set => SetValue(RungCommandProperty, value);
    }

    /// <summary>Command executed with a <see cref="StrandAlternativeRow"/> parameter.</summary>
    public ICommand AlternativeCommand
    {
        get => (ICommand)GetValue(AlternativeCommandProperty);
        set => SetValue(AlternativeCommandProperty, value);
    }

    /// <summary>Initializes a new instance of the <see cref="StrandPatternChooser"/> class.</summary>
    public StrandPatternChooser()
    {
        InitializeComponent();

        // A user pick runs the command for each alternative whose Symbol equals the picked value,
        // and only when the command accepts that alternative.
        StrandAlternatives.UserSelectionChanged += (_, value) =>
        {
            // With no strip the pick is ignored, and the group is not re-synced.
            if (Strip is null)
            {
                return;
            }

            foreach (var alternative in Strip.Alternatives)
            {
                if (alternative.Symbol == value && AlternativeCommand is { } command
                    && command.CanExecute(alternative))
                {
                    command.Execute(alternative);
                }
            }

            // Afterwards the group is reset to the strip's own IsSelected marks, so a pick the
            // command refused or did not apply goes back to the marked row.
            SyncSelection();
        };
        StrandRungs.UserSelectionChanged += (_, value) =>
        {
            if (Strip is null)
            {
                return;
            }

            foreach (var rung in Strip.Rungs)
            {
                if (rung.SelectionKey == value && RungCommand is { } command && command.CanExecute(rung))
                {
                    command.Execute(rung);
                }
            }

            // The same re-sync for rungs, which are matched on SelectionKey.
            SyncSelection();
        };
    }

    /// <summary>Refresh the selection when a new view model pushes a new strip in.</summary>
    private static void OnStripChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        // Only the sender is needed, because the new strip is read back through Strip.
        _ = args;
        ((StrandPatternChooser)sender).SyncSelection();
    }

    /// <summary>Pushes the row's own selection markers into both committed groups.</summary>
    private void SyncSelection()
    {
        // The first row marked selected wins. With no marked row or no strip, each group gets
        // null.
        StrandAlternatives.SelectedValue = Strip?.Alternatives
            .Where(static row => row.IsSelected)
            .Select(static row => row.Symbol)
            .FirstOrDefault();
        StrandRungs.SelectedValue = Strip?.Rungs
            .Where(static row => row.IsSelected)
            .Select(static row => row.SelectionKey)
            .FirstOrDefault();
    }
}
