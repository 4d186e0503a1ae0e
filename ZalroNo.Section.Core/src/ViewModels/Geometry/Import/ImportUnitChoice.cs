using System.Collections.Immutable;
using ZalroNo.Section.Cad;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

/// <summary>
/// What a drawing's coordinates are read in, as the person answers: the unit the drawing states, or a
/// named unit assumed where the drawing states none. The list shows <see cref="ToString"/>.
/// </summary>
public sealed record ImportUnitChoice(string Label, CadUnitPolicy Policy)
{
    /// <summary>The drawing's own unit; a drawing that states none is refused.</summary>
    public static ImportUnitChoice TheDrawingsOwn { get; } =
        new(SectionImportCopy.UnitAsTheDrawingStates, new CadUnitPolicy.RefuseAnUnstatedUnit());

    /// <summary>One choice per unit a drawing can be drawn in.</summary>
    public static IReadOnlyList<ImportUnitChoice> NamedUnits { get; } =
        ImmutableArray.Create(CadUnit.Millimetres, CadUnit.Centimetres, CadUnit.Decimetres, CadUnit.Metres, CadUnit.Inches, CadUnit.Feet)
            .Select(unit => new ImportUnitChoice(unit.Name, new CadUnitPolicy.AssumeWhenUnstated(unit)))
            .ToImmutableArray();

    /// <summary>The drawing's own unit first, then the named units.</summary>
    public static IReadOnlyList<ImportUnitChoice> All { get; } = [TheDrawingsOwn, .. NamedUnits];

    public override string ToString() => Label;
}
