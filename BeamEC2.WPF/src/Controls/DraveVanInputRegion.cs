/*
 * Headered content control that adds header background and foreground brush properties, with grey
 * defaults parsed from hex strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BeamEC2.WPF.Controls
{
    public class DraveVanInputRegion : HeaderedContentControl
    {
        /// <summary>
        /// The default brush is created once at registration and shared by every instance that does
        /// not set its own.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(DraveVanInputRegion),
                new UIPropertyMetadata(new BrushConverter().ConvertFromString("#dddddd")));
        public Brush HeaderBackground
        {
            get => (Brush)GetValue(HeaderBackgroundProperty);
            set => SetValue(HeaderBackgroundProperty, value);
        }

        public static readonly DependencyProperty HeaderForegroundProperty =
            DependencyProperty.Register("HeaderForeground", typeof(Brush), typeof(DraveVanInputRegion),
                new UIPropertyMetadata(new BrushConverter().ConvertFromString("#646465")));
        public Brush HeaderForeground
        {
            get => (Brush)GetValue(HeaderForegroundProperty);
            set => SetValue(HeaderForegroundProperty, value);
        }
    }
}
