using UnitsNet;

namespace ZalroNo.Section.Analysis;

public class StressAnalysisResult
{
    public StressAnalysisResult(ConcreteStressField concreteStressField,
        ReinforcementStresses lumpedReinforcementStresses,
        ReinforcementStresses strandStresses,
        Length? neutralAxisDepth = null)
    {
        ConcreteStressField = concreteStressField;
        LumpedReinforcementStresses = lumpedReinforcementStresses;
        StrandStresses = strandStresses;
        NeutralAxisDepth = neutralAxisDepth;
    }

    public ConcreteStressField ConcreteStressField
    {
        get;
    }

    public ReinforcementStresses LumpedReinforcementStresses
    {
        get;
    }

    public ReinforcementStresses StrandStresses
    {
        get;
    }

    /// <summary>
    /// This is null when the caller supplied no depth.
    /// </summary>
    public Length? NeutralAxisDepth
    {
        get;
    }

    public bool IsCracked => ConcreteStressField.IsCracked;

    /// <summary>
    /// This stays null unless the result was built through ReadOn, so ElasticSection is null on
    /// results from the public constructor. The section factory runs at most once, on the first
    /// read.
    /// </summary>
    private Lazy<ElasticSectionState>? _elasticSection;

    public ElasticSectionState? ElasticSection => _elasticSection?.Value;

    // Whether this result's fields are read on the strand line rather than on its concrete-strain basis.
    public bool ReadOnStrands
    {
        get;
        private init;
    }

    // A copy of this result carrying a lazily built elastic section and the strand-line reading flag.
    internal StressAnalysisResult ReadOn(Func<ElasticSectionState> section, bool onStrands) => new (ConcreteStressField, LumpedReinforcementStresses, StrandStresses, NeutralAxisDepth)
    {
        _elasticSection = new Lazy<ElasticSectionState>(section),
        ReadOnStrands = onStrands
    };
}
