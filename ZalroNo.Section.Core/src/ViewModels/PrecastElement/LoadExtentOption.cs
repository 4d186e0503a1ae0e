using UnitsNet.Units;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The load-choice panel's full-length/partial chip.
///
/// <para>
/// Kept separate from <see cref="LoadPlacementOption"/>: the two chip rows are
/// different inputs, even where their labels show the same word.
/// </para>
/// </summary>
public sealed record LoadExtentOption(bool IsFullLength, string Label, bool IsSelected)
    : IChoiceOption;

/// <summary>
/// The load-choice panel's full-width/partial placement chip, kept distinct from
/// <see cref="LoadExtentOption"/>.
/// </summary>
public sealed record LoadPlacementOption(bool IsFullWidth, string Label, bool IsSelected)
    : IChoiceOption;
