namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

using System;

using UnitsNet;

using ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// Describes how a concrete row is reinforced.
/// </summary>
public abstract record ConcreteReinforcement
{
    /// <summary>
    /// The private constructor limits subtypes to the nested records, so callers can match on
    /// exactly Reinforced or Plain.
    /// </summary>
    private ConcreteReinforcement()
    {
    }

    /// <summary>Reinforced concrete.</summary>
    public sealed record Reinforced : ConcreteReinforcement;

    /// <summary>Unreinforced (plain) concrete.</summary>
    public sealed record Plain : ConcreteReinforcement;
}

/// <summary>
/// Describes how a concrete row was cast.
/// </summary>
public abstract record ConcreteCasting
{
    /// <summary>
    /// Only the nested Precast and CastInSitu records can derive from this.
    /// </summary>
    private ConcreteCasting()
    {
    }

    /// <summary>Concrete cast off site and delivered to the works.</summary>
    public sealed record Precast : ConcreteCasting;

    /// <summary>Concrete cast in situ.</summary>
    public sealed record CastInSitu : ConcreteCasting;
}

/// <summary>
/// Describes what the concrete row lies on.
/// </summary>
public abstract record Bedding
{
    /// <summary>
    /// Only Dry and Bedded can derive from this.
    /// </summary>
    private Bedding()
    {
    }

    /// <summary>The concrete row is not bedded.</summary>
    public sealed record Dry : Bedding;

    /// <summary>The concrete row is bedded, contributing its bedding strength.</summary>
    /// <param name="BeddingStrength">The bedding strength contribution.</param>
    public sealed record Bedded(Pressure BeddingStrength) : Bedding;
}

/// <summary>
/// Describes the fill placed in the slab's cores.
/// </summary>
public abstract record CoreFill
{
    /// <summary>
    /// Only None and Filled can derive from this. A fill of zero cores cannot be built.
    /// </summary>
    private CoreFill()
    {
    }

    /// <summary>The cores are not filled.</summary>
    public sealed record None : CoreFill;

    /// <summary>The cores are filled with concrete of the stated grade.</summary>
    public sealed record Filled : CoreFill
    {
        /// <param name="cores">The number of cores to fill; at least one.</param>
        /// <param name="length">The length of the filled part from the slab end; above zero.</param>
        /// <param name="grade">The fill's concrete grade.</param>
        public Filled(int cores, Length length, ConcreteGrade grade)
        {
            // A null grade throws before cores or length are checked.
            ArgumentNullException.ThrowIfNull(grade);
            if (cores < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(cores), cores, "A fill fills at least one core.");
            }

            // Written as a negated comparison so NaN fails it too, since every comparison with NaN
            // is false. IsFinite then rejects positive infinity. Zero and negative lengths throw.
            if (!(length.Meters > 0d) || !double.IsFinite(length.Meters))
            {
                throw new ArgumentOutOfRangeException(nameof(length), length, "A fill runs a length above zero from the slab end.");
            }

            Cores = cores;
            Length = length;
            Grade = grade;
        }

        /// <summary>The number of cores filled.</summary>
        public int Cores { get; }

        /// <summary>The length of the filled part from the slab end.</summary>
        public Length Length { get; }

        /// <summary>The fill's concrete grade.</summary>
        public ConcreteGrade Grade { get; }
    }
}
