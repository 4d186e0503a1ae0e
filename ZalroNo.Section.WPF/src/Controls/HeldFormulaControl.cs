using System.Windows;
using WpfMath.Controls;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// A WpfMath <see cref="FormulaControl"/> that holds the first desired
/// size it measures.
/// A foreground swap, a layout-affecting property change or a DPI change discards the held size, so the next
/// measure re-measures the now-current formula and then holds again.
/// </summary>
public sealed class HeldFormulaControl : FormulaControl
{
    private Size? _held;

    /// <inheritdoc />
    protected override Size MeasureOverride(Size constraint)
    {
        // The held size wins over any new constraint; only clearing _held leads to a re-measure.
        if (_held is { } held)
            return held;

        // The first constraint that arrives fixes the held size.
        held = base.MeasureOverride(constraint);
        _held = held;
        return held;
    }

    /// <inheritdoc />
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        // A foreground change or any property that affects measure discards the held size.
        if (ReferenceEquals(e.Property, ForegroundProperty) ||
            e.Property.GetMetadata(this) is FrameworkPropertyMetadata { AffectsMeasure: true })
            _held = null;

        // _held is cleared before base runs, so the measure that base invalidates starts from
        // scratch.
        base.OnPropertyChanged(e);
    }

    /// <inheritdoc />
    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        // DPI scaling also changes desired size; discard and let the next measure rebuild at the new DPI.
        _held = null;
        // _held is cleared before base for the same reason.
        base.OnDpiChanged(oldDpi, newDpi);
    }
}
