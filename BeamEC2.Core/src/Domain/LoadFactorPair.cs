/*
 * Holds an immutable pair of upper (superior) and lower (inferior) factors tied to one load case.
 * New values never change an instance: UpdateWith, the tuple conversion and scalar multiplication
 * each build a new object through the private constructor, and only the public and tuple routes
 * generate a fresh Id.
 */
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Utilities.Helpers;
using System.Runtime.Serialization;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Domain;

/// <summary>
/// Represents a pair of upper and a lower factors for a specific load case. Using implicit conversion from tuple,
/// one can just write LoadFactorPair lcfPair1 = (loadCase1, 1.35, 0), for example.
/// </summary>
[Migratable("1534245618")]
[DataContract]
public class LoadFactorPair : DomainObject
{
    [Newtonsoft.Json.JsonConstructor]
    public LoadFactorPair(LoadCase loadCase, double superiorFactor, double inferiorFactor)
        : this(Guid.NewGuid(), loadCase, superiorFactor, inferiorFactor) { }

    private LoadFactorPair(Guid id, LoadCase loadCase, double superiorFactor, double inferiorFactor)
        : base(id)
    {
        LoadCase = loadCase;
        SuperiorFactor = superiorFactor;
        InferiorFactor = inferiorFactor;
    }
    
    /// <summary>
    /// Each argument is resolved with GetValue against the current property, so
    /// UpdateWith(superiorFactor: 1.5) rebuilds the pair with the same Id, load case and inferior
    /// factor.
    /// </summary>
    public LoadFactorPair UpdateWith(
        Optional<Guid> id = default,
        Optional<LoadCase> loadCase = default,
        Optional<double> superiorFactor = default, 
        Optional<double> inferiorFactor = default)
    {
        return new LoadFactorPair(
            id.GetValue(Id),
            loadCase.GetValue(LoadCase),
            superiorFactor.GetValue(SuperiorFactor), 
            inferiorFactor.GetValue(InferiorFactor));
    }
    
    [DataMember] public LoadCase LoadCase { get; }
    [DataMember] public double SuperiorFactor { get; }
    [DataMember] public double InferiorFactor { get; }

    /// <summary>
    /// Yields the load case's Id rather than the LoadCase object, so `var (id, sup, inf) = pair;`
    /// gives a Guid.
    /// </summary>
    public void Deconstruct(out Guid lcId, out double sup, out double inf)
    {
        lcId = LoadCase.Id;
        sup = SuperiorFactor;
        inf = InferiorFactor;
    }

    public override string ToString() => $"LoadCaseFactorPair: {LoadCase.Id}: ({SuperiorFactor}, {InferiorFactor})";

    /// <summary>
    /// Always assigns a new Id, so converting the same tuple twice gives two distinct domain
    /// objects.
    /// </summary>
    public static implicit operator LoadFactorPair((LoadCase loadCase, double sup, double inf) tpl)
        => new(Guid.NewGuid(), tpl.loadCase, tpl.sup, tpl.inf);

    /// <summary>
    /// Keeps Id and load case and scales both factors, for example 1.5 * (lc, 1.35, 0) gives
    /// (2.025, 0); only the double-first operand order is defined.
    /// </summary>
    public static LoadFactorPair operator *(double factor, LoadFactorPair @this)
        => new (@this.Id, @this.LoadCase, factor * @this.SuperiorFactor, factor * @this.InferiorFactor);
}
