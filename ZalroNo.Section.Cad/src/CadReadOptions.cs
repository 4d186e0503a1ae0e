/*
 * Gathers the layer, unit and closure policies, all three required, that a CAD read is given.
 */
namespace ZalroNo.Section.Cad;

public sealed record CadReadOptions
{
    public required CadLayerSelection Layers { get; init; }

    public required CadUnitPolicy Units { get; init; }

    public required CadClosurePolicy Closure { get; init; }
}
