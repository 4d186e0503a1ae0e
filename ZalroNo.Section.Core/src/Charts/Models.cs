namespace ZalroNo.Section.Core.Charts;

// ---------------- Curve style + role for chart curves ----------------

public enum CurveStyle { Solid, Dashed, Dotted }

/// <summary>
/// The job a curve does in a chart, kept separate from the CurveStyle line pattern it is drawn
/// with.
/// </summary>
public enum CurveRole {
    Primary,        // Main curve
    Reference,      // Reference curve (e.g. previous diameter)
    ZeroLine,       // Y=0 horizontal reference
    Envelope,       // Design-limit envelope
    Annotation,     // Secondary curve
    Cursor,         // Scrubber / vertical indicator
    Peak,           // Marker dot for a peak
    GoverningPeak,  // Highlighted governing peak
    Reading,        // Load-case data overlay
    Resistance,     // Resistance envelope
    ResistanceArea, // Resistance-area fill
    Note,           // Label or note
}
