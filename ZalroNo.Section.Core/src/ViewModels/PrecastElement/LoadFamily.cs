using ZalroNo.Section.Core.PrecastElement;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using UnitsNet.Units;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// <see cref="LoadKind"/>'s identity: whether the chip is on.
/// </summary>
public sealed record LoadKindOption(LoadKind Kind, bool IsSelected)
    : IChoiceOption
{
    /// <summary><see cref="LoadKind.Label"/>, via the seam every choice row shows.</summary>
    public string Label => this.Kind.Label;
}

/// <summary>
/// The grouping a load type chip sits under in the load chooser's family tier.
/// </summary>
public abstract record LoadFamily
{
    /// <summary>
    /// With the constructor private, the nested records below are the families. None carries state,
    /// so record equality compares by runtime type alone: a fresh Permanent from Of equals any
    /// other Permanent. Distinct in Offered and the == test in Members both rely on that, so adding
    /// a field to a family would split its matches.
    /// </summary>
    private LoadFamily() { }

    /// <summary>
    /// The families, in the order <see cref="LoadCategoryChoice.Offered"/> first lists them.
    /// </summary>
    public static ImmutableArray<LoadFamily> Offered { get; } =
        ImmutableCollectionsMarshal.AsImmutableArray(
            LoadCategoryChoice.Offered
                .Select(choice => choice.Family)
                .Distinct()
                .ToArray());

    /// <summary>
    /// The chip's text — the symbol the family is known by.
    /// </summary>
    public abstract string Label { get; }

    /// <summary>Which load types this family owns, in the order
    /// <see cref="LoadCategoryChoice.Offered"/> lists them. Derived per call
    /// from <see cref="LoadCategoryChoice.Offered"/> rather than stored.</summary>
    public ImmutableArray<LoadCategoryChoice> Members =>
        ImmutableCollectionsMarshal.AsImmutableArray(
            LoadCategoryChoice.Offered.Where(choice => choice.Family == this).ToArray());

    /// <summary>
    /// Which family a load type sits under. A switch with no catch-all: a
    /// <see cref="PrecastLoadCategory"/> with no family throws.
    /// </summary>
    public static LoadFamily Of(PrecastLoadCategory category) => category switch
    {
        PrecastLoadCategory.Permanent => new Permanent(),
        PrecastLoadCategory.Imposed => new Imposed(),
        PrecastLoadCategory.Snow => new Snow(),
        PrecastLoadCategory.Wind => new Wind(),
        PrecastLoadCategory.Construction => new Construction(),
        PrecastLoadCategory.Custom => new Custom(),
    };

    /// <summary>Permanent actions — G.</summary>
    public sealed record Permanent : LoadFamily
    {
        /// <summary>G.</summary>
        public override string Label => "G";
    }

    /// <summary>Imposed action — Q.</summary>
    public sealed record Imposed : LoadFamily
    {
        /// <summary>Q.</summary>
        public override string Label => "Q";
    }

    /// <summary>Snow action — S.</summary>
    public sealed record Snow : LoadFamily
    {
        /// <summary>S.</summary>
        public override string Label => "S";
    }

    /// <summary>Wind action — W.</summary>
    public sealed record Wind : LoadFamily
    {
        /// <summary>W.</summary>
        public override string Label => "W";
    }

    /// <summary>
    /// Construction and transient loads.
    /// </summary>
    public sealed record Construction : LoadFamily
    {
        /// <summary>Q·cons — kept distinct from the imposed family's <c>Q</c>.</summary>
        public override string Label => "Q·cons";
    }

    /// <summary>Anything else the engineer names.</summary>
    public sealed record Custom : LoadFamily
    {
        /// <summary>A load the engineer named themselves.</summary>
        public override string Label => "Custom";
    }
}
