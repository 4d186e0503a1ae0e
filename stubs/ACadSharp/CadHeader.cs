// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using ACadSharp.Types.Units;

namespace ACadSharp;

/// <summary>The header variables the reader keeps.</summary>
public class CadHeader
{
    /// <summary>The drawing unit ($INSUNITS); <see cref="UnitsType.Unitless"/> when the drawing states none.</summary>
    public UnitsType InsUnits { get; internal set; } = UnitsType.Unitless;
}
