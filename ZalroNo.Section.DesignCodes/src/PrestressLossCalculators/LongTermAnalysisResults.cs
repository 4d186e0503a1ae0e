using ZalroNo.Section.Analysis;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

/// <summary>The long-term state of a prestressed section: its stresses, the effective modulus and the method used.</summary>
public sealed class LongTermAnalysisResults
{
    public required StressAnalysisResult Stresses { get; init; }

    public required Pressure EffectiveElasticModulus { get; init; }

    public required string CalculationMethod { get; init; }
}
