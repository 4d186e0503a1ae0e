/*
 * Models a section's staging state as a closed set of records: monolithic, composite with all its
 * inputs, or waiting with a reason for the missing input.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

using Loads = ZalroNo.Section.DesignCodes.Loads;

public abstract record SectionStaging
{
    /// <summary>
    /// The private constructor lets only nested records derive, so matching covers a fixed set of
    /// cases.
    /// </summary>
    private SectionStaging() { }

    public sealed record Monolithic : SectionStaging
    {
    }

    public sealed record Composite(Section.Analysis.ToppedSection Topped,
        IToppedSlab Cast,
        Loads.LoadingConditionSplits.Stated Splits,
        Section.Analysis.IDifferentialShrinkageStress Release) : SectionStaging
    {
    }

    public abstract record Waiting : SectionStaging
    {
        private Waiting() { }

        public abstract MissingInputReason Reason { get; init; }

        public sealed record OnLoadingConditions(MissingInputReason Reason) : Waiting
        {
        }

        /// <summary>
        /// Has Composite's inputs except the differential shrinkage stress.
        /// </summary>
        public sealed record OnShrinkage(
            Section.Analysis.ToppedSection Topped,
            IToppedSlab Cast,
            Loads.LoadingConditionSplits.Stated Splits,
            MissingInputReason Reason) : Waiting
        {
        }
    }
}
