/*
 * Bundles an axial force with moments about x and y.
 */
using UnitsNet;

namespace ZalroNo.Section.Analysis;

public readonly record struct ElasticActions(Force N, Torque M_x, Torque M_y)
{
    /// <summary>
    /// The default value, with zero force and zero moments.
    /// </summary>
    public static ElasticActions None => default;
}
