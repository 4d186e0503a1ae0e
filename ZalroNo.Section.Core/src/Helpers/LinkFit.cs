using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Helpers;

public static class LinkFit
{
    private const double Tolerance_mm = 1e-6;

    private const int BisectionSteps = 60;

    public static bool Judges(StirrupCage cage) =>
        cage is StirrupCage.Placed { Placement: CagePlacement.InsetsTheRegion };

    public static IReadOnlyList<LinkCollision> CollisionsIn(ApplicationState state) =>
        CollisionsIn(
            StirrupCage.For(state),
            state.Stirrups.BendDiameter,
            state.Reinforcement.Bars);

    public static IReadOnlyList<LinkCollision> CollisionsIn(
        StirrupCage cage,
        double bendDiameter_mm,
        IReadOnlyList<ReinforcementBarState> bars)
    {
        if (cage is not StirrupCage.Placed placed
            || InsideOf(cage, bendDiameter_mm) is not { } core)
        {
            return [];
        }

        var collisions = new List<LinkCollision>();
        foreach (var bar in bars)
        {
            // The region bounds are inclusive, and bars outside the region are never checked.
            if (!IsIn(placed.Region, bar.X, bar.Y))
            {
                continue;
            }

            var radius = bar.Diameter / 2.0;
            var overlap = core.Overlap(bar.X, bar.Y, radius);
            if (overlap <= Tolerance_mm)
            {
                continue;
            }

            collisions.Add(new LinkCollision(
                bar.Id, bar.X, bar.Y, bar.Diameter, overlap,
                core.LiesOutside(bar.X, bar.Y, radius),
                core.ClearSeat(bar.X, bar.Y, radius)));
        }
        return collisions;
    }

    /// Corrección determinista; aro (fijo) → varillas más próximas (desplazadas).
    public static ReinforcementState? WithTheBarsMovedIn(ApplicationState state)
    {
        // Only bars lying outside the link are moved, worst overlap first. X then Y make the order
        // deterministic when overlaps are equal.
        var collisions = CollisionsIn(state)
            .Where(static c => c.LiesOutside)
            .OrderByDescending(static c => c.Overlap_mm)
            .ThenBy(static c => c.X_mm)
            .ThenBy(static c => c.Y_mm)
            .ToList();
        if (collisions.Count == 0)
        {
            return null;
        }

        var environment = ReinforcementOccupancy.EnvironmentFor(state);
        var others = ReinforcementOccupancy.FromState(state).ToList();
        var seats = new Dictionary<Guid, (double, double)>();
        foreach (var bar in collisions)
        {
            if (bar.ClearSeat is not { } seat)
            {
                continue;
            }
            var disk = new OccupancyDisk(
                bar.BarId, seat.Item1, seat.Item2, bar.Diameter_mm, ElementKind.Rebar);
            // Each accepted seat replaces the bar's own disk in others, so later bars are
            // validated against positions already moved. The order above therefore decides which
            // bar wins a contested seat.
            if (ReinforcementPlacementValidator.ValidateCandidate(disk, others, environment).Count > 0)
            {
                continue;
            }
            seats[bar.BarId] = seat;
            var index = others.FindIndex(p => p.Id == bar.BarId && p.Kind == ElementKind.Rebar);
            if (index >= 0)
            {
                others[index] = disk;
            }
        }

        // Null when no colliding bar has a seat that passes validation; bars without one stay
        // where they are.
        if (seats.Count == 0)
        {
            return null;
        }

        return state.Reinforcement.EditBars(
            [.. seats.Keys],
            bars => bars.ConvertAll(
                b => seats.TryGetValue(b.Id, out var seat) ? b with { X = seat.Item1, Y = seat.Item2 } : b));
    }

    /// Cuántas varillas mueve esa corrección (declaración previa al usuario).
    public static int BarsMovedIn(ApplicationState state, ReinforcementState movedIn) =>
        state.Reinforcement.Bars.Count(b =>
            movedIn.Bars.Find(m => m.Id == b.Id) is { } m && (m.X != b.X || m.Y != b.Y));

