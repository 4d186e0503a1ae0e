/*
 * Shows one of two content values depending on whether the application theme is dark, with a
 * tooltip offering the other theme. Show reads the current theme each time it runs: on load, on
 * each theme change while loaded, and when either content property changes.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using ZalroNo.UI.Theming;

namespace ZalroNo.Section.WPF.Controls
{
    /// <summary>
    /// The theme switch. In the dark theme it shows <see cref="WhenDark"/>, otherwise
    /// <see cref="WhenLight"/>, and its tooltip names the theme it switches to.
    /// </summary>
    public sealed class ThemeSwitchButton : Button
    {
        /// <summary>
        /// Set once as the automation name, so assistive tools get the same label whichever theme
        /// is active.
        /// </summary>
        public const string AutomationName = "Switch between light and dark theme";
        public const string ToLight = "Switch to Light Theme";
        public const string ToDark = "Switch to Dark Theme";

        public static readonly DependencyProperty WhenLightProperty =
            DependencyProperty.Register(nameof(WhenLight), typeof(object),
                typeof(ThemeSwitchButton), new PropertyMetadata(null, (d, _) => ((ThemeSwitchButton)d).Show()));

        public static readonly DependencyProperty WhenDarkProperty =
            DependencyProperty.Register(nameof(WhenDark), typeof(object),
                typeof(ThemeSwitchButton), new PropertyMetadata(null, (d, _) => ((ThemeSwitchButton)d).Show()));

        public object WhenLight { get => GetValue(WhenLightProperty); set => SetValue(WhenLightProperty, value); }
        public object WhenDark { get => GetValue(WhenDarkProperty); set => SetValue(WhenDarkProperty, value); }

        public ThemeSwitchButton()
        {
            AutomationProperties.SetName(this, AutomationName);
            // Changed is handled only between Loaded and Unloaded; the Show call on load catches
            // up with any switch made while unloaded.
            Loaded += (_, _) => { ApplicationThemeManager.Changed += OnThemeChanged; Show(); };
            Unloaded += (_, _) => ApplicationThemeManager.Changed -= OnThemeChanged;
        }

        /// <summary>
        /// Ignores the theme argument because Show asks the manager again; Invoke runs Show on the
        /// button's thread and blocks the caller until it ends.
        /// </summary>
        private void OnThemeChanged(ApplicationTheme theme) => Dispatcher.Invoke(Show);

        private void Show()
        {
            var dark = ApplicationThemeManager.GetAppTheme() == ApplicationTheme.Dark;
            Content = dark ? WhenDark : WhenLight;
            ToolTip = dark ? ToLight : ToDark;
        }
    }
}
