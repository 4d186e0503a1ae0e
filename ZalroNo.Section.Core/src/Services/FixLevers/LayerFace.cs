namespace ZalroNo.Section.Core.Services.FixLevers;

/// <summary>
/// Which face of a parallel layer (of limited thickness) a limit acts on. A layer of
/// limited thickness has a top and a bottom; a directional limit targets one face, the
/// other remains free.
/// </summary>
public abstract record LayerFace
{
    /// <summary>
    /// Only Bottom and Top can derive, so a face is always one of the two.
    /// </summary>
    private LayerFace() { }

    public sealed record Bottom : LayerFace
    {
        public static Bottom Instance { get; } = new();
    }

    public sealed record Top : LayerFace
    {
        public static Top Instance { get; } = new();
    }
}
