using System.Text.Json.Serialization;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A voided outline geometry whose outline is user-entered, <c>SectionShape.CustomOutline</c>.
/// </summary>
public sealed record CustomOutlineGeometryState : VoidedOutlineGeometryState
{
    /// <summary>
    /// Custom-outline discriminant.
    /// </summary>
    [JsonIgnore]
    public override SectionShape Shape => SectionShape.CustomOutline;

    /// <summary>
    /// The explicit-void symbol <c>(A_void)</c>.
    /// </summary>
    [JsonIgnore]
    protected override SymbolDef ExplicitVoidSymbol => SymbolDef.Natural("A_void");

    /// <summary>
    /// Walks the closed discriminated union by invoking the custom-outline handler.
    /// </summary>
    public override TResult Match<TResult>(
        Func<RectangularGeometryState, TResult> rectangular,
        Func<CircularGeometryState, TResult> circular,
        Func<TSectionGeometryState, TResult> tSection,
        Func<InvertedTGeometryState, TResult> invertedT,
        Func<SlabStripGeometryState, TResult> slabStrip,
        Func<IGirderGeometryState, TResult> iGirder,
        Func<HollowCoreGeometryState, TResult> hollowCore,
        Func<CustomOutlineGeometryState, TResult> customOutline)
        => customOutline(this);

    /// <summary>
    /// Creates the geometry from an outline and its voids and resolves it.
    /// Rejects a null outline or voids collection.
    /// </summary>
    public static CustomOutlineGeometryState Create(SectionOutline outline, IEnumerable<VoidShape> voids)
    {
        // Both checks run before the initializer, so the spread below never enumerates a null
        // sequence.
        ArgumentNullException.ThrowIfNull(outline);
        ArgumentNullException.ThrowIfNull(voids);
        // The spread copies the voids into a new collection. Later changes to the caller's
        // sequence don't reach this state, and a lazy sequence is enumerated once.
        CustomOutlineGeometryState resolved = new()
        {
            Outline = outline,
            Voids = [.. voids],
        };
        // Resolve runs only after Outline and Voids are both assigned, so Create never hands back
        // an unresolved instance.
        resolved.Resolve();
        return resolved;
    }
}
