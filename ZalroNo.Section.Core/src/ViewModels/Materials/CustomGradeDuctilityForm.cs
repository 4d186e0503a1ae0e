using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.ViewModels.Materials;

// Each EC2 reinforcement row the MATERIALS editor projects, separated from the editor for the same
// reason the paint and formatting rows are: these are the readings an engineer verifies against the
// steel supplier's mill certificate, and a verification workopinion is read aloud from declared
// properties, not inferred from how a list happens to sort.
internal readonly record struct CustomGradeDuctilityForm(bool Unclassified, string ClassTag,
    double EpsilonUk_Percent, double HardeningRatio)
{
    /// <summary>
    /// The ductility EC2 Annex C permits the supplied grade to be declared at — the same
    /// <see cref="DuctilityClass"/> the blueprint cites and the document reproduces — or null when
    /// the form names no declarable class.
    /// </summary>
    internal DuctilityClass? Described()
        => Unclassified
            ? EpsilonUk_Percent > 0 && HardeningRatio >= 1
                ? new DuctilityClass.Unclassified
                {
                    SuppliedEpsilonUk_Percent = EpsilonUk_Percent,
                    SuppliedHardeningRatio = HardeningRatio
                }
                : null
            : ClassNamed();


    /// <summary>The Annex C class the segment tag names — refused when the tag names none rather than defaulted.</summary>
    internal DuctilityClass ClassNamed()
        => ClassTag switch
        {
            "A" => new DuctilityClass.A(),
            "B" => new DuctilityClass.B(),
            "C" => new DuctilityClass.C(),
            _ => throw new InvalidOperationException(
                $"The ductility segment tag '{ClassTag}' names no Annex C class.")
        };

    /// <summary>
    /// The two rows a declared ductility class carries — strain at maximum force and the ultimate
    /// tensile to yield ratio — written only when the form names a declarable class, not when it
    /// happens to hold plausible numbers.
    /// </summary>
    internal (DuctilityProvenance EpsilonUk, DuctilityProvenance HardeningRatio) Rows()
    {
        // Computed once and shared by both rows. When Unclassified is false, an unknown tag throws
        // here, so no rows are produced for it. When Unclassified is true, a strain of zero or
        // less, or a ratio below 1 (e.g. 0.98), gives null instead of a declaration.
        var described = Described();
        // Read once so both rows carry the same badge.
        var action = MaterialStandardTables.Ec2Reinforcement.Badge;
        // The entered numbers are passed even when the described class is null.
        return (DuctilityProvenance.EpsilonUk(described, EpsilonUk_Percent, action),
            DuctilityProvenance.HardeningRatio(described, HardeningRatio, action));
    }
}