    /// <summary>Cobertura alternativa que sí judge la aglomeración dada. null si ya la
    /// judga con la cobertura actual y si ninguna cobertura mayor la resuelve: la
    /// aproximación bisecada puede rozar lo dado y no es quien lo decide.</summary>
    public static double? EnlargedCover_mm(ApplicationState state)
    {
        var cage = StirrupCage.For(state);
        var bendDiameter = state.Stirrups.BendDiameter;
        if (cage is not StirrupCage.Placed || InsideOf(cage, bendDiameter) is not { } core)
        {
            return null;
        }

        var collisions = CollisionsIn(cage, bendDiameter, state.Reinforcement.Bars);
        if (collisions.Count == 0)
        {
            return null;
        }

        var cover = ReinforcementOccupancy.NominalCover_mm(state);
        var outerCover = ((StirrupCage.Placed)cage).OuterCover_mm;
        var maximumSweep = outerCover - cover;
        // With the outer cover not above nominal there is no room to move the link.
        if (maximumSweep <= Tolerance_mm)
        {
            return null;
        }

        // El arco del tramo escogido baja uniformemente: la varilla que limita es la más
        // atrapada (todas deben quedar judgeables) y la cobertura baja lo que falte, alejando el
        // mandril y ensanchando la ventana del enlace por igual a izquierda y derecha.
        var sweep = outerCover;
        foreach (var collision in collisions)
        {
            var radius = collision.Diameter_mm / 2.0;
            // Even the largest allowed widening leaves this bar clashing, so no single cover can
            // resolve every collision.
            if (core.Widened(maximumSweep).Overlap(collision.X_mm, collision.Y_mm, radius) > Tolerance_mm)
            {
                return null;
            }
            double low = 0, high = maximumSweep;
            // Sixty halvings shrink the interval far below Tolerance_mm for any practical sweep.
            for (var step = 0; step < BisectionSteps; step++)
            {
                var middle = (low + high) / 2.0;
                if (core.Widened(middle).Overlap(collision.X_mm, collision.Y_mm, radius)
                    > Tolerance_mm)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }
            // Bisection keeps low still clashing and high clear, so high is the smallest widening
            // that frees this bar. The most trapped bar sets the smallest cover. Example: outer
            // cover 40 and a widening of 6.3 give 33.7.
            sweep = Math.Min(sweep, outerCover - high);
        }

        // la cobertura setting tiene un piso y el trámite exige la nominal: lo dado se rinde
        // contra la cobertura resultante, la que se te entrega: si la varilla cabe
        // judgeada pero el aro desplazado rebasa el espacio libre, la propuesta se retira.
        var enlarged = Math.Max(Math.Floor(sweep + Tolerance_mm), cover);
        // A result not below the current outer cover is no proposal.
        if (enlarged >= outerCover - Tolerance_mm)
        {
            return null;
        }
        var prospect = state.WithStirrups(
            state.Stirrups with { Cover = new LinkCoverSetting.Custom(enlarged) });
        // Rounding can land short of the bisected value, so the proposal stands only if the
        // rebuilt state has no collisions at all.
        return CollisionsIn(prospect).Count > 0 ? null : enlarged;
    }

    private static bool IsIn(StirrupRegion region, double x, double y) =>
        x >= region.Left
        && x <= region.Left + region.Width
        && y >= region.Bottom
        && y <= region.Bottom + region.Height;

