/*
 * Holds one strain-force arrow ready to draw: its glyph geometry, a positioned label, display
 * strings and two flags.
 */
using System;
using System.Windows.Media;
using ZalroNo.Section.Core.Visualization.StrainForce;

namespace ZalroNo.Section.WPF.Helpers;

public sealed record StrainForceArrowVisual( Geometry Glyph, DiagramLabelVisual Label, string Index, string Value, bool IsCompression, bool IsStrand );

public sealed record DiagramLabelVisual( string Text, double X, double Y ) {
    public static DiagramLabelVisual None { get; } = new( string.Empty, 0, 0 );

    /// <summary>
    /// A null label maps to the shared None instance, which has empty text at (0, 0), so callers
    /// get a value rather than null.
    /// </summary>
    public static DiagramLabelVisual From(DiagramLabel? label) => label == null
        ? None
        : new DiagramLabelVisual( label.Text, label.Position.X, label.Position.Y );
}
