using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>The section rebuilt with a reduced share of its tendon area, alone and composite.</summary>
public interface IReducedTendonArea
{
    PrestressedSection SlabAlone(double tendonAreaShare, CancellationToken ct);

    PrestressedSection Composite(double tendonAreaShare, CancellationToken ct);
}
