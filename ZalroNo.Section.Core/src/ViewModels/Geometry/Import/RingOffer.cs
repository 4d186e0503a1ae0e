using System.Collections.Immutable;
using ZalroNo.Section.Core.Services.Import;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

// The rings-only addition offer: a section without rings of its own is
// offered the rings and marks another import of the same drawing declared.

/// <summary>The section candidate and the rings and marks offered to it,
/// until the engineer has answered the rings-only addition offer.</summary>
public sealed record RingOffer(
    ImportCandidate Candidate,
    ImmutableArray<DeclaredRing> Rings,
    ImmutableArray<DeclaredMark> Marks);
