using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Cad;

/// <summary>
/// A symbol placed in a drawing: the block it inserts, the layer it is on, where it stands, and the shape it is read as.
/// </summary>
public sealed record CadPlacedSymbol(string Block, string Layer, Point Position, CadSymbolShape Shape);
