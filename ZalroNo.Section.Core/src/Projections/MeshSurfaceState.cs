using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The mesh canvas&apos;s single root input, as a proper discriminated union so each state owns exactly the data
/// it has. The workspace reacts to the union rather than to a tuple of fields it could half-read.
/// <para>
/// Ghost is the deliberately-blank markup's input (nothing fresh, nothing to say, nothing dereferenced). NotBuilt
/// carries the failure message, rendered as an exempt overlay. Analysed reaches the OK path and drives every
/// overlay and readout bind. Only these three arms exist: there is no &quot;awaiting first compute&quot; arm, so a
/// section awaiting its first computation and one that last returned no section render identically, on a bare
/// canvas with no placeholder text.
/// </para>
/// </summary>
public abstract record MeshSurfaceState
{
    /// <summary>
    /// Private, so only the nested records can derive, which keeps the union closed at these three
    /// arms.
    /// </summary>
    private MeshSurfaceState()
    {
    }

    /// <summary>
    /// One shared instance; records compare by value, so any Ghosted equals it anyway.
    /// </summary>
    public static readonly MeshSurfaceState Ghost = new Ghosted();

    public sealed record Ghosted : MeshSurfaceState;

    public sealed record NotBuilt(string Explanation) : MeshSurfaceState;

    public sealed record Analysed(ConcreteSection Section) : MeshSurfaceState;
}
