// Stand-in for MahApps.Metro: the parts import MahApps.Metro.Controls.Dialogs and
// MahApps.Metro.IconPacks (the latter from the MahApps.Metro.IconPacks package) but call nothing
// in them, so each namespace holds only a marker.
namespace MahApps.Metro.Controls.Dialogs
{
    internal static class NamespaceMarker;
}

namespace MahApps.Metro.IconPacks
{
    internal static class NamespaceMarker;
}
