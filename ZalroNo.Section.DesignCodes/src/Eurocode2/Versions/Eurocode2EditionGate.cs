using System.Runtime.CompilerServices;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Versions;

/// <summary>
/// Maps an <see cref="Eurocode2EditionCode"/> to the <see cref="IEurocode2Version"/> implementation used by the
/// run, applying the load-case design situation. Backed by
/// <see cref="Eurocode2Version2023.For(DesignLoadingAge)"/>.
/// </summary>
/// <remarks>
/// <para>
/// Two gates are shipped:
/// </para>
/// <list type="bullet">
///   <item><description>
///     <see cref="Shipped"/> — locked to <see cref="Eurocode2Version2004"/> for every code. Requests that select
///     <see cref="Eurocode2EditionCode.Ec2023"/> resolve to EN 1992-1-1:2004.
///   </description></item>
///   <item><description>
///     <see cref="PreviewingComingSoonEditions"/> — opens the coming-soon branch: <see cref="Eurocode2EditionCode.Ec2023"/>
///     maps to <see cref="Eurocode2Version2023"/> for the given loading age.
///   </description></item>
/// </list>
/// </remarks>
public sealed class Eurocode2EditionGate
{
    public static Eurocode2EditionGate Shipped { get; } = new(opensComingSoonEditions: false);

    public static Eurocode2EditionGate PreviewingComingSoonEditions { get; } = new(opensComingSoonEditions: true);

    private readonly bool _opensComingSoonEditions;

    /// <summary>
    /// Private, so Shipped and PreviewingComingSoonEditions are the only gates.
    /// </summary>
    private Eurocode2EditionGate(bool opensComingSoonEditions) => _opensComingSoonEditions = opensComingSoonEditions;

    /// <summary>
    /// designLoadingAge affects only the 2023 result; every path to the 2004 rules ignores it.
    /// </summary>
    public IEurocode2Version Resolve(Eurocode2EditionCode edition, DesignLoadingAge designLoadingAge)
    {
        // Arm order matters: the guarded Ec2023 arm must come before the unguarded one, or it
        // could never match and the shipped lock would not apply. A null edition matches no arm
        // and throws SwitchExpressionException.
        return edition switch
        {
            Eurocode2EditionCode.Ec2004 => Eurocode2Version2004.Instance,

            Eurocode2EditionCode.Ec2023 when !_opensComingSoonEditions =>
                Eurocode2Version2004.Instance,

            Eurocode2EditionCode.Ec2023 => Eurocode2Version2023.For(designLoadingAge),

            _ => throw new SwitchExpressionException(edition),
        };
    }
}
