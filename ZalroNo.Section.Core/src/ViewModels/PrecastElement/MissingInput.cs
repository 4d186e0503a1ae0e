using ZalroNo.Section.Core.PrecastElement;
using System.Collections.Immutable;
using System.Linq;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>The missing-input kinds the band speaks — the closed sibling of <see cref="PrecastKind"/>. Each names ONE engine-ready member's own wanting.</summary>
public abstract record MissingInput
{
    /// <summary>
    /// Private so only the nested records can derive from it, which keeps the kinds closed at the
    /// eight below. None of them carries data, so record equality makes any two instances of the
    /// same kind equal. Of yields each kind at most once, in a fixed order: strand pattern or
    /// layers, grade, cement class, free edges, humidity, initial stress, then strength at
    /// transfer. BandNeed words each entry by that position.
    /// </summary>
    private MissingInput() { }

    /// <summary>The wanting of a verdict — the kinds of a not-run member's missing inputs (empty for every other verdict). A SlabStrip member wants StrandLayers instead of a StrandPattern.</summary>
    public static ImmutableArray<MissingInput> Of(MemberVerdict verdict) =>
        verdict is MemberVerdict.NotRun notRun
            ? new MissingInput?[]
              {
                  notRun.NoStrandPattern
                      ? notRun.Kind is PrecastKind.SlabStrip
                          ? new StrandLayers()
                          : new StrandPattern()
                      : null,
                  notRun.NoConcreteGrade ? new ConcreteGrade() : null,
                  notRun.NoCementClass ? new CementClass() : null,
                  notRun.NoFreeEdges ? new FreeEdges() : null,
                  notRun.NoHumidity ? new Humidity() : null,
                  notRun.NoInitialStress ? new InitialStress() : null,
                  notRun.NoStrengthAtTransfer ? new StrengthAtTransfer() : null
              }
                .OfType<MissingInput>()
                .ToImmutableArray()
            : [];

    /// <summary>The sealed humidity wanting.</summary>
    public sealed record Humidity : MissingInput;

    /// <summary>The sealed cement class wanting.</summary>
    public sealed record CementClass : MissingInput;

    /// <summary>The sealed free-edge wanting.</summary>
    public sealed record FreeEdges : MissingInput;

    /// <summary>The sealed initial prestress wanting.</summary>
    public sealed record InitialStress : MissingInput;

    /// <summary>The sealed release-strength wanting.</summary>
    public sealed record StrengthAtTransfer : MissingInput;

    /// <summary>The sealed grade wanting.</summary>
    public sealed record ConcreteGrade : MissingInput;

    /// <summary>The sealed strand-pattern wanting — a non-slab member's STRAND PATTERN.</summary>
    public sealed record StrandPattern : MissingInput;

    /// <summary>The sealed strand-layer wanting — a SlabStrip member's STRAND LAYERS.</summary>
    public sealed record StrandLayers : MissingInput;
}
