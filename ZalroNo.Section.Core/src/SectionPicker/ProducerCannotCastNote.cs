using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.PrefabCatalog;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// The sentence the picked-profile sheet writes when no strand on the profile's ladder is castable
/// within the cover the profile offers: the smallest cover any strand demands against the largest
/// cover on offer, with the producer's citation.
/// </summary>
public static class ProducerCannotCastNote
{
    /// <summary>
    /// The note for a profile, or <see langword="null"/> when there is none to write — no premises,
    /// no placement limits, no strands on the ladder, or any strand castable.
    /// </summary>
    public static string? For(HollowCoreProfile profile, CastabilityPremises premises)
    {
        ArgumentNullException.ThrowIfNull(profile);

        if (premises is null) return null;

        var limits = profile.StrandPlacementLimits;
        if (limits is null) return null;

        var ladder = profile.StrandLadder;
        // Distinct means a diameter shared by several alternatives is checked once.
        var strands = ladder is null
            ? null
            : ladder.Alternatives.Select(a => a.Diameter_mm).Distinct().ToList();
        // A missing or empty ladder writes nothing rather than claiming that no strand can be
        // cast.
        if (strands is null || strands.Count is 0) return null;

        // Every strand must be uncastable for the note to stand; it cites the smallest cover
        // any of them demands.
        double? smallestDemanded = null;

        foreach (var strand_mm in strands)
        {
            var castability = StrandCastability.Of(
                premises.ExposureClass,
                premises.Durability,
                Length.FromMillimeters(strand_mm),
                Length.FromMillimeters(limits.StandardStrandCover_mm),
                Length.FromMillimeters(limits.MaximumStrandCover_mm),
                premises.NationalAnnex);
            // One strand that is not NotCastable is enough to drop the note, so the loop ends
            // here.
            if (castability is not StrandCastability.NotCastable notCastable) return null;

            var demanded_mm = notCastable.Demanded.Millimeters;
            // Keeps the minimum. For example, demands of 35 mm and 30 mm cite 30 mm.
            if (smallestDemanded is null || demanded_mm < smallestDemanded)
                smallestDemanded = demanded_mm;
        }

        // smallestDemanded is set here because the list is non-empty and every pass either
        // returned or assigned it.
        return SectionPickerCopy.ProducerCannotCast(
            premises.ExposureClass.ToString(),
            PickedProfileSheet.Number(smallestDemanded!.Value),
            PickedProfileSheet.Number(limits.MaximumStrandCover_mm),
            limits.Citation);
    }
}
