using System.Windows;
using ZalroNo.Section.WPF.Theming;

namespace ZalroNo.Section.WPF.Themes;

/// <summary>
/// The selected design variant's style dictionary, or an empty dictionary
/// when no variant provides one.
/// </summary>
public sealed class VariantStylesOverlay : ResourceDictionary
{
    public VariantStylesOverlay()
    {
        // A null overlay leaves this dictionary empty, so merging it changes nothing.
        System.Uri overlay = DesignVariant.StylesOverlay;
        if (overlay is not null)
        {
            Source = overlay;
        }
    }
}
