/*
 * Declares an attached string property, null by default, that holds placeholder text for a text
 * box; nothing here displays it.
 */
using System.Windows;

namespace ZalroNo.Section.WPF.Controls
{
    /// <summary>
    /// Attached placeholder text for a text box.
    /// </summary>
    public static class TextBoxPlaceholder
    {
        /// <summary>
        /// The accessors take any DependencyObject, so nothing limits the property to text boxes.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached(
                "Text", typeof(string), typeof(TextBoxPlaceholder),
                new PropertyMetadata(null));

        public static string GetText(DependencyObject element) =>
            (string)element.GetValue(TextProperty);

        public static void SetText(DependencyObject element, string value) =>
            element.SetValue(TextProperty, value);
    }
}
