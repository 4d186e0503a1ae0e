/*
 * Escape unchecks the source toggle, closing its menu, and marks the key handled.
 */
using System.Windows;
using System.Windows.Input;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

public partial class StageGridToolbar
{
    public StageGridToolbar()
    {
        InitializeComponent();
        KeyDown += OnKeyDown;
    }

    /// <summary>Escape closes the open source menu.</summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // A key already handled by an inner control is left alone.
        if (e.Key != Key.Escape || e.Handled || SourceField.IsChecked != true)
            return;
        SourceField.IsChecked = false;
        e.Handled = true;
    }
}
