using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks.Engine;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// A cut section built and read as the checks see it: on its own concrete body, which may be
/// pieces of the plank rather than the plank its state names.
/// </summary>
internal static class CutSections
{
    /// <summary>The inputs the cut is built from: its state, with its own concrete body.</summary>
    public static SectionBuildInputs Inputs(CutSection cut) =>
        SectionBuildInputs.From(cut.State) with { Body = cut.Body };

    /// <summary>The cut's section and its prestress artifacts.</summary>
    public static SectionBuildResult BuildResult(CutSection cut, CancellationToken ct) =>
        ConcreteSectionFactory.BuildResult(Inputs(cut), ct);

    /// <summary>
    /// The check template of the cut, from the engine input its state gives: a plank is read on the
    /// cut's own body, and a cut that saws through a core opens one.
    /// </summary>
    public static SectionCheckInput Template(CutSection cut, SectionCheckInput engine)
    {
        var plank = engine.Project.Plank;
        return engine with
        {
            Project = engine.Project with
            {
                Plank = new Lazy<HollowCorePlank?>(() => plank.Value is { } whole
                    ? whole with { Body = cut.Body, CutOpensACore = whole.CutOpensACore || cut.Sawn.Either }
                    : null),
            },
        };
    }
}
