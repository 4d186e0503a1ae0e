using System.Collections.Immutable;
using ZalroNo.Section.Core.Services.Import;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>The sheet's strand drawings, as they were extracted.</summary>
public sealed record StrandDrawingLayer(string Name, int Circles, int StrandSized);

/// <summary>A closed boundary on the sheet, with what is inside it.</summary>
public sealed record StrandDrawingOutline(int Region, double Width_mm, double Height_mm, int Circles)
{ public string Label => StrandConfigurationCopy.OutlineOption(Width_mm, Height_mm, Circles); }

/// <summary>A circle group whose size cannot be stated from its measurement.</summary>
public sealed record StrandDrawingUnsized(double Measured_mm, int Circles, StrandSizeMatch Match);

/// <summary>
/// Which strands the drawing places, which it does not and — worth telling the user — which
/// boundary is not closed, so what was on it had nothing to be placed against.
/// </summary>
public sealed record StrandDrawingPlacement(
    StrandRowsText Rows, string Alignment,
    ImmutableArray<StrandDrawingOutline> Outlines,
    int InAnotherOutline, int InNoOutline, int InAnOutlineThatDoesNotClose,
    ImmutableArray<StrandDrawingUnsized> Unsized);
