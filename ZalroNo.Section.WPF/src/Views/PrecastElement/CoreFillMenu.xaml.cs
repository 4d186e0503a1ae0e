namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// The core-fill menu — section previews of the left and the right
/// end.
/// </summary>
public partial class CoreFillMenu
{
    /// <summary>
    /// Instantiates the menu and wires its XAML namescope.
    /// </summary>
    public CoreFillMenu()
    {
        // LeftEndSection and RightEndSection stay null until this runs.
        InitializeComponent();
    }
}
