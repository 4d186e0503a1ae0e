/*
 * Expander whose default style is keyed to its own type and which has a list property,
 * ExpanderButtons, that markup can fill with buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace BeamEC2.WPF.Controls
{
    public class ClosableExpander : Expander
    {
        public static readonly DependencyProperty ExpanderButtonsProperty = DependencyProperty.Register(
            nameof(ExpanderButtons), typeof(IList), typeof(ClosableExpander), new PropertyMetadata(new List<Button>()));

        public IList ExpanderButtons
        {
            get => (IList)GetValue(ExpanderButtonsProperty);
            set => SetValue(ExpanderButtonsProperty, value);
        }

        static ClosableExpander()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClosableExpander), new FrameworkPropertyMetadata(typeof(ClosableExpander)));
        }

        /// <summary>
        /// Each instance gets its own list, because otherwise every expander would share the single
        /// List created once as the metadata default.
        /// </summary>
        public ClosableExpander() => ExpanderButtons = new List<Button>();
    }
}
