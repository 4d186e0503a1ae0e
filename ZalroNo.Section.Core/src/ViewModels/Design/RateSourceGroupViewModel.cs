using System.Collections.Immutable;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>One row per material with a source choice — a steel rebar or prestress grade, or the
/// concrete grade. Each <see cref="Options"/> entry is one radio, labelled with its provenance;
/// at most one is checked.</summary>
/// <param name="Name">The material — steel grade `BSt 500` or concrete grade `C 35/40`.</param>
/// <param name="Grade">What kind of material it is, shown after <paramref name="Name"/> in the
/// group's title.</param>
/// <param name="Unit">The rate's unit — a tonne for reinforcement, a cubic metre for concrete.</param>
public sealed record RateSourceGroupViewModel(
    string Name,
    string Grade,
    string Unit,
    bool IsReinforcement,
    ImmutableArray<RateSourceOptionViewModel> Options)
{
    /// <summary>Stable for the VM's lifetime (a new VM is built when the sources change), so it can
    /// name a radio group without colliding with the checklists, the field rows, or another
    /// material's group.</summary>
    private readonly string _groupName = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Records compare every field, so two groups built from equal arguments are never equal, since
    /// their names differ. A with-copy keeps this name, because the copy constructor copies the
    /// field.
    /// </summary>
    public string GroupName => _groupName;

    /// <summary>The material and its kind together, separated by a space.</summary>
    public string Title => $"{Name} {Grade}";
}
