using System;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.DomainObjects.Materials.Prestress;

/// <summary>How the concrete's age/strength at transfer is established - a sum type:
/// "at an age" (<see cref="ByAge"/>) or "at a stated f<sub>ck,t</sub>" (<see cref="ByStrength"/>) are structurally the two cases.</summary>
[JsonDerivedType(typeof(ByAge), "byAge")]
[JsonDerivedType(typeof(ByStrength), "byStrength")]
public abstract record TransferBasis
{
    /// <summary>
    /// Only the nested cases can derive, so Match covers every value and the two JSON
    /// discriminators, byAge and byStrength, name all of them.
    /// </summary>
    private TransferBasis() { }

    /// <summary>Package default: transfer at 1 day.</summary>
    public static readonly TransferBasis Default = new ByAge(1.0);

    /// <summary>How old the concrete is when the strand is released (days).</summary>
    public abstract double AgeAtTransfer_days { get; init; }

    /// <summary>Folds over the cases.</summary>
    public abstract T Match<T>(Func<ByAge, T> byAge, Func<ByStrength, T> byStrength);

    public sealed record ByAge(double AgeAtTransfer_days) : TransferBasis
    {
        public override T Match<T>(Func<ByAge, T> byAge, Func<ByStrength, T> byStrength) => byAge(this);
    }

    /// <summary>f<sub>ck,t</sub> as claimed by the caller; must be above 0 and at most 90 MPa.</summary>
    public sealed record ByStrength(double CharacteristicStrength_MPa, double AgeAtTransfer_days) : TransferBasis
    {
        /// <summary>
        /// The range check runs on the positional parameter at construction: 90 passes, 0 throws,
        /// and NaN throws because both comparisons are false.
        /// </summary>
        public double CharacteristicStrength_MPa { get; init; } = CharacteristicStrength_MPa is > 0 and <= 90
            ? CharacteristicStrength_MPa
            : throw new ArgumentOutOfRangeException(nameof(CharacteristicStrength_MPa), CharacteristicStrength_MPa, "A stated concrete strength at transfer must be above 0 and at most 90 MPa (EN 1992-1-1 Table 3.1).");

        public override T Match<T>(Func<ByAge, T> byAge, Func<ByStrength, T> byStrength) => byStrength(this);
    }

}
