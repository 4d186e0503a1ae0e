// Stand-in for the MicroMvvm package, which is not served here. The parts only write
// `using MicroMvvm;` and call nothing from it, so the namespace is all this assembly holds.
namespace MicroMvvm;

internal static class NamespaceMarker;
