namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// Result of "move this layer to section cover".
/// </summary>
public abstract record SlabLayerCoverMove
{
    /// <summary>
    /// The private constructor lets only the nested records derive from this type, so these four
    /// cases are the complete set.
    /// </summary>
    private SlabLayerCoverMove() { }

    /// <summary>
    /// Each case needs a handler. The switch has no fallback arm, so a case added later without an
    /// arm here throws at runtime.
    /// </summary>
    public T Match<T>(
        Func<double, T> moved,
        Func<T> alreadyAtCover,
        Func<T> noRoomInSection,
        Func<Guid, double, T> blockedByLayer) => this switch
    {
        Moved m => moved(m.Depth_Y_mm),
        AlreadyAtCover => alreadyAtCover(),
        NoRoomInSection => noRoomInSection(),
        BlockedByLayer b => blockedByLayer(b.BlockerId, b.BlockerDepth_Y_mm),
    };

    /// <summary>
    /// Layer moved to cover (depth updated).
    /// </summary>
    public sealed record Moved(double Depth_Y_mm) : SlabLayerCoverMove;

    /// <summary>
    /// Layer is already at the cover position (no depth change needed).
    /// </summary>
    public sealed record AlreadyAtCover() : SlabLayerCoverMove;

    /// <summary>
    /// No valid spot found in the section.
    /// </summary>
    public sealed record NoRoomInSection() : SlabLayerCoverMove;

    /// <summary>
    /// The slot the layer needs to occupy is held by another layer.
    /// </summary>
    public sealed record BlockedByLayer(Guid BlockerId, double BlockerDepth_Y_mm)
        : SlabLayerCoverMove;
}
