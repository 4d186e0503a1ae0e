namespace ZalroNo.Section.NumericExtensions;

/// <summary>
/// Provides helpers for sorting and deduplicating numeric values.
/// </summary>
public static class DistinctAscending
{
    /// <summary>
    /// Sorts the speciefied values in ascending order and removes duplicate entries while preserving the first occurrence of equal values.
    /// </summary>
    /// <remarks>
    /// After this method returns, the beginning of <paramref name="values"/> contains only
    /// the distinct values in ascending order, and the returned value indicates how many items
    /// remain in that sorted, de-duplicated prefix.
    /// <para>Values that compare equal are collapsed into a single entry. For zero and <see cref="double.NaN"/>, the exact
    /// value of the first occurrence in the input (the sign of the zero, or the <see langword="NaN"/> payload) is the one kept.</para>
    /// </remarks>
    /// <param name="values">A span containing the values to sort and de-duplicate in place. The values are sorted in ascending order before
    /// duplicates are removed.</param>
    /// <returns>The number of distinct values remaining in the beginning of <paramref name="values"/> after sorting and de-duplication.</returns>
    public static int InPlaceKeepingFirstOfEqual(Span<double> values)
    {
        // An empty span returns 0 here. The compaction below starts with the first element already
        // kept, so it needs at least one element.
        if (values.IsEmpty)
        {
            return 0;
        }
        else
        {
            double zeroRepresentative = double.NaN;
            double nanRepresentative = double.NaN;
            bool hasZeroRepresentative = false;
            bool hasNanRepresentative = false;

            // Sort/dedupe preserves one value for comparer-equal groups, but does
            // not guarantee whether a chosen +0 value will be +0 or -0. Capture the
            // exact representatives only when that choice can affect the result.
            foreach (double value in values)
            {
                // == matches both +0 and -0, so the first zero of either sign is captured. NaN
                // never matches it, so NaN falls through to the next branch.
                if (!hasZeroRepresentative &&
                    value == 0d)
                {
                    hasZeroRepresentative = true;
                    zeroRepresentative = value;
                }
                else if (!hasNanRepresentative &&
                         double.IsNaN(value))
                {
                    hasNanRepresentative = true;
                    nanRepresentative = value;
                }
            }

            // Sort, then compact the distinct values to the front of the span.
            MemoryExtensions.Sort(values);
            int distinct = 1;
            for (int i = 1; i < values.Length; i += 1)
            {
                // Equals treats NaN as equal to NaN, so the NaNs that sort together collapse into
                // one; == would keep every NaN. +0 and -0 also compare equal here and collapse.
                if (!values[i].Equals(values[distinct - 1]))
                {
                    // distinct never exceeds i, so this write never overwrites an element that has
                    // not been read yet.
                    values[distinct++] = values[i];
                }
            }

            // Numeric equality treats 0d and -0d as equal and treats NaN according to NaN's
            // equality rules. After the sort/de-dupe pass, substitute the original
            // distinct zero/NaN representatives only for surviving values in their
            // equal groups, preserving first-occurrence semantics without changing
            // ordinary non-zero, non-NaN values.
            for (int i = 0; i < distinct; i += 1)
            {
                // For example, {-0, 1, +0} compacts to two values, and the kept zero is set back
                // to -0 because -0 was seen first.
                if (hasZeroRepresentative &&
                    values[i] == 0d)
                {
                    values[i] = zeroRepresentative;
                }
                else if (hasNanRepresentative &&
                         double.IsNaN(values[i]))
                {
                    values[i] = nanRepresentative;
                }
            }

            // Elements from index distinct onward are leftovers and carry no meaning.
            return distinct;
        }
    }
}
