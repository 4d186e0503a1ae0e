namespace ZalroNo.Section.Analysis;

public partial class ConcreteSection
{
    /// <summary>
    /// The neutral-axis depth, in metres, that stands for an unbounded one: a plane this deep is uniform over any
    /// section to the last digit. UnitsNet holds no infinite length, so an infinitely deep axis is given this depth.
    /// </summary>
    private const double UnboundedDepth_m = 1e150;
}
