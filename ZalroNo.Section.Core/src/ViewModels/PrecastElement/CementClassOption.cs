using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.Materials;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One radio of the cement-class tabs: a class the member keeps, or the project's.</summary>
public sealed record CementClassOption(CementClass? CementClass, string Label, bool IsSelected)
    : IChoiceOption
{
    /// <summary>The tab order of the classes the standard gives.</summary>
    public static ImmutableArray<CementClass> Offered { get; }
        = [ZalroNo.DesignCodes.Eurocode2.Materials.CementClass.Rapid, ZalroNo.DesignCodes.Eurocode2.Materials.CementClass.Normal, ZalroNo.DesignCodes.Eurocode2.Materials.CementClass.Slow];

    /// <summary>
    /// The radios the cards show: the project's class first and checked against a member that
    /// has none, then the classes offered, with the one the member keeps checked.
    /// </summary>
    public static ImmutableArray<CementClassOption> For(CementClass? own, CementClass? project)
    {
        // The project radio carries no class and is checked only when the member keeps none; with
        // no project class its label gets null.
        var options = new List<CementClassOption>
        {
            new(CementClass: null, Label: PrecastElementCopy.ProjectChoice(
                    project is { } value ? PrecastElementCopy.CementClassLabel(value) : null),
                IsSelected: own is null),
        };
        // An offered class is checked only when it equals own, so at most one radio is checked.
        options.AddRange(Offered.Select(offered => new CementClassOption(
            offered, PrecastElementCopy.CementClassLabel(offered), offered == own)));
        return options.ToArray().ToImmutableArray();
    }
}
