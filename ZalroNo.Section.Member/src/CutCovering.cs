using System.Collections.Immutable;
using System.Linq;

namespace ZalroNo.Section.Member;

/// <summary>What cuts one cross-section of the member's slab:
/// <see cref="Blocks"/> names the <see cref="CutBlock"/>s covering the
/// cross-section by their index in the layout — empty where none does, the
/// covering <see cref="CutCovering.Uncut"/>.</summary>
public sealed record CutCovering
{
    /// <summary>The slab uncut at the cross-section — no cut block covers it.</summary>
    public static CutCovering Uncut { get; } = new(ImmutableArray<int>.Empty);

    /// <summary>The blocks, by index into the layout, each once, in ascending
    /// order.</summary>
    private readonly ImmutableArray<int> blockIndices;

    /// <summary>Names the blocks — each once, in ascending order, none negative; the
    /// empty covering is <see cref="CutCovering.Uncut"/>.</summary>
    public CutCovering(ImmutableArray<int> blocks)
    {
        // The distinct, sorted copy matches only when there are no repeats and no disorder. [0, 2,
        // 2] and [2, 0] throw, and [0, 2] passes. Equals and GetHashCode compare the sequence as
        // given, so they depend on this canonical order.
        if (blocks.Any(index => index < 0)
            || !blocks.SequenceEqual(blocks.Distinct().Order()))
        {
            throw new System.ArgumentException(
                $"A covering names each block once, in ascending order; got "
                + $"[{string.Join(", ", blocks)}].");
        }

        // An empty array is accepted. Equals compares by sequence, so every empty covering equals
        // Uncut.
        blockIndices = blocks;
    }

    /// <summary>The blocks covering the slab at this cross-section — empty where no
    /// block does (see <see cref="CutCovering.Uncut"/>).</summary>
    public ImmutableArray<int> Blocks => blockIndices;

    /// <summary>True where no cut block covers the cross-section —
    /// <see cref="CutCovering.Uncut"/>, the slab whole.</summary>
    public bool IsUncut => Blocks.IsEmpty;

    /// <summary>True when both name the same blocks in the same order.</summary>
    public bool Equals(CutCovering? other) => other is not null
        && Blocks.SequenceEqual(other.Blocks);

    /// <summary>Equal covering implies equal hashes.</summary>
    public override int GetHashCode() => Blocks.Aggregate(
        17, (hash, index) => (hash * 31) + index);

    /// <summary>The blocks' indices.</summary>
    public override string ToString() => $"[{string.Join(", ", Blocks)}]";
}
