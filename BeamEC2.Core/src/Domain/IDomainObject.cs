/*
 * Gives a domain object a Guid identity through its Id.
 */
using System;

namespace BeamEC2.Core.Domain;

public interface IDomainObject
{
    Guid Id { get; }
}
