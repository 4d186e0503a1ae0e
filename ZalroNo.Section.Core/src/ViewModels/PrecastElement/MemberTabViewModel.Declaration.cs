using ZalroNo.Section.Core.ViewModels.Strands;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public sealed partial class MemberTabViewModel : PrecastTabViewModel, IStrandRowEdits, IStrandPatternHost, IDisposable, IBuildsAhead
{
}
