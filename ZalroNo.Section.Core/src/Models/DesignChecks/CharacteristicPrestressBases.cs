using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Services;
using static ZalroNo.Section.Core.State.TendonSystem;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Models.DesignChecks;

// The ratios and strains a tendon-checks panel derives from RSup and RInf, and the section properties each is
// taken at. It is fixed by what is known before the checks run.

/// <summary>
/// The bases the tendon bond checks use that depend on the characteristic prestress rather than on the governing case: the upper bound and the lower bound.
/// The sections are taken after all losses at a prestress the bounding ratio scaled, so that area, second moment and first moment are exact at the
/// bound rather than imputed; the sections differ between the two because the bounds scale the prestress differently.
/// </summary>
/// <param name="RSup">The estimated upper characteristic prestress ratio.</param>
/// <param name="Upper">The upper bound of the characteristic value, which RSup scales in total, and which the sectional area, second moment and first moment are taken at.</param>
/// <param name="AtUpper">The extremes at the upper bound, carrying the upper bound's section.</param>
/// <param name="RInf">The estimated lower characteristic prestress ratio.</param>
/// <param name="Lower">The lower bound of the characteristic value, which RInf scales in total, and which the sectional area, second moment and first moment are taken at.</param>
/// <param name="AtLower">The extremes at the lower bound, carrying the lower bound's section.</param>
public sealed record CharacteristicPrestressBases(double RSup, StepExpr Upper, DesignCheckBasis AtUpper, double RInf, StepExpr Lower, DesignCheckBasis AtLower)
{
    /// <summary>
    /// The fixed sections the tendon checks take their bases at, or null when the case just analysed carried no prestress.
    /// </summary>
    /// <param name="basis">The design-check basis captured from the case just analysed.</param>
    internal static CharacteristicPrestressBases? For(DesignCheckBasis basis)
    {
        PrestressArtifacts? artifacts = basis.Prestress;
        // A case without prestress artifacts yields neither bound, so the upper and lower bases
        // are always present together or absent together.
        if (artifacts is null) return null;

        IEurocode2NationalAnnex annex = basis.DesignCode.NationalAnnex;
        // Only PostTensionedBonded selects the post-tensioned ratios and bounds; every other
        // prestressing system takes the other branch.
        bool post = basis.State.Prestressing.System is PostTensionedBonded;

        PrestressedSection section = artifacts.FinalSection;
        // The mean force is the final section's prestress force in kilonewtons, tagged as after
        // all losses, so the bound expressions and the scaled sections refer to the same instant.
        MeanPrestressForce afterAllLosses = new(new PrestressInstant.AfterAllLosses(), section.PrestressForce.Kilonewtons);

        // Each ratio is evaluated once, and the same number both fills the record and scales its
        // section below, so RSup and RInf always match the sections they describe.
        double rsup = CharacteristicPrestress.RSup(annex, post).Evaluate();
        double rinf = CharacteristicPrestress.RInf(annex, post).Evaluate();

        // These use the same annex, system flag and force as the ratios above, so each expression
        // and its basis describe the same bound.
        StepExpr upper = CharacteristicPrestress.Upper(annex, post, afterAllLosses);
        StepExpr lower = CharacteristicPrestress.Lower(annex, post, afterAllLosses);

        // The flag tells the bounds apart: false marks the upper reading and true the lower.
        // Swapping them would label each basis with the other bound.
        DesignCheckBasis atUpper = basis.AtCharacteristic(section.WithPrestressTimes(rsup), new CharacteristicPrestressReading(rsup, false, afterAllLosses.Instant));
        DesignCheckBasis atLower = basis.AtCharacteristic(section.WithPrestressTimes(rinf), new CharacteristicPrestressReading(rinf, true, afterAllLosses.Instant));

        return new(rsup, upper, atUpper, rinf, lower, atLower);
    }
}
