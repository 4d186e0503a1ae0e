using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace ZalroNo.Section.Core.MemberEngine;

internal static class ImmutableArrays
{
    /// <summary>The array as an immutable array, without a copy; the caller hands over an array it no longer writes.</summary>
    public static ImmutableArray<T> AsImmutableArray<T>(this T[] array) => ImmutableCollectionsMarshal.AsImmutableArray(array);
}
