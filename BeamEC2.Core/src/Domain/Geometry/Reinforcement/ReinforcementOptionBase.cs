/*
 * Shared base for reinforcement options: an identified, named alternative with a lock flag, both
 * set once in the constructor and serialized.
 */
using System;
using System.Runtime.Serialization;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Domain.Geometry.Reinforcement;

[DataContract]
[Migratable("1419389226")]
public abstract class ReinforcementOptionBase : DomainObject
{
    protected ReinforcementOptionBase(Guid id, string name, bool isLocked) : base(id)
    {
        Name = name;
        IsLocked = isLocked;
    }

    [DataMember]
    public string Name { get; }

    [DataMember]
    public bool IsLocked { get; }
}
