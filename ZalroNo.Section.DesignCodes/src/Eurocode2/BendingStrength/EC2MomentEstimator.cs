using ZalroNo.Section.DomainObjects;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
/// Sagging moment estimates for rectangular reinforced concrete sections,
/// integrated with a Eurocode 2 compression block.
/// </summary>
public static class EC2MomentEstimator
{
    public const double PruneMargin = 0.15;

    public const double MeshedCapacityAllowance = 0.001;

    /// <summary>
    /// The moment capacity of a singly reinforced section whose steel yields:
    /// the compression block depth balances the steel force, capped at the
    /// effective depth, and the lever arm is read from the block's centroid.
    /// </summary>
    public static Torque EstimateMomentCapacity(
        double b_mm,
        double d_mm,
        double As_mm2,
        double f_cd_MPa,
        double f_yd_MPa,
        CompressionBlockFactors block)
    {
        BlockShape shape = BlockShape.Of(block, f_cd_MPa, b_mm);
        if (b_mm <= 0 || d_mm <= 0 || As_mm2 <= 0 ||
            f_cd_MPa <= 0 || f_yd_MPa <= 0 ||
            shape.ForcePerBlockDepth_N_mm <= 0 ||
            shape.CentroidFraction <= 0)
        {
            // Invalid input yields zero here instead of throwing.
            return Torque.Zero;
        }

        // The block depth balances the steel force. For example, As = 1000 mm², f_yd = 435 MPa and
        // 6000 N/mm give a = 72.5 mm. With d = 500 mm, z = 463.75 mm and the moment is about 201.7
        // kN·m.
        double a = As_mm2 * f_yd_MPa / shape.ForcePerBlockDepth_N_mm;
        // The cap keeps the lever arm at least d(1 − CentroidFraction).
        a = Math.Min(a, d_mm);
        var z = d_mm - shape.CentroidFraction * a;

        return Torque.FromNewtonMeters(As_mm2 * f_yd_MPa * z / 1000.0);
    }

    /// <summary>
    /// The range of forces each bar and the concrete can take in sagging,
    /// between the shallowest and the deepest neutral axis the layout can
    /// settle at. Bars whose top reaches into the compression block are
    /// credited with the block stress on their area, and the moment of that
    /// credit over their radius is carried as a separate correction.
    /// </summary>
    public static SaggingForceEnvelope EstimateSaggingForceEnvelope(
        double width_mm,
        IReadOnlyList<BarAtDepth> bars,
        double f_cd_MPa,
        double f_yd_MPa,
        double Es_MPa,
        CompressionBlockFactors block)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(width_mm);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(f_cd_MPa);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(f_yd_MPa);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(Es_MPa);
        if (bars.Count == 0)
        {
            throw new ArgumentException(
                "A layout with no bars carries no sagging moment to bound.",
                nameof(bars));
        }
        if (bars.Any(bar => bar.Diameter_mm <= 0))
        {
            throw new ArgumentOutOfRangeException(
                nameof(bars), "Every bar needs a positive diameter.");
        }

