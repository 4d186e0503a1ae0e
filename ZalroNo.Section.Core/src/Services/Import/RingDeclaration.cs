using ZalroNo.Section.Cad;

namespace ZalroNo.Section.Core.Services.Import;

/// <summary>
/// What to make of a ring of bars around a mark.
/// </summary>
public abstract record RingDeclaration
{
    /// <summary>
    /// The private constructor keeps the four nested records the only kinds of declaration, so a
    /// Match call covers every one.
    /// </summary>
    private RingDeclaration()
    {
    }

    /// <summary>
    /// Make the ring a tendon, from <see cref="Strands"/>' defaults: a 15.7 mm
    /// Y1860S strand of 150 mm², stressed to 1395 MPa.
    /// </summary>
    public static RingDeclaration Default { get; } = new Strands();

    /// <summary>A centre mark takes no ring at all.</summary>
    public static RingDeclaration ForACentreMark { get; } = new Ignored();

    /// <summary>
    /// Every declaration, in the order the import screen lists them.
    /// </summary>
    public static IReadOnlyList<RingDeclaration> All { get; } =
    [
        new Ignored(),
        new Bars(),
        Default,
        new Void(),
    ];

    /// <summary>
    /// What a mark may be declared to be, ignored first.
    /// </summary>
    public static IReadOnlyList<RingDeclaration> ForMarks { get; } =
        [ForACentreMark, new Bars(), Default];

    /// <summary>
    /// Leave the ring out.
    /// </summary>
    public sealed record Ignored : RingDeclaration
    {
        public override TResult Match<TResult>(
            Func<Ignored, TResult> ignored,
            Func<Bars, TResult> bars,
            Func<Strands, TResult> strands,
            Func<Void, TResult> @void) =>
            ignored(this);
    }

    /// <summary>
    /// Reinforcement bars.
    /// </summary>
    /// <remarks>
    /// Diameter_mm is the size the bars are to be taken at; null takes each
    /// ring's own measured width. Validated here so a stated size is above zero.
    /// </remarks>
    public sealed record Bars(double? Diameter_mm = null) : RingDeclaration
    {
        /// <summary>
        /// The positional value passes through Stated, so the constructor and a with-expression
        /// both reject zero, negative and NaN sizes.
        /// </summary>
        private readonly double? _diameter_mm = Stated(Diameter_mm);

        public double? Diameter_mm
        {
            get => _diameter_mm;
            init => _diameter_mm = Stated(value);
        }

        /// <summary>
        /// Null passes untouched, because it asks for each ring's measured width rather than a
        /// size.
        /// </summary>
        private static double? Stated(double? value) =>
            value is null or > 0 ? value :
            throw new ArgumentOutOfRangeException(
                nameof(Diameter_mm), value,
                "A stated bar size is above zero; null means each ring's own measured width.");

        public override TResult Match<TResult>(
            Func<Ignored, TResult> ignored,
            Func<Bars, TResult> bars,
            Func<Strands, TResult> strands,
            Func<Void, TResult> @void) =>
            bars(this);
    }

    /// <summary>
    /// Prestressing strand laid across the ring.
    /// </summary>
    public sealed record Strands : RingDeclaration
    {
        /// <summary>
        /// These starting values never pass through Positive; only a value given through an init
        /// accessor is checked.
        /// </summary>
        private readonly double _nominalDiameter_mm = 15.7;
        private readonly double _a_p_mm2 = 150;
        private readonly double _initialStress_MPa = 1395;
        private readonly string _grade = "Y1860S";

        /// <summary>
        /// Each init accessor checks only its own value, so a with-expression changing one figure
        /// keeps the others as they were.
        /// </summary>
        public double NominalDiameter_mm
        {
            get => _nominalDiameter_mm;
            init => _nominalDiameter_mm = Positive(value, nameof(NominalDiameter_mm));
        }

        public double A_p_mm2
        {
            get => _a_p_mm2;
            init => _a_p_mm2 = Positive(value, nameof(A_p_mm2));
        }

        public double InitialStress_MPa
        {
            get => _initialStress_MPa;
            init => _initialStress_MPa = Positive(value, nameof(InitialStress_MPa));
        }

        public string Grade
        {
            get => _grade;
            init
            {
                // A grade that is null, empty or only whitespace throws, so the default grade
                // stays until a real one is given.
                ArgumentException.ThrowIfNullOrWhiteSpace(value, nameof(Grade));
                _grade = value;
            }
        }

        public override TResult Match<TResult>(
            Func<Ignored, TResult> ignored,
            Func<Bars, TResult> bars,
            Func<Strands, TResult> strands,
            Func<Void, TResult> @void) =>
            strands(this);
    }

    /// <summary>
    /// A void: a circle in the concrete, not in the steel.
    /// </summary>
    public sealed record Void : RingDeclaration
    {
        public override TResult Match<TResult>(
            Func<Ignored, TResult> ignored,
            Func<Bars, TResult> bars,
            Func<Strands, TResult> strands,
            Func<Void, TResult> @void) =>
            @void(this);
    }

    /// <summary>
    /// Every kind calls only its own handler. A new kind would add a parameter here that each
    /// caller must then supply.
    /// </summary>
    public abstract TResult Match<TResult>(
        Func<Ignored, TResult> ignored,
        Func<Bars, TResult> bars,
        Func<Strands, TResult> strands,
        Func<Void, TResult> @void);

    /// <summary>The declaration's name on the import screen.</summary>
    public string DisplayName =>
        Match(
            _ => "Ignore",
            _ => "Reinforcement bars",
            _ => "Prestressing strands",
            _ => "A void");

    /// <summary>
    /// NaN fails the comparison, so it throws just as zero or a negative value does.
    /// </summary>
    private static double Positive(double value, string field) =>
        value > 0 ? value :
        throw new ArgumentOutOfRangeException(
            field, value, "A strand's stated size, area and stress are all above zero.");
}

/// <summary>
/// One ring of bars around a mark, as the author declares it to be.
/// </summary>
public sealed record DeclaredRing(CadBar Bar, RingDeclaration Declaration);
