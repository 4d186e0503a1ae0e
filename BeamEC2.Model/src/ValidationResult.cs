/*
 * Bundles a validity flag, a message and a list of warnings.
 */
using System.Collections.Generic;

namespace BeamEC2.Model
{
    public record struct ValidationResult(bool IsValid, string ValidationMessage, List<ValidationWarning> Warnings);
}
