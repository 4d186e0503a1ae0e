using System;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.Core.Services;

public partial class DesignCheckService : IDesignCheckService, IStrutAngleProposer
{
    /// <summary>
    /// The outline of a wall-like section: a rectangle much longer than it is thick, or a slab strip.
    /// </summary>
    internal abstract record WallOutline
    {
        /// <summary>
        /// The private constructor means only the nested records can derive, so Match covers every
        /// possible outline.
        /// </summary>
        private WallOutline() { }

        /// <summary>
        /// A rectangle whose longer side exceeds four times its shorter side, or a slab strip.
        /// Every other shape has no wall outline.
        /// </summary>
        public static WallOutline? Of(GeometryState geometry) => geometry.Match(
            r => Math.Max(r.Width, r.Height) > 4d * Math.Min(r.Width, r.Height) ? new Rectangle(r) : null,
            _ => null,
            _ => null,
            _ => null,
            s => new SlabStrip(s),
            _ => null,
            _ => null,
            _ => (WallOutline?)null);

        /// <summary>
        /// For example, 2000 by 400 gives a wall because 2000 exceeds 4 × 400 = 1600, while 1600 by
        /// 400 sits exactly at the limit and gives none. Orientation does not matter.
        /// </summary>
        public sealed record Rectangle(RectangularGeometryState Geometry) : WallOutline
        {
            public override T Match<T>(Func<RectangularGeometryState, T> rectangle, Func<SlabStripGeometryState, T> slabStrip)
                => rectangle(Geometry);
        }

        public sealed record SlabStrip(SlabStripGeometryState Geometry) : WallOutline
        {
            public override T Match<T>(Func<RectangularGeometryState, T> rectangle, Func<SlabStripGeometryState, T> slabStrip)
                => slabStrip(Geometry);
        }

        /// <summary>
        /// Callers must handle both shapes. A new nested case has to override this to be matched.
        /// </summary>
        public abstract T Match<T>(Func<RectangularGeometryState, T> rectangle, Func<SlabStripGeometryState, T> slabStrip);
    }

    /// <summary>
    /// The interaction surface with its calculator, scanned together as one bending scan.
    /// </summary>
    private sealed partial record SurfaceScan(
        EC2BendingStrengthCalculator Calculator,
        Interaction3DSurface Surface) : IBendingScan
    {
        public BendingScanReading Scan(UlsDesignActions actions, UlsLoadPath loadPath, bool sectionHasCoupledBendingAxes)
            => BendingSurfaceScan.ScanReading(Calculator, Surface, actions, loadPath, sectionHasCoupledBendingAxes);
    }

    /// <summary>The worst combination's strut-angle reading, if any.</summary>
    private sealed record StrutAngleReading(
        (Guid LoadCombinationId, StrutAngleBlock Block)? Worst)
    {
        public bool Passes => Worst is { Block: StrutAngleBlock.Fails f } && f.Utilization <= 1.0d;
    }
}
