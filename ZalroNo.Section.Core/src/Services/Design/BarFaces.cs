using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Loads;
namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Faces that carry the longitudinal reinforcement. There are two variants:
/// beam faces and compression-member faces. There is no "unset" state.
/// </summary>
public abstract record BarFaces
{
    /// <summary>
    /// Private so only the two nested records can derive, which keeps the set of variants closed
    /// for Match.
    /// </summary>
    private BarFaces()
    {
    }

    /// <summary>
    /// Shared instances; record value equality also makes any new OfABeam equal to Beam.
    /// </summary>
    public static BarFaces Beam { get; } = new OfABeam();
    public static BarFaces CompressionMember { get; } = new OfACompressionMember();

    /// <summary>
    /// Beam faces unless any section-resistance case is in compression.
    /// </summary>
    public static BarFaces For(ForceRegimeBasis regime, IEnumerable<IDesignCase> cases)
        => !SectionResistanceCases.Of(cases).Any(lc => regime.Of(lc) is ForceRegime.Compression)
            ? Beam
            : CompressionMember;

    /// <summary>State wrapper: uses the load combinations with results.</summary>
    public static BarFaces For(ApplicationState state)
        => For(ForceRegimeBasisOf.For(state), state.GetAllLoadCombinationsWithResults());

    /// <summary>Beam faces.</summary>
    public sealed record OfABeam : BarFaces;

    /// <summary>Compression-member faces.</summary>
    public sealed record OfACompressionMember : BarFaces;

    /// <summary>
    /// Runs exactly one of the two delegates and returns its result; the other is never invoked.
    /// </summary>
    public T Match<T>(Func<T> beam, Func<T> compressionMember) => this switch
    {
        OfABeam => beam(),
        OfACompressionMember => compressionMember(),
    };
}
