namespace ReactiveMarbles.ObservableEvents;

/// <summary>
/// Events() for the types whose event wrappers live in this assembly. It shares its namespace with
/// the WPF base-type overloads of ReactiveMarbles.ObservableEvents, so a call resolves to the most
/// derived receiver type: these win over the base-type wrappers.
/// </summary>
internal static class ObservableGeneratorExtensions
{
    public static global::System.Windows.Controls.RxBorderEvents Events(this global::System.Windows.Controls.Border item) => new(item);

    public static global::System.Windows.Controls.RxCanvasEvents Events(this global::System.Windows.Controls.Canvas item) => new(item);

    public static global::LiveChartsCore.SkiaSharpView.WPF.RxCartesianChartEvents Events(this global::LiveChartsCore.SkiaSharpView.WPF.CartesianChart item) => new(item);

    public static global::ZalroNo.UI.Controls.RxNumberFieldEvents Events(this global::ZalroNo.UI.Controls.NumberField item) => new(item);

    public static global::ZalroNo.UI.Controls.RxSegmentedRadioGroupEvents Events(this global::ZalroNo.UI.Controls.SegmentedRadioGroup item) => new(item);

    public static global::ZalroNo.Section.WPF.Controls.RxChartHoverCardEvents Events(this global::ZalroNo.Section.WPF.Controls.ChartHoverCard item) => new(item);

    public static global::ZalroNo.Section.WPF.Views.Geometry.RxSectionImportViewEvents Events(this global::ZalroNo.Section.WPF.Views.Geometry.SectionImportView item) => new(item);
}
