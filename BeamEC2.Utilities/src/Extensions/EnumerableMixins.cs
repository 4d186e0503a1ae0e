/*
 * Sequence helpers. ConcatIf appends a second sequence only when a condition holds.
 * GetLocalMinimums and GetLocalMaximums scan a materialised list and yield items whose selected
 * value is a strict local extreme, treating a run of equal values as one point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeamEC2.Utilities.Extensions
{
    public static class EnumerableMixins
    {
        public static IEnumerable<T> ConcatIf<T>(this IEnumerable<T> @this, bool condition, IEnumerable<T> second)
            => condition ? @this.Concat(second) : @this;
        
        public static IEnumerable<T> GetLocalMinimums<T>(this IEnumerable<T> items, Func<T, double> selector)
        {
            var itemsList = items.ToList();
            var lastItemIndex = itemsList.Count - 1;
            // Past the last item the next value is double.MaxValue, so the last item can count as
            // a minimum. prevVal also starts at MaxValue, so the first item can too. Empty input
            // yields nothing.
            Func<int, double> nextValueFunc = i => i + 1 <= lastItemIndex ? selector(itemsList[i + 1]) : double.MaxValue;
            var prevVal = double.MaxValue;

            for (int i = 0; i <= lastItemIndex; ++i)
            {
                var item = itemsList[i];
                var val = selector(item);
                var nextVal = nextValueFunc(i);
                
                if (nextVal >= val && prevVal > val)
                {
                    // A run of equal values is skipped to its end, and the run's first item is
                    // yielded only if the value then rises. Example: [3, 1, 1, 2] yields the item
                    // at index 1, while [3, 1, 1, 0] yields only index 3.
                    while (nextVal == val)
                    {
                        val = selector(itemsList[++i]);
                        nextVal = nextValueFunc(i);
                    }
                    
                    if (nextVal > val)
                        yield return item; 
                }

                prevVal = val;
            }
        }
        
        public static IEnumerable<T> GetLocalMaximums<T>(this IEnumerable<T> items, Func<T, double> selector)
        {
            var itemsList = items.ToList();
            var lastItemIndex = itemsList.Count - 1;
            // Mirror of GetLocalMinimums, with MinValue sentinels and reversed comparisons.
            Func<int, double> nextValueFunc = i => i + 1 <= lastItemIndex ? selector(itemsList[i + 1]) : double.MinValue;
            var prevVal = double.MinValue;

            for (int i = 0; i <= lastItemIndex; ++i)
            {
                var item = itemsList[i];
                var val = selector(item);
                var nextVal = nextValueFunc(i);
                
                if (nextVal <= val && prevVal < val)
                {
                    while (nextVal == val)
                    {
                        val = selector(itemsList[++i]);
                        nextVal = nextValueFunc(i);
                    }
                    
                    if (nextVal < val)
                        yield return item; 
                }

                prevVal = val;
            }
        }
    }
}
