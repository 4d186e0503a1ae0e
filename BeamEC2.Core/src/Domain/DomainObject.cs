/*
 * Base for domain entities that rejects an empty Guid with ArgumentException and stamps Created
 * with the local DateTime.Now unless a time is given.
 */
using System.Runtime.Serialization;

namespace BeamEC2.Core.Domain;

[DataContract]
public abstract class DomainObject : IDomainObject
{
    protected DomainObject(Guid id, DateTime? created = null)
    {
        if (id == Guid.Empty)
            throw new ArgumentException(null, nameof(id));

        Id = id;
        Created = created ?? DateTime.Now;
    }

    public DateTime Created { get; }
    public Guid  Id { get; }
}
