/*
 * Base for loads spread over a range, storing both global end positions exactly as given, without
 * the rounding the concentrated base applies.
 */
using BeamEC2.StructuralAnalysis.Interfaces;
using System.Runtime.Serialization;
using UnitsNet;

namespace BeamEC2.Core.Domain.Loads;

[DataContract]
public abstract class DistributedLoadBase : LoadBase, IDistributedLoad
{
    protected DistributedLoadBase(Guid id, Length x0_Global, Length x1_Global, LoadCoordinates loadCoordinates, bool isInactivated, DateTime created)
        : base(id, loadCoordinates, isInactivated, created)
    {
        X0_Global = x0_Global;
        X1_Global = x1_Global;
    }

    [DataMember] public Length X0_Global { get; }
    [DataMember] public Length X1_Global { get; }

    /// <summary>
    /// In TrapezoidalLoad, only coordinates strictly between X0 and X1 cut the load, producing one
    /// piece per cut plus a final piece.
    /// </summary>
    public abstract IEnumerable<LoadBase> SplitByXCoordinates(IEnumerable<Length> xCoordinates);
}
