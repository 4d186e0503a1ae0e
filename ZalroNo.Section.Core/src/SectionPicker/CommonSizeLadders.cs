using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// The household stocks one click away on the picker steppers
/// (process-architecture D-07) — beam heights and widths. Beams only:
/// narrower household stocks belong to columns/piles, nothing the
/// beam designer cites.
/// </summary>
public sealed class CommonSizeLadders
{
    private static readonly CommonSizeLadders Rectangular =
        new(CommonBeamSizes.Rectangular);
    private static readonly CommonSizeLadders Ledged =
        new(CommonBeamSizes.Ledged);

    private readonly ImmutableArray<CommonBeamSize> _sizes;

    private CommonSizeLadders(ImmutableArray<CommonBeamSize> sizes)
    {
        _sizes = sizes;
    }

    /// <summary>已选标准截面的族/类型名 — The E-11 transfer reads it.</summary>
    public string Family => _sizes[0].Family;

    /// <summary>Every household designation in the active ladder —
    /// the E-11 transfer looks one up on its own.</summary>
    public IEnumerable<string> Designations => _sizes.Select(size => size.Designation);

    /// <summary>The ladder behind a choice, or null where household
    /// stocks cite nothing — L-sections and other shapes.</summary>
    public static CommonSizeLadders? For(ParametricSectionChoice? choice)
    {
        // L-sections get no ladder even when their shape is rectangular or inverted-T.
        return choice is null || choice.IsLSection ? null :
            choice.Shape switch
            {
                SectionShape.Rectangular => Rectangular,
                SectionShape.InvertedT => Ledged,
                _ => null,
            };
    }

    /// <summary>The ladder row the geometry matches, if any.</summary>
    public CommonBeamSize? Matching(GeometryState geometry)
    {
        // Geometry is in millimetres; a row matches when both width and height fall within half a
        // millimetre of it, and the first such row wins.
        return _sizes.FirstOrDefault(size =>
            Math.Abs(geometry.OverallWidth - size.Width_mm) < 0.5 &&
            Math.Abs(geometry.OverallHeight - size.Height_mm) < 0.5);
    }

    /// <summary>The view strip's every width cite — highlights and hop
    /// order, one place (process-architecture D-07).</summary>
    public ImmutableArray<CommonSizeStep> Widths(GeometryState geometry)
    {
        CommonBeamSize? picked = Matching(geometry);

        // Several rows share a width, so widths are de-duplicated in ladder order; with no
        // matching row nothing is highlighted.
        return _sizes
            .Select(size => size.Width_cm)
            .Distinct()
            .Select(width => new CommonSizeStep(width, width == picked?.Width_cm))
            .ToImmutableArray();
    }

    /// <summary>The height strip at the geometry's width, one step each.</summary>
    public ImmutableArray<CommonSizeStep> Heights(GeometryState geometry)
    {
        CommonBeamSize? picked = Matching(geometry);

        // Off-ladder widths still get the strip of the nearest ladder width, but only an exact
        // match is highlighted.
        return Ladder(geometry)
            .Select(size => new CommonSizeStep(size.Height_cm, size == picked))
            .ToImmutableArray();
    }

    /// <summary>Hops to the nearest ladder size of a width.</summary>
    public GeometryState WithWidth(GeometryState geometry, int width_cm)
    {
        // width_cm must be a ladder width; on equal height distance the earlier row wins.
        return On(
            _sizes.Where(size => size.Width_cm == width_cm)
                .MinBy(size => Math.Abs(size.Height_mm - geometry.OverallHeight))!,
            geometry);
    }

    /// <summary>Hops to the ladder size of a height at the geometry's width.</summary>
    public GeometryState WithHeight(GeometryState geometry, int height_cm)
    {
        // Throws unless exactly one row at the current ladder width has this height.
        return On(Ladder(geometry).Single(size => size.Height_cm == height_cm), geometry);
    }

    private IEnumerable<CommonBeamSize> Ladder(GeometryState geometry)
    {
        // Nearest by millimetres, ties to the earlier row; e.g. widths 300 and 400 with geometry
        // 340 pick 300.
        int width_cm = _sizes
            .MinBy(size => Math.Abs(size.Width_mm - geometry.OverallWidth))!.Width_cm;

        return _sizes.Where(size => size.Width_cm == width_cm);
    }

    private static GeometryState On(CommonBeamSize size, GeometryState geometry)
    {
        // Width is set before height; geometry of any other kind comes back unchanged.
        return geometry switch
        {
            RectangularGeometryState =>
                Dimension.Height.Set(Dimension.Width.Set(geometry, size.Width_mm), size.Height_mm),
            InvertedTGeometryState ledged => OnLedged(size, ledged),
            _ => geometry,
        };
    }

    /// <summary>Stem for table height, defaults kept — a transfer, not
    /// the integration's rshape mapping.</summary>
    private static InvertedTGeometryState OnLedged(
        CommonBeamSize size,
        InvertedTGeometryState ledged)
    {
        // Minimums that keep the stem at least 50 mm wide and the web at least 50 mm deep.
        const double flange = 50.0, stem = 50.0;

        // The total ledge is kept where it fits; e.g. flange 600, web 300 gives a 300 ledge, and a
        // 400 wide size keeps it, leaving a 100 web.
        double previousLedge = ledged.FlangeWidth - ledged.WebWidth;
        double ledge = Math.Min(previousLedge, size.Width_mm - stem);
        double flange_mm = Math.Min(ledged.FlangeThickness, size.Height_mm - flange);

        // The left ledge is scaled by the new-to-old ledge ratio, or set to 0 when there was no
        // ledge.
        return ledged with
        {
            FlangeWidth = size.Width_mm,
            WebWidth = size.Width_mm - ledge,
            FlangeThickness = flange_mm,
            WebDepth = size.Height_mm - flange_mm,
            LeftLedgeWidth = ledged.LeftLedgeWidth is null ? null :
                previousLedge > 0 ? ledged.LeftLedge * ledge / previousLedge : 0,
        };
    }
}
