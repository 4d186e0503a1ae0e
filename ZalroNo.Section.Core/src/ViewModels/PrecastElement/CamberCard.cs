using ZalroNo.UI.Models;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>The <c>Camber</c> card: the final camber, where it is reached, its range with the
/// derivation behind it, and what it rests on.</summary>
internal sealed record CamberCard(
    string Final, string FinalAt, string Range,
    PopupContent RangeDerivation, ImmutableArray<CamberRestsOn> RestsOn);
