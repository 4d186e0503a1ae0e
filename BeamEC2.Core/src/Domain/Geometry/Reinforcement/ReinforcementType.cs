/*
 * Reinforcement type A or B, serialized by Newtonsoft as its name instead of a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BeamEC2.Core.Domain.Geometry.Reinforcement;

[JsonConverter(typeof(StringEnumConverter))]
public enum ReinforcementType
{
    A,
    B
}
