using System.Collections.Immutable;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// What a row has to say about itself: a judged verdict, or information only.
/// </summary>
public abstract record RowStanding
{
    /// <summary>
    /// Private, so Judged and Information are the only standings, which is what lets the last arm
    /// of WithholdsFigure be unreachable.
    /// </summary>
    private RowStanding() { }

    /// <summary>The row carries a decidable verdict, on its test-evidence basis.</summary>
    public sealed record Judged : RowStanding
    {
        public ZalroNo.Section.DesignCodes.Checks.Engine.TestEvidenceBasis ByTest { get; init; }
    }

    /// <summary>The row carries no decidable verdict, so it carries no number.</summary>
    public sealed record Information : RowStanding
    {
        public Information(string rowNote, InformationFigure figure)
        {
            // A null or empty note throws, because an Information row has no verdict and its note
            // is what it has to say.
            ArgumentException.ThrowIfNullOrEmpty(rowNote);
            RowNote = rowNote;
            Figure = figure;
        }

        public string RowNote { get; }

        public InformationFigure Figure { get; }
    }

    /// <summary>Whether the row withholds its figure: an Information row whose figure is withheld, or a judged row whose test basis carries no figure.</summary>
    public bool WithholdsFigure => this switch
    {
        Information { Figure: InformationFigure.Withheld } => true,
        Judged { ByTest: Engine.TestEvidenceBasis.WithoutAFigure } => true,
        Information or Judged => false,
        _ => throw new InvalidOperationException("Unreachable: RowStanding is sealed with exactly two poles."),
    };
}

/// <summary>
/// The figure an Information row may carry alongside its note: shown, or withheld.
/// </summary>
public abstract record InformationFigure
{
    /// <summary>
    /// Private, so Shown and Withheld are the only figures a row can carry.
    /// </summary>
    private InformationFigure() { }

    public sealed record Shown : InformationFigure;
    public sealed record Withheld : InformationFigure;
}

/// <summary>
/// A row's <b>utilization</b>: a finite measured ratio, or the unbounded pole carrying its cause. The bar fills the ratio
/// clamped to [0, 1] of full scale; an unbounded row reads full. Predicates read the ratio (<see cref="Reaches"/> / <see cref="Exceeds"/>), never the fill.
/// </summary>
public abstract record RowUtilization : IComparable<RowUtilization>
{
    /// <summary>The engineering meter's full-scale unit.</summary>
    public const double MeterFullScale = 1.0;

    /// <summary>
    /// Private, so only the two nested records can derive; that is what makes the default arms of
    /// the switches in this record unreachable.
    /// </summary>
    private RowUtilization() { }

    /// <summary>The bar's fill as a fraction of <see cref="MeterFullScale"/>; an unbounded row reads full.</summary>
    public abstract double BarFill { get; }

    /// <summary>The fill for a raw ratio: NaN reads empty, any other ratio is clamped to [0, 1] of the full scale.</summary>
    public static double BarFillOf(double ratio) => double.IsNaN(ratio) ? 0.0 : Math.Clamp(ratio / MeterFullScale, 0.0, 1.0);

    /// <summary>Classifies a raw ratio: a finite one is Measured, any other is Unbounded with the cause <paramref name="whereUnbounded"/>.</summary>
    public static RowUtilization Of(double ratio, UnboundedCause whereUnbounded) =>
        double.IsFinite(ratio) ? new Measured(ratio) : new Unbounded(whereUnbounded);

    /// <summary>Whether the measured ratio reaches <paramref name="threshold"/>; an unbounded row always does.</summary>
    public bool Reaches(double threshold) => this switch
    {
        Measured { Ratio: var ratio } => ratio >= threshold,
        Unbounded => true,
        _ => throw new InvalidOperationException("Unreachable: RowUtilization is sealed with exactly two poles.")
    };

    /// <summary>Whether the measured ratio is above <paramref name="limit"/>; an unbounded row always is.</summary>
    public bool Exceeds(double limit) => this switch
    {
        Measured { Ratio: var ratio } => ratio > limit,
        Unbounded => true,
        _ => throw new InvalidOperationException("Unreachable: RowUtilization is sealed with exactly two poles.")
    };

    /// <summary>
    /// Null sorts below every utilization, any Unbounded sorts above any Measured, and two Measured
    /// rows order by ratio. Ratios are finite by construction, so this comparison never meets NaN.
    /// </summary>
    public int CompareTo(RowUtilization other) => other switch
    {
        Measured measured => this switch
        {
            Measured mine => mine.Ratio.CompareTo(measured.Ratio),
            Unbounded => 1, // an unbounded utilization settles above any measured one
            _ => throw new InvalidOperationException("Unreachable: RowUtilization is sealed with exactly two poles."),
        },
        null => 1,
        Unbounded => this switch
        {
            Measured => -1,
            Unbounded => 0, // two unbounded utilizations compare equal
            _ => throw new InvalidOperationException("Unreachable: RowUtilization is sealed with exactly two poles."),
        },
    };

    /// <summary>Classification is settled once in the constructor: a Measured ratio is finite.</summary>
    public sealed record Measured : RowUtilization
    {
        /// <summary>
        /// NaN and both infinities throw here, while Of sends such ratios to Unbounded instead.
        /// </summary>
        public Measured(double ratio) => Ratio = double.IsFinite(ratio) ? ratio
            : throw new ArgumentOutOfRangeException(nameof(ratio), ratio,
                  "A measured utilization is finite. A row with no finite η is Unbounded, built with its UnboundedCause (ADR-0036, ADR-0159).");
        public double Ratio { get; }
        /// <summary>
        /// A ratio of 1.3 fills 1.0, 0.45 fills 0.45, and -0.2 fills 0.0. The clamp affects only
        /// the drawing, and Ratio still holds the full value.
        /// </summary>
        public override double BarFill => BarFillOf(Ratio);
    }

    /// <summary>A utilization with no finite ratio: sorts above any measured one; two unbounded rows compare equal. The carried <see cref="UnboundedCause"/> says why.</summary>
    public sealed record Unbounded(UnboundedCause Cause) : RowUtilization
    {
        /// <summary>An unbounded row's fill is a full bar.</summary>
        public override double BarFill => MeterFullScale;
    }
}

/// <summary>
/// Why a row's utilization is unbounded.
/// </summary>
public abstract record UnboundedCause
{
    private UnboundedCause() { }

    /// <summary>Unbounded in its own deficit shape: the slack the ratio divides by is zero.</summary>
    public sealed record InItsDeficitShape : UnboundedCause;

    /// <summary>Unbounded for a stated reason, with an optional remedy.</summary>
    public sealed record Stated(string Sentence, string? Remedy = null) : UnboundedCause;
}
