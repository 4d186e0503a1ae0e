using System.Linq;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// A picked section and, for an outline pick, the outline shipped with it.
/// </summary>
/// <remarks>
/// The pick and the outline are one answer: a profile card carries the plate geometry
/// it was drawn from, and the calculation re-derives the very same card from the
/// pick's ID. The outline therefore travels with <see cref="Choice"/> rather than
/// through the session, which the pick sheet never writes; two independently-set fields
/// could only drift apart.
/// <see cref="StatedOutline"/> is that shipment on the catalogue tab: null when the
/// picked card carries geometry its outline would misread, which renders as <c>None</c>.
/// <see cref="ParametricGeometry"/> is the parametric tab's whole answer, None
/// (null) the same way; the outline carries no default, so its dimensions must be
/// written out for every construction.
/// </remarks>
public sealed record SectionPick(
    SectionChoice Choice,
    StrandPatternRef StrandPattern,
    StatedOutlineCommit? StatedOutline = null,
    GeometryState? ParametricGeometry = null,
    LedgeBearingSetbacks? LedgeSetbacks = null)
{
    /// <summary>
    /// Kept out of the positional parameters, so the constructor and deconstruction ignore it. Set
    /// it with an initialiser; a with-copy carries it over unless it is reset.
    /// </summary>
    public RungPremises Premises { get; init; } = RungPremises.None;
}

/// <summary>
/// The outline a catalogue pick ships with it. <see cref="Typed"/> is an
/// outline the user drew; <see cref="Seeded"/> is both outline tabs drawing the same
/// plate, the rung's catalogue card included.
/// </summary>
/// <remarks>
/// No base constructor parameter, deliberately: each case declares its own
/// <see cref="Geometry"/>.
/// </remarks>
public abstract record StatedOutlineCommit
{
    /// <summary>
    /// Abstract so that each case's positional Geometry supplies it. Record equality also compares
    /// the runtime type, so a Typed and a Seeded holding equal geometry are unequal.
    /// </summary>
    public abstract CustomOutlineGeometryState Geometry { get; init; }

    /// <summary>
    /// The cases differ only by type, so tell them apart by pattern matching.
    /// </summary>
    public sealed record Typed(CustomOutlineGeometryState Geometry) : StatedOutlineCommit;
    public sealed record Seeded(CustomOutlineGeometryState Geometry) : StatedOutlineCommit;
}

/// <summary>
/// The parametric tab's whole answer: its template choice, the geometry tuned on it, and
/// the setbacks that go with that geometry.
/// </summary>
public sealed record ParametricSectionDraft(
    ParametricSectionChoice Choice,
    GeometryState Geometry,
    LedgeBearingSetbacks Setbacks);
