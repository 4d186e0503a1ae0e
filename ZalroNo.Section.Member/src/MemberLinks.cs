using System.Collections.Immutable;
using System.Globalization;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

namespace ZalroNo.Section.Member;

/// <summary>The closed links worked into a member's span end by end: the zone they run between
/// along the way, and no zone at all where the profile alone takes the shear.</summary>
public abstract record MemberLinks
{
    // The set is closed here on purpose: hiding from a member that draws links would be a silent
    // fault, so a shape reaches the design only from the two members drawn in this assembly.
    private MemberLinks() { }

    /// <summary>Every member keeps the profile; never a link zone.</summary>
    public sealed record AsTheProfile : MemberLinks
    {
        public override NumberedLinkZone? ZoneAt(double x_m) => null;

        internal override double FarthestEnd_m => 0.0;

        internal override IEnumerable<double> Bounds_m => Array.Empty<double>();
    }

    /// <summary>The span end by end: a link zone where the profile alone cannot carry the shear;
    /// the profile the rest of the way.</summary>
    /// <param name="zones">The zones in long-term condition, in any order, measured from the end.</param>
    public sealed record Zoned : MemberLinks
    {
        private readonly ImmutableArray<LinkZone> _zones;

        public Zoned(ImmutableArray<LinkZone> zones)
        {
            if (zones.IsDefaultOrEmpty)
            {
                throw new ArgumentException("Zoned links hold at least one zone.", nameof(zones));
            }

            // Sorting by start lets each zone be checked only against the one before it. It also
            // fixes the numbers ZoneAt hands out to position order, not input order.
            var ordered = zones.OrderBy(zone => zone.From_m).ToImmutableArray();

            for (var i = 1; i < ordered.Length; i++)
            {
                // Zones may touch, one's To equal to the next one's From; only a start strictly
                // inside the previous zone is an overlap. The message counts zones in sorted
                // order, from 1.
                if (ordered[i].From_m < ordered[i - 1].To_m)
                {
                    throw new ArgumentException(
                        string.Create(CultureInfo.InvariantCulture, $"Link zones {i} and {i + 1} overlap: {ordered[i - 1].From_m}-{ordered[i - 1].To_m} m and {ordered[i].From_m}-{ordered[i].To_m} m."));
                }
            }

            _zones = ordered;
        }

        public ImmutableArray<LinkZone> Zones => _zones;

        /// <summary>
        /// The last sorted zone reaches farthest only because the constructor rules out overlap.
        /// </summary>
        internal override double FarthestEnd_m => _zones[^1].To_m;

        internal override IEnumerable<double> Bounds_m =>
            _zones.SelectMany(zone => new[] { zone.From_m, zone.To_m });

        /// <summary>
        /// Touching zones both match at their shared bound, and MinBy keeps the one with less link
        /// area per length. Where no zone matches, MinBy gives null.
        /// </summary>
        public override NumberedLinkZone? ZoneAt(double x_m) =>
            _zones
                .Select((zone, index) => new NumberedLinkZone(index + 1, zone))
                .Where(numbered => numbered.Zone.From_m <= x_m && x_m <= numbered.Zone.To_m)
                .MinBy(numbered => AreaPerLength(numbered.Zone));

        // Area of closed legs across the member per length of it, up to a constant.
        private static double AreaPerLength(LinkZone zone) =>
            zone.Legs * zone.Diameter_mm * zone.Diameter_mm / zone.Spacing_mm;

        /// <summary>
        /// Compared zone by zone, since the generated record equality would compare the array
        /// reference the ImmutableArray wraps.
        /// </summary>
        public bool Equals(Zoned? other) =>
            other is not null && Zones.SequenceEqual(other.Zones);

        /// <summary>
        /// Hashed in order over the zones so that it agrees with Equals.
        /// </summary>
        public override int GetHashCode() =>
            Zones.Aggregate(0, (hash, zone) => HashCode.Combine(hash, zone));
    }

    /// <summary>The link zone the design works to at an end-measured position, the cheapest one
    /// fitting where zones overlap; null where the profile alone takes the shear.</summary>
    public abstract NumberedLinkZone? ZoneAt(double x_m);

    /// <summary>How far from the end the links stop short at most, for the cage beyond any bound.</summary>
    internal abstract double FarthestEnd_m { get; }

    /// <summary>Where the placement's cage, fit for the shear, can change.</summary>
    internal abstract IEnumerable<double> Bounds_m { get; }

