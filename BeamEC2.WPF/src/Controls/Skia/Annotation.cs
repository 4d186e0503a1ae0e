/*
 * Immutable record pairing an SKPath with an SKPoint named TextPoint.
 */
using SkiaSharp;
namespace BeamEC2.WPF.Controls.Skia;

public record Annotation(SKPath Path, SKPoint TextPoint);
