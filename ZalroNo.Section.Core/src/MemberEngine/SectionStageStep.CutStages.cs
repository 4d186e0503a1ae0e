using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.MemberEngine;

internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    private sealed partial class CutVariant
    {
        /// <summary>
        /// Each stage's section and context, worked out once on first read from the build values
        /// the variant holds (<see cref="SectionOf"/>, <see cref="ContextOf"/>).
        /// </summary>
        private PerStage<PrestressedSection>? _sectionIn;
        private PerStage<StageContext>? _contextIn;
        private object? _stagesLock;
    }
}
