/*
 * Holds one colour band's lower and upper field values.
 */
namespace ZalroNo.Section.Core.Visualization.MeshField;

public readonly record struct MeshFieldInterval(double Lower, double Upper);