        BlockShape shape = BlockShape.Of(block, f_cd_MPa, width_mm);
        double ClampedStress(double stress_MPa)
            => Math.Clamp(stress_MPa, -f_yd_MPa, f_yd_MPa);
        // Strain is the ultimate strain scaled by (depth − axis)/axis, positive in tension below
        // the axis. The stress is capped at ±f_yd.
        double StressOfStrain(BarAtDepth bar, double neutralAxis_mm)
            => ClampedStress(
                Es_MPa * shape.UltimateStrain
                    * (bar.Depth_mm - neutralAxis_mm) / neutralAxis_mm);
        ValueTuple<double, double> NeutralAxisRange(double holedConcrete_N)
        {
            // A positive floor keeps StressOfStrain from dividing by zero.
            const double searchFloor_mm = 1e-9;
            double Residual(double neutralAxis_mm)
                => bars.Sum(bar => bar.Area_mm2 * StressOfStrain(bar, neutralAxis_mm))
                    + holedConcrete_N
                    - shape.ForcePerNeutralAxisDepth_N_mm * neutralAxis_mm;
            // At this depth the concrete exceeds every bar yielding in tension plus the holed
            // credit by one millimetre's worth of force, so the residual is negative here. Near
            // the floor it is positive, so a root lies between.
            double hi =
                (bars.Sum(bar => bar.Area_mm2) * f_yd_MPa + holedConcrete_N)
                / shape.ForcePerNeutralAxisDepth_N_mm + 1.0;
            double lo = searchFloor_mm;
            for (int i = 0; i < 200 && hi - lo > 1e-9; i++)
            {
                double mid = (lo + hi) / 2.0;
                // The residual falls as the neutral axis deepens: bar tension drops and concrete
                // force grows. Keeping Residual(lo) > 0 and Residual(hi) <= 0 brackets the single
                // root.
                if (Residual(mid) > 0) { lo = mid; } else { hi = mid; }
            }
            return (lo, hi);
        }
        // The bar's top is above the bottom of the compression block.
        bool EscapesWeb(BarAtDepth bar, double neutralAxis_mm)
            => bar.Depth_mm - ThreadRadius_mm(bar)
                < shape.HoledDepthPerNeutralAxisDepth * neutralAxis_mm;

        // This first pass credits every bar as holed, which pushes the neutral axis as deep as it
        // can go. The second pass then credits only the bars whose tops reach the block at that
        // depth.
        var holedWhereverTheyAre_mm = NeutralAxisRange(
            shape.HoleStress_MPa * bars.Sum(bar => bar.Area_mm2))
            .Item2;
        bool EscapesWebWhereverItIs(BarAtDepth bar)
            => EscapesWeb(bar, holedWhereverTheyAre_mm);
        var deepest_mm = NeutralAxisRange(
            shape.HoleStress_MPa
            * bars.Where(EscapesWebWhereverItIs).Sum(bar => bar.Area_mm2))
            .Item2;
        // The shallowest axis ignores any holed credit.
        var shallowest_mm = NeutralAxisRange(0).Item1;

        // The lower force is taken at the deepest axis, where strains are smallest. The upper
        // force is taken at the shallowest axis, plus the hole credit for a bar reaching the
        // block.
        BarForceRange BandOf(BarAtDepth bar)
            => new(
                bar.Depth_mm,
                bar.Area_mm2 * StressOfStrain(bar, deepest_mm),
                bar.Area_mm2 * StressOfStrain(bar, shallowest_mm)
                    + (EscapesWeb(bar, deepest_mm)
                        ? shape.HoleStress_MPa * bar.Area_mm2 : 0));

        // The first moment of a half disc about its diameter is 2r³/3. For r = 8 mm that is about
        // 341.3 mm³, and with a 20 MPa hole stress it is about 6827 N·mm per bar.
        var bandCorrection = bars.Where(bar => EscapesWeb(bar, deepest_mm)).Sum(
            bar => shape.HoleStress_MPa
                * 2 * Math.Pow(ThreadRadius_mm(bar), 3) / 3);

