namespace BeamEC2.WPF.ViewModels.Reinforcement;

public partial class SpanViewModel
{
    /// <summary>
    /// True while the span has its own height instead of the cross-section height.
    /// </summary>
    public bool IsHeightOverridden => _heightOverride is not null;
}
