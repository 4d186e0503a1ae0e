/*
 * Coordinate systems for load input, local or global, absolute or relative, serialized by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BeamEC2.Core.Domain.Loads;

[JsonConverter(typeof(StringEnumConverter))]
public enum LoadCoordinates
{
    LocalAbsolute,
    LocalRelative,
    GlobalAbsolute,
    GlobalRelative
}