        return new(
            width_mm,
            f_cd_MPa,
            block,
            [.. bars.Select(BandOf)],
            shape.ForcePerNeutralAxisDepth_N_mm * shallowest_mm,
            shape.ForcePerNeutralAxisDepth_N_mm * deepest_mm,
            bandCorrection);
    }

    /// <summary>
    /// A ceiling on how much sagging moment can change from one layout to a
    /// narrower one with the same concrete: the most the narrower layout can
    /// resist less the least the wider one can, never below zero. Null when
    /// either layout has no consistent concrete force.
    /// </summary>
    public static Torque? EstimateMomentChangeCeiling(
        SaggingForceEnvelope from, SaggingForceEnvelope to)
    {
        if (to.Width_mm > from.Width_mm)
        {
            throw new ArgumentException(
                $"A {to.Width_mm} mm wide layout is not bounded from a "
                + $"{from.Width_mm} mm wide one.",
                nameof(to));
        }
        if (to.Block != from.Block || to.F_cd_MPa != from.F_cd_MPa)
        {
            throw new ArgumentException(
                "Both layouts must be integrated with one concrete.",
                nameof(to));
        }

        var shape = BlockShape.Of(from.Block, from.F_cd_MPa, from.Width_mm);

        if (MostMoment_Nmm(to, shape) is not { } most_Nmm
            || LeastMoment_Nmm(from, shape) is not { } least_Nmm)
        {
            return null;
        }
        // Converts N·mm to N·m. A negative difference means no change is possible, so it floors at
        // zero.
        return Torque.FromNewtonMeters(Math.Max(0, most_Nmm - least_Nmm) / 1000);
    }

    /// <summary>
    /// The largest moment the envelope allows: bars are raised from their
    /// lower forces to their upper ones, shallowest first, and on each step
    /// the concrete force that maximises the moment is taken within the
    /// feasible concrete range.
    /// </summary>
    private static double? MostMoment_Nmm(SaggingForceEnvelope envelope, BlockShape shape)
    {
        if (ConcreteForceRange(envelope) is not (var low, var high))
        {
            return null;
        }
        // Ordering is by descending depth. For any total force, the extra force therefore lands on
        // the deepest bars first and the bar moment is the greatest possible.
        var shallowestFirst = envelope.Bars
            .OrderByDescending(bar => bar.Depth_mm).ToList();
        double? best = null;

        var totalCarried = envelope.Bars.Sum(bar => bar.Low_N);
        var carriedDepth = envelope.Bars.Sum(bar => bar.Low_N * bar.Depth_mm);
        var force = totalCarried;
        foreach (var bar in shallowestFirst)
        {
            var cap = force + (bar.High_N - bar.Low_N);
            var carriedAt = Math.Max(force, low);
            var carriedTo = Math.Min(cap, high);
            if (carriedAt <= carriedTo)
            {
                // For a fixed segment the moment is linear in bar force less a quadratic concrete
                // term. It peaks where the force equals ForcePerBlockDepth times depth over twice
                // CentroidFraction, so clamping to the segment's feasible part gives that
                // segment's maximum.
                var compression = Math.Clamp(
                    shape.ForcePerBlockDepth_N_mm * bar.Depth_mm
                        / (2 * shape.CentroidFraction),
                    carriedAt,
                    carriedTo);
                best = Math.Max(
                    best ?? double.NegativeInfinity,
                    carriedDepth
                        + bar.Depth_mm * (compression - force)
                        - shape.ConcreteMoment_Nmm(compression));
            }
            carriedDepth += bar.Depth_mm * (cap - force);
            force = cap;
        }
        return best;
    }

    /// <summary>
    /// The smallest moment the envelope allows: bars are raised from their
    /// lower forces to their upper ones, deepest first, and the moment is
    /// checked at every segment end and where the feasible concrete range
    /// starts or ends; the hole centroid shift moment is then taken off.
    /// </summary>
    private static double? LeastMoment_Nmm(SaggingForceEnvelope envelope, BlockShape shape)
    {
        if (ConcreteForceRange(envelope) is not (var low, var high))
        {
            return null;
        }
        // Ordering is by ascending depth, so added force goes to the shallowest bars first and the
        // bar moment is the least for each total force.
        var deepestFirst = envelope.Bars.OrderBy(bar => bar.Depth_mm).ToList();
        double? least = null;
        // The moment is concave in the concrete force, so its minimum on a segment lies at an end
        // of that segment's feasible part.
        void Consider(double at, double depth_mm, double segmentStart,
                      double segmentMoment)
        {
            if (at < low || at > high)
            {
                return;
            }
            least = Math.Min(
                least ?? double.PositiveInfinity,
                segmentMoment + depth_mm * (at - segmentStart)
                    - shape.ConcreteMoment_Nmm(at));
        }
        var carried = envelope.Bars.Sum(bar => bar.Low_N);
        var carriedDepth = envelope.Bars.Sum(bar => bar.Low_N * bar.Depth_mm);
        // This checks the starting point, where every bar carries its lower force. The depth term
        // vanishes because at equals segmentStart.
        Consider(carried, 0, carried, carriedDepth);
        foreach (var bar in deepestFirst)
        {
            var cap = carried + (bar.High_N - bar.Low_N);
            // Clamping the feasible limits into this segment catches where the feasible range
            // starts or ends inside it.
            Consider(Math.Clamp(low, carried, cap), bar.Depth_mm, carried, carriedDepth);
            Consider(Math.Clamp(high, carried, cap), bar.Depth_mm, carried, carriedDepth);
            Consider(cap, bar.Depth_mm, carried, carriedDepth);
            carriedDepth += bar.Depth_mm * (cap - carried);
            carried = cap;
        }
        // Taking off the hole centroid shift moment lowers the least moment.
        return least - envelope.HoleCentroidShiftMoment_Nmm;
    }

    /// <summary>
    /// The concrete forces that both the envelope's concrete range and the
    /// bars' summed force range allow, or null when they do not overlap.
    /// </summary>
    private static ValueTuple<double, double>? ConcreteForceRange(SaggingForceEnvelope envelope)
    {
        // The concrete force must equal the summed bar force, so both ranges bind.
        var low = Math.Max(
            envelope.ConcreteForceLow_N,
            envelope.Bars.Sum(bar => bar.Low_N));
        var high = Math.Min(
            envelope.ConcreteForceHigh_N,
            envelope.Bars.Sum(bar => bar.High_N));
        return low <= high ? (low, high) : null;
    }

    /// <summary>
    /// Half the diameter SectionFactory assigns to a bar of this area.
    /// </summary>
    internal static double ThreadRadius_mm(BarAtDepth bar)
        => SectionFactory.CalculateBarDiameter(
            Area.FromSquareMillimeters(bar.Area_mm2), 16).Millimeters / 2;

    /// <summary>
    /// The compression block reduced to what the integration needs: the
    /// force per unit block depth and per unit neutral axis depth, the
    /// fraction of the block depth at which its resultant acts, the block
    /// depth per neutral axis depth, the block stress and the ultimate
    /// concrete strain.
    /// </summary>
    private sealed record BlockShape(
        double ForcePerBlockDepth_N_mm,
        double ForcePerNeutralAxisDepth_N_mm,
        double CentroidFraction,
        double HoledDepthPerNeutralAxisDepth,
        double HoleStress_MPa,
        double UltimateStrain)
    {
        /// <summary>
        /// The moment of the concrete compression about the top fibre for a
        /// given compression force.
        /// </summary>
        public double ConcreteMoment_Nmm(double force_N)
            => CentroidFraction * force_N * force_N / ForcePerBlockDepth_N_mm;

        /// <summary>
        /// The block shape of a rectangular or a parabola-rectangle
        /// compression block for a section of this width.
        /// </summary>
        public static BlockShape Of(CompressionBlockFactors block, double f_cd_MPa, double width_mm)
            => block switch
            {
                CompressionBlockFactors.Rectangular { Eta: var eta, Lambda: var lambda, EpsilonCu3: var ultimateStrain }
                    => new(
                        ForcePerBlockDepth_N_mm: eta * f_cd_MPa * width_mm,
                        ForcePerNeutralAxisDepth_N_mm: eta * f_cd_MPa * width_mm * lambda,
                        CentroidFraction: 0.5,
                        HoledDepthPerNeutralAxisDepth: lambda,
                        HoleStress_MPa: eta * f_cd_MPa,
                        UltimateStrain: ultimateStrain),
                CompressionBlockFactors.ParabolaRectangle { Alpha: var alpha, Beta: var beta, EpsilonCu2: var ultimateStrain }
                    => new(
                        ForcePerBlockDepth_N_mm: alpha * f_cd_MPa * width_mm,
                        ForcePerNeutralAxisDepth_N_mm: alpha * f_cd_MPa * width_mm,
                        CentroidFraction: beta,
                        HoledDepthPerNeutralAxisDepth: 1,
                        HoleStress_MPa: f_cd_MPa,
                        UltimateStrain: ultimateStrain),
            };
    }
}
