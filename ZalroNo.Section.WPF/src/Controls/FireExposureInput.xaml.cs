using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>The exposure segment for a Fire design.</summary>
public partial class FireExposureInput : UserControl
{
    /// <summary>
    /// Content and bindings come from the markup; the constructor only loads it.
    /// </summary>
    public FireExposureInput()
    {
        InitializeComponent();
    }
}
