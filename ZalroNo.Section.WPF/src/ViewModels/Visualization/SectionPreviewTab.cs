using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.WPF.Helpers;


namespace ZalroNo.Section.WPF.ViewModels.Visualization
{
    /// <summary>
    /// Which preview tab a panel answers to — the bridge from `TabControl`'s
    /// positional indices to the tab meaning rather than where it happens to
    /// sit today.
    /// </summary>
    internal static class SectionPreviewTabs
    {
        /// <summary>
        /// Indices outside 0–3 map to null. This mapping must stay the exact inverse of IndexOf and
        /// match the TabControl's tab order.
        /// </summary>
        public static SectionPreviewTab? OfIndex(int index) => index switch
        {
            0 => SectionPreviewTab.Section,
            1 => SectionPreviewTab.Mesh,
            2 => SectionPreviewTab.Compression,
            3 => SectionPreviewTab.StrainForce,
            _ => null,
        };

        /// <summary>
        /// There is no discard arm, so a tab value outside the four named cases throws
        /// SwitchExpressionException.
        /// </summary>
        public static int IndexOf(SectionPreviewTab tab) => tab switch
        {
            SectionPreviewTab.Section => 0,
            SectionPreviewTab.Mesh => 1,
            SectionPreviewTab.Compression => 2,
            SectionPreviewTab.StrainForce => 3,
        };
    }

    /// <summary>
    /// Where each preview tab's fit-to-extents collects its world-space content.
    /// A tab only ever collects content its own view renders.
    /// </summary>
    internal sealed record TabFitContributors
    {
        public required ITabFitContributor Section { get; init; }
        public required ITabFitContributor Mesh { get; init; }
        public required ITabFitContributor Compression { get; init; }
        public required ITabFitContributor StrainForce { get; init; }

        /// <summary>
        /// There is no discard arm here either, so every SectionPreviewTab value needs a matching
        /// property.
        /// </summary>
        public ITabFitContributor For(SectionPreviewTab tab) => tab switch
        {
            SectionPreviewTab.Section => Section,
            SectionPreviewTab.Mesh => Mesh,
            SectionPreviewTab.Compression => Compression,
            SectionPreviewTab.StrainForce => StrainForce,
        };

        /// <summary>Every tab fits to what its own view shows.</summary>
        public static TabFitContributors ForSectionPreview { get; } = new()
        {
            Section = new SectionTabFitContributor(),
            Mesh = NoAnnotationsFitContributor.Instance,
            Compression = new CompressionTabFitContributor(),
            StrainForce = NoAnnotationsFitContributor.Instance,
        };
    }

    /// <summary>A tab whose annotations are legend or glyphs at the fixed origin — nothing to fit beyond content extents.</summary>
    internal sealed class NoAnnotationsFitContributor : ITabFitContributor
    {
        /// <summary>
        /// The constructor is private, so Instance is the only object; Mesh and StrainForce share
        /// it.
        /// </summary>
        private NoAnnotationsFitContributor() { }

        public static NoAnnotationsFitContributor Instance { get; } = new();

        /// <summary>
        /// Adds nothing, so the fit rests on the content extents alone.
        /// </summary>
        public void Contribute(SectionFitItems builder, SectionVisualizationViewModel vm) { }
    }

    /// <summary>
    /// Basic preview tab: the topping outline, the drawn clips, the dimension
    /// lines, the arrows and the three inspection glyphs — each glyph only while
    /// its own toggle shows, matching the view.
    /// </summary>
    internal sealed class SectionTabFitContributor : ITabFitContributor
    {
        public void Contribute(SectionFitItems builder, SectionVisualizationViewModel vm)
        {
            builder.AddWorldRect(vm.ToppingBounds);
            builder.AddWorldRect(vm.DrawnPiecesBounds);

            // Every drawn dimension is added; no visibility toggle is checked for them.
            foreach (var dimLine in vm.Annotations.DrawnDimensions)
            {
                FitContributions.AddDimension(builder, dimLine);
            }

            // The visibility flag is passed along instead of being checked here, so the builder
            // decides whether the arrows count.
            builder.AddForceArrows(vm.ForceArrows, vm.ShowForceArrows);

            if (vm.Annotations.ShowOriginAxes)
            {
                FitContributions.AddGlyph(builder, vm, SectionGlyph.Origin,
                    vm.Annotations.OriginX, vm.Annotations.OriginY);
            }

            if (vm.Annotations.ShowCentroid)
            {
                FitContributions.AddGlyph(builder, vm, SectionGlyph.Centroid,
                    vm.Annotations.CentroidX, vm.Annotations.CentroidY);
            }

            // The toggle alone is not enough here. A null ElasticCentroid adds nothing even while
            // the marker is on.
            if (vm.Annotations.ShowElasticCentroidMarker
                && vm.Annotations.ElasticCentroid is { } elastic)
            {
                FitContributions.AddGlyph(builder, vm, SectionGlyph.ElasticCentroid, elastic.X, elastic.Y);
            }
        }
    }

    /// <summary>
    /// Compression preview tab: the clips always, and the dimension line the
    /// neutral axis adds only while it is on.
    /// </summary>
    internal sealed class CompressionTabFitContributor : ITabFitContributor
    {
        public void Contribute(SectionFitItems builder, SectionVisualizationViewModel vm)
        {
            builder.AddWorldRect(vm.DrawnPiecesBounds);

            // A null DimensionLineData is skipped inside AddDimension, so no check is needed here.
            if (vm.ShowNeutralAxis)
            {
                FitContributions.AddDimension(builder, vm.DimensionLineData);
            }
        }
    }

    /// <summary>
    /// World-space measures for a preview tab's dimension lines and glyphs.
    /// </summary>
    internal static class FitContributions
    {
        public static void AddDimension(SectionFitItems builder, DimensionLineData dimLine)
        {
            // A null line contributes nothing, which lets callers pass optional lines straight
            // through.
            if (dimLine is null)
            {
                return;
            }

            (double width, double height) = DimensionLabelMeasurer.Measure(dimLine.LabelText);
            // The measured label size goes in along with the line, so the fit covers the label's
            // extent as well.
            builder.AddDimension(dimLine, width, height);
        }

        /// <summary>Nothing to contribute until the viewport has announced its halo.</summary>
        public static void AddGlyph(SectionFitItems builder, SectionVisualizationViewModel vm,
            SectionGlyph glyph, double x, double y)
        {
            // Returns without adding anything when the provider is null or returns no halo for
            // this glyph.
            if (vm.GlyphHaloProvider?.Invoke(glyph) is not { } halo)
            {
                return;
            }

            builder.AddGlyph(new Point2D(x, y), halo);
        }
    }
}
