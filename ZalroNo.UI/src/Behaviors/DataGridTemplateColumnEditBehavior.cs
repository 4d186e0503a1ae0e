using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.UI.Behaviors
{
    /// <summary>
    /// Attached behavior for the text box inside a DataGridTemplateColumn cell editing template.
    /// Applies the same entry UX as DataGridBoundColumn editing:
    /// at entry, either replaces the text with the keystroke that triggered the edit or selects all.
    /// </summary>
    public static class DataGridTemplateColumnEditBehavior
    {
        public static readonly DependencyProperty AttachToTextBoxProperty =
            DependencyProperty.RegisterAttached(
                "AttachToTextBox",
                typeof(bool),
                typeof(DataGridTemplateColumnEditBehavior),
                new PropertyMetadata(false, OnAttachToTextBoxChanged));

        public static bool GetAttachToTextBox(DependencyObject obj)
        {
            return (bool)obj.GetValue(AttachToTextBoxProperty);
        }

        public static void SetAttachToTextBox(DependencyObject obj, bool value)
        {
            obj.SetValue(AttachToTextBoxProperty, value);
        }

        private static void OnAttachToTextBoxChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBox textBox)
                return;

            if ((bool)e.NewValue)
                textBox.Loaded += OnTextBoxLoaded;
            else
                textBox.Loaded -= OnTextBoxLoaded;
        }

        /// <summary>
        /// This runs on every Loaded of the text box, so each new edit entry is handled afresh.
        /// </summary>
        private static void OnTextBoxLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox textBox)
                return;

            ApplyEditEntry(textBox);
        }

        private static void ApplyEditEntry(TextBox textBox)
        {
            // The pending keystroke is read first because it decides between replacing the text
            // and selecting it.
            var pendingChar = DataGridEditBehavior.ConsumePendingTypedChar();

            textBox.Focus();

            // A typed key replaces the content and puts the caret after it. For example, typing
            // "5" over "120" leaves "5" with the caret at 1.
            if (!string.IsNullOrEmpty(pendingChar))
            {
                textBox.Text = pendingChar;
                textBox.CaretIndex = textBox.Text.Length;
            }
            else
            {
                textBox.SelectAll();
                // Defer re-applying the selection until after WPF's own focus handling,
                // so the focusing click does not leave the caret in place of the selection.
                var atEntry = textBox.Text;
                textBox.Dispatcher.BeginInvoke(() =>
                {
                    // The selection is repeated only if focus stayed and the text is unchanged, so
                    // input typed in the meantime is not selected over.
                    if (textBox.IsKeyboardFocusWithin && textBox.Text == atEntry)
                        textBox.SelectAll();
                }, System.Windows.Threading.DispatcherPriority.Input);
            }
        }
    }
}
