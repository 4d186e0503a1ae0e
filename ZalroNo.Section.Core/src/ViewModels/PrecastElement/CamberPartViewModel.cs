using System.Collections.Immutable;

using ZalroNo.UI.Models;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// One named camber component as the grid draws it: its name and, against a
/// shared scale, how its magnitude compares with the other components'.
/// </summary>
public sealed partial class CamberPartViewModel : ReactiveObject
{
    private readonly CamberAgeViewModel _age;
    [Reactive]
    private bool _isOpen;

    internal CamberPartViewModel(CamberPartDerivation part, double largest_mm, CamberAgeViewModel age)
    {
        _age = age;
        Name = part.Name;
        Description = part.Description;
        Value = part.Value;
        Value_mm = part.Value_mm;
        // Parts 12 and -4 give shares 1 and -0.33. With the largest taken from these same parts,
        // Share stays within -1 and 1.
        Share = largest_mm > 0 ? part.Value_mm / largest_mm : 0;
        AutomationName = $"{part.Name} {part.Value} mm";
        Sections = part.Sections;
    }

    public string Name { get; }
    public string Description { get; }
    public string Value { get; }
    public double Value_mm { get; }

    /// <summary>
    /// The value relative to the largest component's magnitude, signed with
    /// the camber itself.
    /// </summary>
    public double Share { get; }

    /// <summary>
    /// The positive and the negative side of the share.
    /// </summary>
    public double Up => Math.Max(Share, 0);
    /// <summary>
    /// At most one of Up and Down is nonzero, so a bar shades one side only.
    /// </summary>
    public double Down => Math.Max(-Share, 0);

    public string AutomationName { get; }

    /// <summary>
    /// The sectional calculation behind the value.
    /// </summary>
    public ImmutableArray<CamberSectionRow> Sections { get; }

    /// <summary>
    /// Goes through the age so every other part is marked closed.
    /// </summary>
    [ReactiveCommand]
    private void Open() => _age.Open(this);
}
