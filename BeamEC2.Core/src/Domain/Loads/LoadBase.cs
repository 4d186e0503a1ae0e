/*
 * Common root for all loads, carrying the coordinate system, the inactivation flag, and the
 * creation time passed on to DomainObject.
 */
using BeamEC2.StructuralAnalysis.Interfaces;
using System.Runtime.Serialization;

namespace BeamEC2.Core.Domain.Loads;

[DataContract]
public abstract class LoadBase : DomainObject, ILoad
{
    protected LoadBase(Guid id, LoadCoordinates loadCoordinates, bool isInactivated, DateTime created) : base(id, created)
    {
        LoadCoordinates = loadCoordinates;
        IsInactivated = isInactivated;
    }

    /// <summary>
    /// The shown subclasses return a copy with a new Id but the same Created value.
    /// </summary>
    public abstract LoadBase Duplicate();
    [DataMember] public LoadCoordinates LoadCoordinates { get; }
    [DataMember] public bool IsInactivated { get; }
    
    [DataMember] public abstract string LoadType { get; }
}
