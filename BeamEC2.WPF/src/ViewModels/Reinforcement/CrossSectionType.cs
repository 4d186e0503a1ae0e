namespace BeamEC2.WPF.ViewModels.Reinforcement;

/// <summary>
/// The section shapes the cross-section page offers.
/// </summary>
public enum CrossSectionType
{
    Rectangular,
    TSection,
    SlabStrip
}
