using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The row a lever-arm tally builds for its governing case.</summary>
internal sealed record LeverRow(
    RowUtilization Utilization,
    IPopupDesignResult Popup,
    string? DetailNote,
    string? Caveat = null,
    PublishedResistanceComparison? PublishedComparison = null)
{
    /// <summary>A row whose utilization is its popup's own ratio.</summary>
    public LeverRow(IPopupDesignResult popup, string? detailNote)
        : this(RowUtilization.Of(popup.UtilizationRatio, new UnboundedCause.InItsDeficitShape()), popup, detailNote)
    {
    }
}
