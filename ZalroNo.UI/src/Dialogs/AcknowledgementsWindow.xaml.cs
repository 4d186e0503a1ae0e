using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ZalroNo.UI.Theming;

namespace ZalroNo.UI.Dialogs
{
    /// <summary>
    /// Dialog window displaying third-party acknowledgements.
    /// </summary>
    public partial class AcknowledgementsWindow : Window
    {
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

        /// <summary>
        /// Initializes a new instance of the <see cref="AcknowledgementsWindow"/> class,
        /// configures its title, icon, and acknowledgements text.
        /// </summary>
        /// <param name="title">Window title text.</param>
        /// <param name="iconUri">URI to the window icon.</param>
        /// <param name="noticeText">Raw acknowledgements text to display.</param>
        public AcknowledgementsWindow(string title, string iconUri, string noticeText)
        {
            InitializeComponent();
            Title = title;
            // RelativeOrAbsolute accepts both pack URIs and relative paths. A malformed string
            // throws UriFormatException here.
            Icon = new BitmapImage(new Uri(iconUri, UriKind.RelativeOrAbsolute));
            NoticeText.Text = noticeText;
        }

        /// <summary>
        /// Invoked after the HWND is created but before it is shown. Applies the
        /// <c>DWMWA_USE_IMMERSIVE_DARK_MODE</c> attribute (value 20) so the native title bar
        /// matches the application theme.
        /// </summary>
        /// <param name="e">Event arguments (not used).</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The window handle exists from this point, and the first frame has not been drawn
            // yet. The title bar therefore appears in the right colour from the start.
            base.OnSourceInitialized(e);

            // The theme is read only once. A later theme change does not update this window's
            // title bar.
            int value = ApplicationThemeManager.GetAppTheme() == ApplicationTheme.Dark ? 1 : 0;
            // The returned HRESULT is not checked. If the call fails, the window keeps the default
            // title bar.
            DwmSetWindowAttribute(new WindowInteropHelper(this).Handle, DWMWA_USE_IMMERSIVE_DARK_MODE, ref value, sizeof(int));
        }

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);
    }
}
