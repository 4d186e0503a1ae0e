/*
 * Lets a KeyValuePair be split in place, e.g. foreach (var (k, v) in dict).
 */
using System.Collections.Generic;

namespace BeamEC2.Utilities.Extensions
{
    public static class DictionaryMixins
    {
        public static void Deconstruct<T1, T2>(this KeyValuePair<T1, T2> tuple, out T1 key, out T2 value) 
            => (key, value) = (tuple.Key, tuple.Value);
    }
}