    /// El núcleo que el enlace libra, dentro de la holgura del propio enlace — medido
    /// sobre el mandril, no sobre el eje del enlace. El mandril, no el recorrido: aro y enlace
    /// topan por su plegado. Los cortos se pliegan triviales (arco = la mitad menor).
    private static Inside? InsideOf(StirrupCage cage, double bendDiameter_mm)
    {
        if (!Judges(cage) || cage is not StirrupCage.Placed placed)
        {
            return null;
        }

        var linkRadius = placed.Diameter_mm / 2.0;
        var centerline = placed.Centerline;
        // The core is the link's inner face: the centreline inset by the link radius. Example: a
        // 300 wide centreline with a 10 mm link gives 290. A negative bend diameter counts as 0.
        var core = new Inside(
            centerline.Left + linkRadius,
            centerline.Bottom + linkRadius,
            centerline.Left + centerline.Width - linkRadius,
            centerline.Bottom + centerline.Height - linkRadius,
            Math.Max(bendDiameter_mm, 0) / 2.0,
            placed.Diameter_mm);
        // An inset that leaves no positive width or height yields no core and therefore no
        // collisions.
        return core.Right > core.Left && core.Top > core.Bottom ? core : null;
    }

    private readonly record struct Inside(
        double Left,
        double Bottom,
        double Right,
        double Top,
        double MandrelRadius,
        double LinkDiameter)
    {
        /// El arco no puede ser mayor que la mitad de la pieza más corta.
        private double BendRadius => Math.Min(MandrelRadius, Math.Min(Right - Left, Top - Bottom) / 2.0);

        public Inside Widened(double by_mm) =>
            this with { Left = Left - by_mm, Bottom = Bottom - by_mm, Right = Right + by_mm, Top = Top + by_mm };

        /// Hasta dónde invade el lugar del enlace, fuera del arco: lo que el enlace rebasa de la
        /// plena, en algún eje y por donde entre.
        public double Overlap(double x, double y, double radius)
        {
            // The effective arc is never tighter than the bar itself.
            var mandrel = Math.Max(BendRadius, radius);
            var (dx, dy, _, _) = OffTheCore(x, y, mandrel);
            // Overlap is how far the bar's edge passes the corner arc. Example: bend radius 20,
            // bar radius 8, centre 15 mm from the nearest point of the rectangle inset by 20 gives
            // 15 - (20 - 8) = 3 mm. A bar wider than the core also counts through the second term.
            return Math.Max(
                Math.Sqrt(dx * dx + dy * dy) - (mandrel - radius),
                Math.Max(radius - (Right - Left) / 2.0, radius - (Top - Bottom) / 2.0));
        }

        public bool LiesOutside(double x, double y, double radius)
        {
            var (dx, dy, _, _) = OffTheCore(x, y, BendRadius);
            // True only when the bar's nearest edge sits at least a full link diameter beyond the
            // bend arc.
            return Math.Sqrt(dx * dx + dy * dy) - radius >= BendRadius + LinkDiameter - Tolerance_mm;
        }

        public (double X, double Y)? ClearSeat(double x, double y, double radius)
        {
            // A bar wider than the core in either axis has no seat.
            if (2.0 * radius > Right - Left + Tolerance_mm || 2.0 * radius > Top - Bottom + Tolerance_mm)
            {
                return null;
            }

            var mandrel = Math.Max(BendRadius, radius);
            var (dx, dy, nearestX, nearestY) = OffTheCore(x, y, mandrel);
            var magnitude = Math.Sqrt(dx * dx + dy * dy);
            var stretch = mandrel - radius;
            if (magnitude <= stretch)
            {
                return (x, y);
            }
            // This pulls the centre back onto the arc of radius stretch, which leaves an overlap
            // of zero. Example: stretch 12 and magnitude 15 give amount 0.8, so the seat lands 12
            // mm from the nearest point.
            var amount = stretch / magnitude;
            return (nearestX + dx * amount, nearestY + dy * amount);
        }

        private (double Dx, double Dy, double NearestX, double NearestY) OffTheCore(
            double x,
            double y,
            double inset)
        {
            var nearestX = Clamp(x, Left + inset, Right - inset);
            var nearestY = Clamp(y, Bottom + inset, Top - inset);
            return (x - nearestX, y - nearestY, nearestX, nearestY);
        }

        private static double Clamp(double value, double low, double high) =>
            low > high ? (low + high) / 2.0 : Math.Clamp(value, low, high);
    }
}
