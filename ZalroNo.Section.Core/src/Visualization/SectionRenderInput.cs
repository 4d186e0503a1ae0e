namespace ZalroNo.Section.Core.Visualization;

using System.Collections.Generic;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.State;

/// <summary>
/// Rendering input for a single section design: ready-to-draw primitives in mm.
/// </summary>
/// <param name="Outline">
/// Section outline; <see langword="null"/> when the section has none.
/// </param>
/// <param name="Bars">Main longitudinal bars after placement.</param>
/// <param name="GhostBars">
/// Bars shown as ghosts, distinct from <paramref name="CollidingBars"/> which signal actual overlap.
/// </param>
/// <param name="CollidingBars">
/// Bars that overlap other bars.
/// </param>
/// <param name="SlabLayers">Slab layers to draw.</param>
/// <param name="Stirrup">
/// Stirrup cage render input; <see langword="null"/> when there is none.
/// </param>
/// <param name="Strands">Post-tension strands.</param>
/// <param name="DuctDiameter">
/// Duct diameter in mm.
/// </param>
/// <param name="CoverDistance">
/// Clear cover in mm; <see langword="null"/> when not available.
/// </param>
/// <param name="ShowBarLabels">
/// Whether bar labels are shown.
/// </param>
/// <param name="RefusedBoundaries">
/// Recoverable design-time failures to show as advisories.
/// </param>
/// <param name="Topping">
/// Topping-concrete overlay; <see langword="null"/> when the section has no topping slab.
/// </param>
public sealed record SectionRenderInput(
  SectionOutlineInput? Outline,
  IReadOnlyList<RenderBar> Bars,
  IReadOnlyList<RenderBar> GhostBars,
  IReadOnlyList<RenderBar> CollidingBars,
  IReadOnlyList<SlabRenderLayer> SlabLayers,
  StirrupRenderInput? Stirrup,
  IReadOnlyList<StrandPlacement> Strands,
  double DuctDiameter,
  double? CoverDistance,
  bool ShowBarLabels,
  IReadOnlyList<RefusedBoundary> RefusedBoundaries,
  ToppingRenderInput? Topping = null)
{
  /// <summary>
  /// Empty sentinel for consumer pipelines that have no seeded item yet.
  /// </summary>
  public static SectionRenderInput Empty { get; } = new(
    null,
    [],
    [],
    [],
    [],
    null,
    [],
    0,
    null,
    false,
    []);
};
