using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>What the engineer states for one material quantity, where the standard leaves the code's
/// own derivable value a quantity to be taken on authority.</summary>
/// <typeparam name="T">The quantity - <see cref="UnitsNet.Pressure"/>, <see cref="UnitsNet.SpecificMass"/>.</typeparam>
/// <remarks>
/// <para>
/// <see cref="Resolve"/> takes the stated value where there is one. Where there is none, the code
/// derives its own.
/// </para>
/// </remarks>
[JsonConverter(typeof(MaterialOverrideJsonConverterFactory))]
public abstract record MaterialOverride<T>
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so the three cases below
    /// are the only overrides Resolve and the JSON converter ever see.
    /// </summary>
    private MaterialOverride()
    {
    }

    /// <summary>The stated value with where it was read from, or null where the code derives.</summary>
    public abstract MaterialValue<T>? Stated { get; }

    /// <summary>The stated value, or the code's own derivation where there is none.</summary>
    public MaterialValue<T> Resolve(Func<MaterialValue<T>> codeDerivation) => Stated ?? codeDerivation();

    /// <summary>True exactly where the value is the engineer's own number.</summary>
    public abstract bool IsUserSupplied { get; }

    /// <summary>
    /// The engineer states nothing - the code's own derivation stands.
    /// </summary>
    public sealed record CodeDerived : MaterialOverride<T>
    {
        public static MaterialOverride<T> Instance { get; } = new CodeDerived();

        public override MaterialValue<T>? Stated => null;

        public override bool IsUserSupplied => false;
    }

    /// <summary>The engineer's number.</summary>
    public sealed record UserSupplied(T Value) : MaterialOverride<T>
    {
        /// <summary>
        /// No Reference is set here, so CitedIn falls back to the resolving code's reference, and
        /// the converter writes the bare value.
        /// </summary>
        public override MaterialValue<T> Stated => new MaterialValue<T>(Value, MaterialValueSource.UserSupplied);

        public override bool IsUserSupplied => true;
    }

    /// <summary>
    /// A value a standard prints. Distinct from <see cref="UserSupplied"/> in that the value is the
    /// standard's own number and <see cref="Reference"/> names where it is printed.
    /// </summary>
    public sealed record Published(T Value, string Reference) : MaterialOverride<T>
    {
        /// <summary>
        /// The Reference set here makes the converter write the object form, and it is what CitedIn
        /// reports.
        /// </summary>
        public override MaterialValue<T> Stated => new MaterialValue<T>(Value, MaterialValueSource.Published, Reference);

        /// <summary>
        /// False even though Stated is non-null, because the number comes from a standard rather
        /// than from the engineer.
        /// </summary>
        public override bool IsUserSupplied => false;
    }
}
