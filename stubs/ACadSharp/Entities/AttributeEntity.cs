// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
namespace ACadSharp.Entities;

/// <summary>An ATTRIB: the value a block reference gives one of its block's attributes.</summary>
public class AttributeEntity : AttributeBase
{
    public override string ObjectName => "ATTRIB";
}
