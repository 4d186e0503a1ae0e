using ZalroNo.Section.Core.PrecastElement;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// 
/// the coloured dot the status cell opens on, from the states the rest of the tab already writes out
/// </summary>
public static class MemberStatusMark
{
    /// <param name="verdict">The state of the member</param>
    /// <returns>The mark the status cell shows</returns>
    public static StatusMark Of(MemberVerdict verdict) => verdict switch
    {
        MemberVerdict.Fails => new StatusMark.Fail(),
        MemberVerdict.NotRun or MemberVerdict.Refused or MemberVerdict.Stopped => new StatusMark.NotRun(),
        MemberVerdict.Waiting => new StatusMark.Information(),
        MemberVerdict.Passes or MemberVerdict.Running or MemberVerdict.Cancelled => new StatusMark.None()
    };
}
