/*
 * Lazily replaces or drops the elements of a sequence whose Id matches a given domain object,
 * leaving the other elements and their order unchanged.
 */
using BeamEC2.Core.Domain;

namespace BeamEC2.Utilities.Extensions;

public static class CollectionExtensions
{
    public static IEnumerable<T> ReplaceByGuid<T>(this IEnumerable<T> @this, T newObject)
        where T : IDomainObject => @this.Select(x => x.Id == newObject.Id ? newObject : x);

    public static IEnumerable<T> RemoveByGuid<T>(this IEnumerable<T> @this, T removeObject)
        where T : IDomainObject => @this.Where(x => x.Id != removeObject.Id);
}