    // The end-measured rows sit from the chosen end inward, each row a step from the last one;
    // a bound starts a row where a row's cage differs from the one before.
    internal ImmutableArray<PlacedLink> FromEnd(
        double length_m,
        double firstLink_mm,
        bool left,
        Func<double, ProvidedShearReinforcement?> cageAt)
    {
        // The ends 0 and length are added as marks below, and bounds off the member are dropped.
        var interior = Bounds_m.Where(x_m => 0.0 < x_m && x_m < length_m);
        var fromEnd = interior.Select(x_m => left ? 1000.0 * x_m : 1000.0 * (length_m - x_m));

        // Distinct drops the bound shared by touching zones. For example, a left-measured 6 m
        // member with one zone from 0 to 2 m gives marks 0, 2000 and 6000 mm.
        var marks = fromEnd.Append(0.0).Append(1000.0 * length_m).Distinct().Order().ToArray();
        var placed = ImmutableArray.CreateBuilder<PlacedLink>();

        double? last = null;

        foreach (var (at, by) in marks.Zip(marks.Skip(1)))
        {
            // The cage is sampled mid-stretch, so a bound itself never decides which cage applies.
            var fromEnd_mm = (at + by) / 2.0;
            var x_m = left ? fromEnd_mm / 1000.0 : length_m - fromEnd_mm / 1000.0;
            var cage = cageAt(x_m);

            if (cage == null)
            {
                // A stretch without a cage breaks the run, and the next cage restarts from
                // firstLink_mm or its own start mark.
                last = null;
                continue;
            }

            var step_mm = cage.Spacing.Millimeters;
            // Carrying on from the last row keeps the spacing across a mark, and Max keeps a row
            // from landing before the stretch. With firstLink 50 and spacing 200 over 0 to 2000
            // mm, rows sit at 50, 250 and so on up to 1850.
            var start = Math.Max(at, last is { } previous ? previous + step_mm : firstLink_mm);
            // A fit distance isn't a real measurement.
            var slack = 1e-6;

            // The slack still places a row that falls on by up to rounding. The next stretch then
            // starts one step past it, so it is not placed twice.
            for (var row = 0; start + row * step_mm <= by + slack; row++)
            {
                var distance = start + row * step_mm;

                // X_m is measured from the left end whichever end the rows count from.
                placed.Add(new PlacedLink(distance, left ? distance / 1000.0 : length_m - distance / 1000.0, cage));
                last = distance;
            }
        }

        return placed.ToImmutable();
    }
}

/// <summary>A stretch of member, end-measured, worked with one run of closed links in long-term
/// condition.</summary>
public sealed record LinkZone
{
    public LinkZone(double from_m, double to_m, double diameter_mm, int legs, double spacing_mm)
    {
        if (!double.IsFinite(from_m) || from_m < 0.0 || !double.IsFinite(to_m) || to_m <= from_m)
        {
            throw new ArgumentException(string.Create(CultureInfo.InvariantCulture, $"A link zone runs along the member from x 0 m or more to a larger x; got {from_m} to {to_m} m."));
        }

        if (diameter_mm <= 0.0 || !double.IsFinite(diameter_mm))
        {
            throw new ArgumentException(string.Create(CultureInfo.InvariantCulture, $"A link zone's diameter is above 0 mm; got {diameter_mm} mm."));
        }

        if (legs < 2)
        {
            throw new ArgumentException($"A link zone's closed links have at least two legs; got {legs}.");
        }

        if (spacing_mm <= 0.0 || !double.IsFinite(spacing_mm))
        {
            throw new ArgumentException(string.Create(CultureInfo.InvariantCulture, $"A link zone's spacing is above 0 mm; got {spacing_mm} mm."));
        }

        From_m = from_m;
        To_m = to_m;
        Diameter_mm = diameter_mm;
        Legs = legs;
        Spacing_mm = spacing_mm;
    }

    public double From_m { get; }

    public double To_m { get; }

    public double Diameter_mm { get; }

    public int Legs { get; }

    public double Spacing_mm { get; }
}

/// <summary>A link zone with the number the zones carry in a member's description.</summary>
public sealed record NumberedLinkZone(int Number, LinkZone Zone);

/// <summary>One closed link of a member's links: the shear reinforcement it carries, with where along
/// the member it stands.</summary>
public sealed record PlacedLink(double FromEnd_mm, double X_m, ProvidedShearReinforcement Cage);
