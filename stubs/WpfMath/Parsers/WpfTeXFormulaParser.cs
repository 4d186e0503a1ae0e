// Stand-in for WpfMath's shared parser instance.
using XamlMath;

namespace WpfMath.Parsers;

public static class WpfTeXFormulaParser
{
    public static TexFormulaParser Instance { get; } = new();
}
