namespace BeamEC2.Model.Factories
{
    /// <summary>
    /// After a span is added, further spans can follow or the cross-section is chosen.
    /// </summary>
    public interface IHasAddedSpanStage : ISpanSelectionStage, ICrossSectionSelectionStage
    {
    }

    /// <summary>
    /// After a load or load case is added, more loads can follow, the load combinations are chosen,
    /// or the chain goes on to reinforcement, settings and creation.
    /// </summary>
    public interface IHasAddedLoadStage : ILoadSelectionStage, ILoadCombSelectionStage
    {
    }
}
