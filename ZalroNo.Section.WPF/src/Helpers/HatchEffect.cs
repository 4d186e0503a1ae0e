using LiveChartsCore.SkiaSharpView.Painting.Effects;

using SkiaSharp;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// A LiveCharts path effect that fills a path with parallel hatch lines, using Skia's
/// 2D line effect rotated by the given angle and repeated at the given spacing.
/// </summary>
/// <remarks>
/// <see cref="Transitionate"/> interpolates every field, so a change of angle, spacing
/// or width is a gradual morph rather than a snap.
/// </remarks>
internal sealed class HatchEffect : PathEffect
{
    private readonly float _angleDegrees;
    private readonly float _spacing;
    private readonly float _width;

    public HatchEffect(float angleDegrees, float spacing, float width)
    {
        _angleDegrees = angleDegrees;
        _spacing = spacing;
        _width = width;
    }

    public override PathEffect Clone() => new HatchEffect(_angleDegrees, _spacing, _width);

    public override void CreateEffect(LiveChartsCore.SkiaSharpView.Drawing.SkiaSharpDrawingContext drawingContext)
    {
        // The rotated pattern is scaled equally on both axes, so adjacent lines sit _spacing
        // apart.
        var canvasPattern = SKMatrix.Concat(
            SKMatrix.CreateRotationDegrees(_angleDegrees), SKMatrix.CreateScale(_spacing, _spacing));
        SKPathEffect = SKPathEffect.Create2DLine(_width, canvasPattern);
    }

    public PathEffect Transitionate(float progress, PathEffect target)
    {
        // A target of another effect type is returned as-is, so the transition jumps straight to
        // it.
        if (target is not HatchEffect t) return target;

        // Linear per field: an angle of 0 towards 90 at progress 0.5 gives 45.
        return new HatchEffect(
            _angleDegrees + ((t._angleDegrees - _angleDegrees) * progress),
            _spacing + ((t._spacing - _spacing) * progress),
            _width + ((t._width - _width) * progress));
    }
}
