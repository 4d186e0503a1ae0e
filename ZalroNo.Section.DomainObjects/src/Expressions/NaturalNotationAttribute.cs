/*
 * Marker attribute, allowed only on parameters, carrying no data or behaviour.
 */
using System;

namespace ZalroNo.Section.DomainObjects.Expressions;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class NaturalNotationAttribute : Attribute;
