using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZalroNo.Section.DesignCodes.Loads;

/// <summary>
///     The alternate action arms an Annex-J rule may check, richer than a single collapsed demand.
/// </summary>
/// <remarks>
///     <para>
///         J.2(1) carries exactly one action with an unconditional shear–torsion interaction and no
///         alternate arm (the Bredt–nodal rule names one loading and evaluates shear/torsion cross-
///         strain regardless of torsion magnitude). J.3(1) and J.8 are richer: their expressions
///         branch on T/V&lt;sub&gt;Sd&lt;/sub&gt;, so the evaluator must give the decision maker
///         the alternate arm (the small-torsion arm of J.3(1)) to fall to.
///     </para>
///     <para>
///         The value (provenance) stays disjoint from detail (arm-expression maths): the panel
///         supplies this through <c>CheckEvaluation.WithAlternateArm(...)</c>- it is a property the
///         detail design code exposes, never a value the provenance name computes.
///     </para>
/// </remarks>
public sealed class AlternateArms : IReadOnlyList<UlsDesignActions>, IEquatable<AlternateArms>
{
    /// <summary>No alternates, i.e. the rule carries a single stated load (J.2(1)).</summary>
    public static AlternateArms None { get; } = new(ImmutableArray<UlsDesignActions>.Empty);

    /// <summary>
    /// Order is significant: equality and hashing both walk the arms in sequence.
    /// </summary>
    private readonly ImmutableArray<UlsDesignActions> _arms;

    /// <summary>
    /// Only this assembly builds instances; outside callers start from None or a Select result.
    /// </summary>
    internal AlternateArms(ImmutableArray<UlsDesignActions> arms)
    {
        _arms = arms;
    }

    /// <summary>The number of alternate arms.</summary>
    public int Count => _arms.Length;

    /// <summary>Whether there are no alternates: the rule carries a single stated load.</summary>
    public bool IsEmpty => _arms.IsEmpty;

    /// <summary>The alternate at <paramref name="index"/>.</summary>
    public UlsDesignActions this[int index] => _arms[index];

    /// <summary>
    ///     Transformed copies of these arms (which share their per-arm provenance), or this unchanged
    ///     if there are none.
    /// </summary>
    internal AlternateArms Select(Func<UlsDesignActions, UlsDesignActions> map)
    {
        // None maps to itself, so Select never allocates for the single-load case.
        // AsImmutableArray wraps the fresh array without copying, and nothing else holds that
        // array.
        return IsEmpty ? this : new AlternateArms(ImmutableCollectionsMarshal.AsImmutableArray(_arms.Select(map).ToArray()));
    }

    /// <inheritdoc />
    public IEnumerator<UlsDesignActions> GetEnumerator()
    {
        // The cast is needed because ImmutableArray's own enumerator is a struct that does not
        // implement IEnumerator<T>.
        return ((IEnumerable<UlsDesignActions>) _arms).GetEnumerator();
    }

    /// <inheritdoc />
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <inheritdoc />
    public bool Equals(AlternateArms? other)
    {
        // Equal only with the same arms in the same order, compared with UlsDesignActions' default
        // equality.
        return other != null && _arms.SequenceEqual(other._arms);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        return Equals(obj as AlternateArms);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Combines the arms in order, matching SequenceEqual, so equal sets hash alike; every
        // empty set hashes to the same value.
        var hash = new HashCode();

        foreach (UlsDesignActions arm in _arms)
        {
            hash.Add(arm);
        }

        return hash.ToHashCode();
    }
}
