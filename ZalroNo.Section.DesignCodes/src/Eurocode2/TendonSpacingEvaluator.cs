using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// The minimum clear spacing of tendons, EC2 8.10.1.2 (Figure 8.14, pre-tensioned strands) and
/// 8.10.1.3 (Figure 8.15, post-tensioning ducts), and the tendon pair that governs it.
/// </summary>
public static class TendonSpacingEvaluator
{
    /// <summary>A tendon's footprint on the section: its centre and diameter.</summary>
    public sealed record TendonDisk(double X_mm, double Y_mm, double Diameter_mm);

    /// <summary>
    /// The rule a tendon group's clear spacing must clear: k·φ, d_g (+5 mm horizontally) and a floor
    /// in each direction.
    /// </summary>
    public sealed class TendonSpacingRule
    {
        /// <summary>Strands: ≥ 2φ, ≥ d_g + 5 and ≥ 20 mm horizontally, ≥ 2φ, ≥ d_g and ≥ 10 mm vertically.</summary>
        public static readonly TendonSpacingRule PreTensionedStrands =
            new("8.10.1.2", "EC2 8.10.1.2, Figure 8.14", 2.0, 20.0, 10.0);

        /// <summary>Ducts: ≥ φ, ≥ d_g + 5 and ≥ 50 mm horizontally, ≥ φ, ≥ d_g and ≥ 40 mm vertically.</summary>
        public static readonly TendonSpacingRule PostTensionedDucts =
            new("8.10.1.3", "EC2 8.10.1.3, Figure 8.15", 1.0, 50.0, 40.0);

        private TendonSpacingRule(string clause, string eurocodeRef, double diameterFactor,
            double horizontalFloor_mm, double verticalFloor_mm)
        {
            Clause = clause;
            EurocodeRef = eurocodeRef;
            DiameterFactor = diameterFactor;
            HorizontalFloor_mm = horizontalFloor_mm;
            VerticalFloor_mm = verticalFloor_mm;
        }

        public string Clause { get; }

        public string EurocodeRef { get; }

        internal double DiameterFactor { get; }

        internal double HorizontalFloor_mm { get; }

        internal double VerticalFloor_mm { get; }
    }

    /// <summary>The run a clear spacing is measured along, with the limit that run takes.</summary>
    public sealed class SpacingDirection
    {
        public static readonly SpacingDirection Horizontal = new("horizontal", "h", 5.0, rule => rule.HorizontalFloor_mm);

        public static readonly SpacingDirection Vertical = new("vertical", "v", 0.0, rule => rule.VerticalFloor_mm);

        private readonly double _aggregateAllowance_mm;
        private readonly Func<TendonSpacingRule, double> _floor_mm;

        private SpacingDirection(string name, string subscript, double aggregateAllowance_mm,
            Func<TendonSpacingRule, double> floor_mm)
        {
            Name = name;
            Subscript = subscript;
            _aggregateAllowance_mm = aggregateAllowance_mm;
            _floor_mm = floor_mm;
        }

        public string Name { get; }

        public string Subscript { get; }

        /// <summary>s_min = max(k·φ, d_g [+ 5], floor).</summary>
        public Expr MinimumSpacing(TendonSpacingRule rule, Expr phi, Expr aggregate)
        {
            Expr diameterArm = rule.DiameterFactor == 1.0 ? phi : new Const(rule.DiameterFactor) * phi;
            Expr aggregateArm = _aggregateAllowance_mm == 0.0 ? aggregate : aggregate + new Const(_aggregateAllowance_mm);
            return Expr.Max(diameterArm, Expr.Max(aggregateArm, new Const(_floor_mm(rule), "mm")));
        }

        /// <summary>The minimum clear spacing in mm for a tendon of <paramref name="phi_mm"/>.</summary>
        public double Limit_mm(TendonSpacingRule rule, double phi_mm, double aggregate_mm) =>
            Math.Max(rule.DiameterFactor * phi_mm, Math.Max(aggregate_mm + _aggregateAllowance_mm, _floor_mm(rule)));

        public override string ToString() => Name;
    }

    /// <summary>
    /// Two tendons and the clear spacing between them: the centre distance less the mean of the two
    /// diameters, read along the direction of the larger offset.
    /// </summary>
    public sealed record GoverningTendonPair(
        double X1, double Y1, double Phi1,
        double X2, double Y2, double Phi2,
        SpacingDirection Direction,
        double ClearSpacing_mm)
    {
        /// <summary>The larger of the two diameters, which sets the limit.</summary>
        public double GoverningDiameter_mm => Math.Max(Phi1, Phi2);
    }

    /// <summary>The outcome of a spacing pass: the governing pair, or null with fewer than two tendons.</summary>
    public sealed record TendonSpacingEvaluation(GoverningTendonPair? GoverningPair);

    /// <summary>
    /// Every pair of tendons is measured; the pair whose limit over clear spacing is largest governs
    /// (no clear space at all reads as unbounded), and ties keep the earlier pair.
    /// </summary>
    public static TendonSpacingEvaluation Evaluate(IReadOnlyList<TendonDisk> disks, TendonSpacingRule rule, double aggregate_mm)
    {
        GoverningTendonPair? governing = null;
        double governingUtilization = double.NegativeInfinity;
        for (int i = 0; i < disks.Count; i++)
        {
            for (int j = i + 1; j < disks.Count; j++)
            {
                TendonDisk a = disks[i], b = disks[j];
                double dx = Math.Abs(b.X_mm - a.X_mm);
                double dy = Math.Abs(b.Y_mm - a.Y_mm);
                var direction = dy > dx ? SpacingDirection.Vertical : SpacingDirection.Horizontal;
                double clear = Math.Sqrt(dx * dx + dy * dy) - (a.Diameter_mm + b.Diameter_mm) / 2;
                double limit = direction.Limit_mm(rule, Math.Max(a.Diameter_mm, b.Diameter_mm), aggregate_mm);
                double utilization = clear > 0 ? limit / clear : double.PositiveInfinity;
                if (governing is not null && utilization <= governingUtilization)
                    continue;
                governingUtilization = utilization;
                governing = new GoverningTendonPair(a.X_mm, a.Y_mm, a.Diameter_mm, b.X_mm, b.Y_mm, b.Diameter_mm,
                    direction, clear);
            }
        }
        return new TendonSpacingEvaluation(governing);
    }
}
