namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// The crack-zone list, rendered through a repeater.
/// </summary>
public partial class CrackZoneList
{
    /// <summary>
    /// Instantiates the view and wires its XAML namescope.
    /// </summary>
    public CrackZoneList()
    {
        // Zones stays null until this runs.
        InitializeComponent();
    }
}
