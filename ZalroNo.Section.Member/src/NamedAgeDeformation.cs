using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// Outcome of a camber calculation at one named age. The
/// <see cref="Computed"/> variant carries the camber value with its per-cause
/// <see cref="MemberCamber"/> breakdown; the other variants communicate why
/// the value couldn't be produced.
/// </summary>
public abstract record NamedAgeDeformation
{
    /// <summary>
    /// Private so only the nested variants can derive, so a match over Computed, NotComputed and
    /// NoLoadStartsInErection sees every case.
    /// </summary>
    private NamedAgeDeformation()
    {
    }

    /// <summary>
    /// Shortening_m is a plain double in metres, not a CalcValue&lt;Length&gt; like the camber
    /// values.
    /// </summary>
    public sealed record Computed(
        MemberCamber Camber,
        double Shortening_m) : NamedAgeDeformation
    {
        public CalcValue<Length>? ShorteningAtSlabCentroid { get; init; }
    }

    /// <summary>
    /// The calculation produced no value at the queried age.
    /// </summary>
    /// <param name="UnsolvedSections_m">section Zs [m]</param>
    public sealed record NotComputed(ImmutableArray<double> UnsolvedSections_m) : NamedAgeDeformation;

    /// <summary>
    /// No load-bearing service section exists yet at the queried age.
    /// </summary>
    public sealed record NoLoadStartsInErection : NamedAgeDeformation;
}
