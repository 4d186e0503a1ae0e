using System;
using System.Collections.Immutable;

using ZalroNo.Section.DesignCodes.Combinations;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The per-document override for one combination equations key as one published set offers it: the set
/// either carries its own <see cref="Named"/> equation, defers to <c>EN 1990</c>'s equation
/// (<see cref="DefersToEn1990"/>), or does not publish the equation at all (<see cref="Absent"/>).
/// </summary>
public abstract record EquationInSet
{
    /// <summary>Prevents a derived type outside the nested cases from being declared.</summary>
    private EquationInSet()
    { }

    /// <summary>
    /// Gets a value indicating whether the designer's enumeration should offer the set, <see langword="false"/>
    /// only for <see cref="Absent"/>.
    /// </summary>
    internal abstract bool IsOffered { get; }

    /// <summary>
    /// Resolves <paramref name="equationKey"/> as <paramref name="asked"/> publishes it. A
    /// <see cref="DefersToEn1990"/> entry answers from the <c>EN 1990</c> catalogue whichever set asked.
    /// </summary>
    /// <param name="equationKey">The <see cref="CombinationEquationKey"/>.</param>
    /// <param name="asked">The <see cref="CombinationEquationSet"/> calling.</param>
    /// <returns>The <see cref="ResolvedEquation"/> the set is handed.</returns>
    internal abstract ResolvedEquation Resolve(CombinationEquationKey equationKey, CombinationEquationSet asked);

    /// <summary>
    /// A set that defers to the catalogue's own equation for this key, the
    /// <see cref="CombinationEquationSet.En1990"/> case.
    /// </summary>
    public sealed record DefersToEn1990 : EquationInSet
    {
        /// <inheritdoc/>
        internal override ResolvedEquation Resolve(
            CombinationEquationKey equationKey, CombinationEquationSet asked)
            => CombinationEquations.Resolve(equationKey, CombinationEquationSet.En1990);

        /// <inheritdoc cref="EquationInSet.IsOffered"/>
        internal override bool IsOffered => true;
    }

    /// <summary>
    /// A set that does not publish the equation.
    /// </summary>
    public sealed record Absent : EquationInSet
    {
        /// <inheritdoc/>
        /// <exception cref="ArgumentOutOfRangeException">Always: the set has no equation with this key.</exception>
        internal override ResolvedEquation Resolve(
            CombinationEquationKey equationKey, CombinationEquationSet asked)
            => throw new ArgumentOutOfRangeException(
                nameof(equationKey), equationKey, CombinationEquations.SetName(asked)
                                                       + " has no equation with this key.");

        /// <inheritdoc cref="EquationInSet.IsOffered"/>
        internal override bool IsOffered => false;
    }

    /// <summary>
    /// A set carrying its own interpretation of the equation: the <see cref="ShortName"/> and
    /// <see cref="Description"/> the designer reads and the <see cref="Citation"/> rendered in its place in the
    /// report. Two sets sharing a label but differing in interpretation carry distinct
    /// <see cref="Disambiguator"/>s to tell them apart.
    /// </summary>
    public sealed record Named : EquationInSet
    {
        /// <summary>
        /// Gets the short name the designer first sees in the equation's report block and its navigation item,
        /// a phrase such as <c>flexural normal-stress check</c> with no label.
        /// </summary>
        public required string ShortName { get; init; }

        /// <summary>
        /// Gets the bare §6.10 label, such as <c>(6.10b)</c>, this equation renders in its report block.
        /// </summary>
        public required string Citation { get; init; }

        /// <summary>
        /// Gets the non-label parenthetical the navigation item and the report heading append to disambiguate an
        /// equation that two sets number with the same label, such as <c>(fundamental)</c> or <c>(accident)</c>.
        /// </summary>
        public required string? Disambiguator { get; init; }

        /// <summary>
        /// Gets the short description of the equation.
        /// </summary>
        public required string Description { get; init; }

        /// <summary>
        /// Gets the equation's symbolic formula, rendered in the report under its <c>E_d</c> heading in the
        /// report's unitless symbolic style.
        /// </summary>
        public required string Formula { get; init; }

        /// <inheritdoc/>
        internal override ResolvedEquation Resolve(
            CombinationEquationKey equationKey, CombinationEquationSet asked)
            => new()
               {
                   PublishedBy = asked,
                   Equation    = this
               };

        /// <inheritdoc cref="EquationInSet.IsOffered"/>
        internal override bool IsOffered => true;
    }
}
