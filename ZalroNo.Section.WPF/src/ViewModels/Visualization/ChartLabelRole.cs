namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>What a text annotation is within a chart — decides its weight and bow-tie treatment.</summary>
internal enum ChartLabelRole
{
    /// A plain annotation — free to be moved and bow-tied.
    Free,
    /// A design-force value label — plain, but pinned under the curve it labels.
    DesignForce,
    /// A capacity-point value label — a PRIMARY reading: a distinct weight, bound to the
    /// capacity curve it reports.
    CapacityPoint,
}
