using System;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// The single render for the concrete disclosure, whichever surface
/// owns its editing state.
/// </summary>
public static class PickedProfileConcreteWarning
{
    /// <summary>The picked profile's declared grade, while it differs from
    /// the section material's. Raised from the dialog's editing selection
    /// or the chapter shell's own, never from model state.</summary>
    public static string? For(
        GeometryState geometry,
        ConcreteGrade selected) =>
        For(GeometryOriginStandings.CitedProfile(geometry), selected);

    /// <summary>The warning for a profile's declared grade against the
    /// selected one, or null where the profile declares none or they agree.</summary>
    public static string? For(HollowCoreProfile? profile, ConcreteGrade selected)
    {
        // Checked before the profile, so a null grade throws even when no profile is cited.
        ArgumentNullException.ThrowIfNull(selected);

        string? declared = profile?.ConcreteGrade;
        if (declared is null)
        {
            return null;
        }

        var cited = StandardMaterials.Concrete.Named(declared);
        // Equality with the named standard grade, not just the name, decides agreement.
        if (selected == cited)
        {
            return null;
        }

        // Same name but unequal grade means the selected grade's properties differ, which gets its
        // own message.
        return selected.Name == declared
            ? SectionPickerCopy.ConcretePropertiesMismatch(declared)
            : SectionPickerCopy.ConcreteMismatch(declared, selected.Name);
    }
}
