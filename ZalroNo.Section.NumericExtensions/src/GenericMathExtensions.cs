using System.Numerics;

namespace ZalroNo.Section.NumericExtensions;

/// <summary>
/// Provides generic mathematical extension methods for enumerables of numbers, offering operations such as summation
/// for types that support addition and define an additive identity.
/// </summary>
/// <remarks>These extension methods are useful for performing common aggregate operations on sequences of any
/// numeric type, including integers and floating-point numbers, using a unified, type-safe approach. All methods are
/// designed to work with LINQ and custom collections, and are safe for use with any type that supports basic arithmetic
/// operations. When working with large collections or computationally intensive scenarios, consider the performance
/// characteristics of the underlying enumerable source.</remarks>
public static class GenericMathExtensions
{
    #region T must implement IAdditionOperators<T, T, T> and IAdditiveIdentity<T, T>
    /// <summary>
    /// Sum is a property, so it is read without parentheses. The fold starts at T.AdditiveIdentity,
    /// so an empty sequence gives that value, which is 0 for numeric types. For example, [1, 2, 3]
    /// gives 0 + 1 + 2 + 3 = 6. Overflow follows T's + operator.
    /// </summary>
    extension<T>(IEnumerable<T> source)
        where T : IAdditionOperators<T, T, T>, IAdditiveIdentity<T, T>
    {
        /// <summary>
        /// Computes the sum of all values in the sequence.
        /// </summary>
        /// <param name="source">A sequence of values to sum.</param>
        /// <returns>The total sum of all elements in the sequence.</returns>
        public T Sum
            => source.Aggregate(T.AdditiveIdentity, (i, j) => i + j);
    }
    #endregion T must implement IAdditionOperators<T, T, T> and IAdditiveIdentity<T, T>
}
