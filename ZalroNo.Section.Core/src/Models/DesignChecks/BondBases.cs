using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.Services;
using static ZalroNo.Section.Core.State.TendonSystem;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Models.DesignChecks;

// NOTE: Wherever section properties are taken at a specific stage or effect, the prestress held by the returned section must be set to the corresponding
// force alongside area and second moment before any yield, envelope, or peak extraction, so that stress and strain are measured on a body carrying the
// same prestress that was used to take its properties. A section built directly rather than through these resolvers must apply PrestressedSection.WithArtifacts
// before extracting peaks, with the same artifacts, for that consistency to hold.

/// <summary>
/// The yield stresses a bond-under-load check extracts from the tendon section, alongside the envelope they correspond to. Present only when the strain zone reinforced was
/// entered at the tendon location; otherwise the check is <see cref="DesignCheckStatus.NotApplicable"/> and no panel is shown for it.
/// </summary>
/// <param name="Within">The tendon location the marks are read at.</param>
/// <param name="Lower">The marks with the lower face read.</param>
/// <param name="Upper">The marks with the upper face read.</param>
public sealed record BondBases(SectionBond.Within Within, DesignCheckBasis Lower, DesignCheckBasis Upper)
{
    /// <summary>
    /// The section's bond bases for the case just analysed, or null when the strain zone reinforced was not entered at the tendon location.
    /// </summary>
    /// <param name="basis">The design-check basis captured from the case just analysed; its <see cref="SectionBond"/> field carries the tendon location and the section at each face.</param>
    internal static BondBases? For(DesignCheckBasis basis)
    {
        // Only the Within bond case gives bases. A null Prestress or any other bond case returns
        // null, which the summary ties to the check being Unapplicable.
        if (basis.Prestress?.Bond is not SectionBond.Within within) return null;

        // Each face is read at the final section stored for that face under within, not at the
        // incoming basis's section, so each mark comes from the body carrying that face's
        // prestress.
        return new(within, basis.AtBound(within.Lower.FinalSection), basis.AtBound(within.Upper.FinalSection));
    }
}
