// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using System.Collections;

namespace ACadSharp.Objects.Collections;

/// <summary>The layouts of a drawing, in the order it lists them.</summary>
public class LayoutCollection : IEnumerable<Layout>
{
    private readonly List<Layout> _layouts;

    internal LayoutCollection(List<Layout> layouts) => _layouts = layouts;

    public IEnumerator<Layout> GetEnumerator() => _layouts.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
