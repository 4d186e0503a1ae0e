// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
namespace ACadSharp.Entities;

/// <summary>Text that carries a tag: an attribute.</summary>
public abstract class AttributeBase : TextEntity
{
    public string Tag { get; internal set; } = string.Empty;
}
