namespace ZalroNo.Section.Core.State;

using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.PrefabCatalog;

using System.Collections.Immutable;

/// <summary>
/// One strand or bar end-section that does not survive the re-sawing of a prefabricated slab onto a narrower plank. 
/// Either its position was sawn back from the new cut (<see cref="SawnStrandFate.SawnBack"/>), or it fell outside 
/// the surviving panel (<see cref="SawnStrandFate.OffThePanel"/>).
/// </summary>
/// <param name="Kind">
/// The kind of element that was cut off: <see cref="ElementKind.Rebar"/> for a bar, otherwise the kind of the 
/// strand's footprint.
/// </param>
/// <param name="X_mm">The element's X position, in the profile's own millimetres.</param>
/// <param name="Y_mm">The element's Y position, in the profile's own millimetres.</param>
/// <param name="Fate">Why the element was taken off; never <see cref="SawnStrandFate.Kept"/>.</param>
public sealed record SawnPiece(ElementKind Kind, double X_mm, double Y_mm, SawnStrandFate Fate);

/// <summary>
/// A prefabricated slab's state after it was cut down to a narrower plank, together with the elements the new cut 
/// took off.
/// </summary>
/// <param name="State">
/// The re-sawn state: the geometry resolved onto the new cut, with the surviving bars and strands moved onto it.
/// </param>
/// <param name="Removed">
/// The bars and strands that did not make it, in the order they were met; empty when nothing was taken off.
/// </param>
public sealed record SawnSection(ApplicationState State, ImmutableArray<SawnPiece> Removed);
