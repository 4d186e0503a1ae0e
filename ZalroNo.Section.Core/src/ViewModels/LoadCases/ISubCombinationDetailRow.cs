using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>A loads-grid row that opens onto one sub-combination's detail: its factor expression and its breakdown.</summary>
internal interface ISubCombinationDetailRow
{
    ResolvedFactorExpression? Expression { get; }

    SubCombinationBreakdown? Breakdown { get; }
}
