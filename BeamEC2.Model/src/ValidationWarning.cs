/*
 * Pairs a warning text with an optional action that defaults to null.
 */
using System;

namespace BeamEC2.Model
{
    public record struct ValidationWarning(string Warning, Action fixAction = null);
}
