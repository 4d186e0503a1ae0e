using System.Diagnostics;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>The cover factor applied to the limits of a cracking check.</summary>
public abstract record CrackWidthCoverFactor
{
    /// <summary>
    /// Only the nested records can derive, so Match needs no case beyond these three.
    /// </summary>
    private CrackWidthCoverFactor() { }

    public T Match<T>(Func<NotScaled, T> notScaled, Func<Scaled, T> scaled, Func<NotDetermined, T> notDetermined) => this switch
    {
        NotScaled n => notScaled(n),
        Scaled s => scaled(s),
        NotDetermined d => notDetermined(d),
        _ => throw new UnreachableException(),
    };

    /// <summary>The limits are used unmodified.</summary>
    public sealed record NotScaled : CrackWidthCoverFactor
    {
        private NotScaled() { }

        public static NotScaled Instance { get; } = new();
    }

    /// <summary>The ratio of nominal cover to the minimum cover for durability, capped at <see cref="Cap"/>.</summary>
    public sealed record Scaled(
        Length NominalCover,
        Length MinimumCoverDurability,
        string MinimumCoverDurabilityReference,
        SteelType SteelType,
        double Cap) : CrackWidthCoverFactor
    {
        /// <summary>
        /// Length divided by Length gives a plain ratio, then the cap applies; e.g. 45 mm over 30
        /// mm gives 1.5, cut to 1.4 when Cap is 1.4. A nominal cover below the minimum gives a
        /// factor under 1.
        /// </summary>
        public double Value => Math.Min(NominalCover / MinimumCoverDurability, Cap);
    }

    /// <summary>The factor could not be determined, for the given reason.</summary>
    public sealed record NotDetermined(string Reason) : CrackWidthCoverFactor;
}
