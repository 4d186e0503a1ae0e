/*
 * Checks whether a section's prestressing and geometry point at catalog rows that cannot be found,
 * and turns the first failure into a refusal for the run. Three private checks each return either
 * a message or null. They test the strand grade against the EC2PrestressingSteel grade list, a
 * cited hollow-core profile against the profile catalog, and a published strand pattern against
 * its profile's patterns. Refusal runs the checks in that order and stops at the first message.
 * Reason and StrandGradeIsKnown are thin wrappers over the same checks.
 */
using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.State;

/// <summary>
///     Whether any referenced catalog row is unresolved (section-shell).
/// </summary>
public static class UnresolvedCatalogReference
{
    private static string? StrandGradeReason(PrestressingState prestressing)
    {
        // With no strands the grade is never consulted, so any text passes. Otherwise the grade
        // passes when some listed grade has exactly that name, since !All(!=) is the same as
        // Any(==).
        if (prestressing.StrandCount <= 0 ||
            !EC2PrestressingSteel.Grades.All(grade => grade.Name != prestressing.StrandGrade))
        {
            return null;
        }

        return SectionPickerCopy.StrandGradeNotKnown(prestressing.StrandGrade);
    }

    private static string? ProfileReason(GeometryState geometry)
    {
        string? citedId = GeometryOriginStandings.CitedProfileId(geometry);
        if (citedId is null || HollowCoreProfileCatalog.TryFind(citedId) is not null)
        {
            return null;
        }

        return SectionPickerCopy.ProfileNotInCatalog(citedId);
    }

    private static string? StrandPatternReason(PrestressingState prestressing)
    {
        // Only patterns taken from a published profile are checked; a pattern with any other
        // origin passes.
        if (prestressing.StrandPattern is not StrandPatternOrigin.Published published)
        {
            return null;
        }

        HollowCoreProfile? profile = HollowCoreProfileCatalog.TryFind(published.ProfileId);
        // When the profile is found, the message names it by its designation. When it is not
        // found, the stored profile id is used instead, and the pattern is reported without trying
        // to resolve it.
        if (profile is not null)
        {
            return StrandPatternPick.Resolve(profile, published.Pattern) is not null
                       ? null
                       : SectionPickerCopy.StrandPatternNotInCatalog(published.Rung,
                                                                     published.AlternativeSymbol!,
                                                                     profile.Designation);
        }

        return SectionPickerCopy.StrandPatternNotInCatalog(published.Rung,
                                                           published.AlternativeSymbol!,
                                                           published.ProfileId);
    }

    public static bool StrandGradeIsKnown(PrestressingState prestressing)
    {
        ArgumentNullException.ThrowIfNull(prestressing);
        return StrandGradeReason(prestressing) is null;
    }

    /// <summary>
    ///     The run's refusal for unresolved catalog rows, or <c>null</c> where every
    ///     referenced row resolves. The grade wins when several fail.
    /// </summary>
    public static MissingInputReason? Refusal(GeometryState geometry,
                                              PrestressingState prestressing)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(prestressing);

        // Grade and pattern failures become StrandReference refusals, and a profile failure
        // becomes a CatalogReference refusal. When all three fail, only the grade's message is
        // returned.
        var grade = StrandGradeReason(prestressing);
        if (grade is not null)
        {
            return MissingInputReason.StrandReference(grade);
        }

        var profile = ProfileReason(geometry);
        if (profile is not null)
        {
            return MissingInputReason.CatalogReference(profile);
        }

        var pattern = StrandPatternReason(prestressing);
        return pattern is null ? null : MissingInputReason.StrandReference(pattern);
    }

    /// <summary>
    ///     The caveat sentence for <see cref="Refusal" />, for the readouts and the banner.
    /// </summary>
    public static string? Reason(GeometryState geometry,
                                 PrestressingState prestressing) =>
        Refusal(geometry, prestressing)?.Caveat;
}
