// Stand-in for WPF-UI's window backdrop kinds.
namespace Wpf.Ui.Controls;

public enum WindowBackdropType
{
    None,
    Auto,
    Mica,
    Acrylic,
    Tabbed
}
