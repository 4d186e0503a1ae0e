using System.Windows.Media;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// The shared ink of the rebar-sketch measurement chrome — the
/// selection halo colour.
///
/// Retired: the measurement chrome it once dimmed while a halo
/// was selected is gone — the canvas draws nothing of its own, so there is
/// nothing to dim. Only the halo colour remains.
/// </summary>
public static class MeasuringInk
{
    /// <summary>Black — the halo colour.</summary>
    public static Brush Brush { get; } = Brushes.Black;
}
