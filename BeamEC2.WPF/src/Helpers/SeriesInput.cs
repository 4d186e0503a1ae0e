
/*
 * Groups a chart series' styling; only name and stroke are required, and the rest default (opacity
 * 0.15, z-index 10).
 */
namespace BeamEC2.WPF.Helpers
{
    public readonly record struct SeriesInput(
        string Name,
        string Stroke, 
        bool Fill = true, 
        bool IsVisible = true,
        (float Start, float Step, float Each, float Gap)? StrokeDashArray = null, 
        double Opacity = 0.15,
        int ZIndex = 10);
}
