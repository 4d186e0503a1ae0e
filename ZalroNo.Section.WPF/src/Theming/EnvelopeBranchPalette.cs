using System.Windows.Media;

namespace ZalroNo.Section.WPF.Theming;

/// <summary>
/// The stroke colours of the two branches of the bending-strength envelope.
/// </summary>
public static class EnvelopeBranchPalette
{
    /// <summary>
    /// The compression-controlled branch.
    /// </summary>
    public static readonly Color CompressionControlled = Color.FromRgb(0x4C, 0x72, 0xA8);

    /// <summary>
    /// The tension-controlled branch.
    /// </summary>
    public static readonly Color TensionControlled = Color.FromRgb(0xB2, 0x56, 0x4C);
}
