using System;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.DesignCodes.Sustainability;

namespace ZalroNo.Section.Core.State;

/// Rows are closed: a Boverket row is its own type and an engineer's row is
/// its own, so asking along the way what the other one's price means is
/// something that cannot be written.
[System.Text.Json.Serialization.JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(ConcreteRateRow.Boverket),  "Boverket")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(ConcreteRateRow.Engineer),  "Engineer")]
public abstract record ConcreteRateRow
{
    /// <summary>
    /// Backing field so the init accessor can run the figure check; an auto-property would store
    /// zero unchecked.
    /// </summary>
    private readonly double? _pricePerM3;

    /// <summary>
    /// Private so only the two nested records can derive from it, which keeps Match covering every
    /// row there is.
    /// </summary>
    private ConcreteRateRow()
    {
    }

    /// <summary>
    /// Callers say what both kinds mean at once; neither kind can be skipped.
    /// </summary>
    public abstract TResult Match<TResult>(Func<Boverket, TResult> boverket, Func<Engineer, TResult> engineer);

    /// A figure the grade entry carries, or none; zero is not a figure and
    /// is refused.
    public double? PricePerM3
    {
        get => _pricePerM3;
        // Runs for object initializers and with-expressions too, so no copy of a row holds zero, a
        // negative or a non-finite price.
        init => _pricePerM3 = NoneOrAFigure(value, nameof(PricePerM3));
    }

    /// True where the price is not the designer's own: the seed's published
    /// rates are indicative (ConcreteRateSeed.TableFor).
    public bool PriceIsIndicative { get; init; }

    /// The figure a grade entry files reading zero and unsigned at once
    /// (ConcreteGradeEntry): zero and none are both no figure, and a figure
    /// is a real one.
    public static double? Entered(double? figure) =>
        figure is { } f && IsAFigure(f) ? f : null;

    /// Zero would read, wherever it was spoken, as a figure that was said and
    /// said zero; what a row holds is a figure or none, never zero.
    private static double? NoneOrAFigure(double? figure, string name) =>
        figure is { } f && !IsAFigure(f)
            ? throw new ArgumentOutOfRangeException(name, f, "A concrete rate row's price or CO2 figure is above 0.")
            : figure;

    /// <summary>
    /// NaN fails the comparison and infinities fail IsFinite, so only finite positive values count
    /// as figures.
    /// </summary>
    private static bool IsAFigure(double value) =>
        double.IsFinite(value) && value > 0;

    /// A Boverket row carries no figure, so the grade looks it up in
    /// Boverket's database; without a grade there is none.
    public double? ResolveCo2PerM3(ConcreteStrengthClass? grade) => Match(
        boverket: b => grade is { } g
            ? BoverketClimateDatabase_2026_01.TryConcreteCo2PerM3(g, b.Column)
            : null,
        engineer: e => e.Co2PerM3);

    /// Whether two rows are the same concrete said two ways; the same average
    /// factor from a different quotation is a new entry rather than a changed
    /// one.
    public bool NamesTheSameConcreteAs(ConcreteRateRow other) => Match(
        boverket: a => other is Boverket b && a.Column == b.Column,
        engineer: a => other is Engineer b && a.Name == b.Name
                       && a.Co2PerM3 == b.Co2PerM3 && a.QuotedFor == b.QuotedFor);

    public sealed record Boverket(BoverketConcreteColumn Column) : ConcreteRateRow
    {
        public override TResult Match<TResult>(Func<Boverket, TResult> boverket, Func<Engineer, TResult> engineer) =>
            boverket(this);
    }

    public sealed record Engineer : ConcreteRateRow
    {
        private readonly double? _co2PerM3;

        /// <summary>
        /// Written out so the CO2 figure passes the same check as the init accessor; building a row
        /// with 0 throws.
        /// </summary>
        public Engineer(string Name, double? Co2PerM3, string QuotedFor, DateOnly? Quoted)
        {
            this.Name = Name;
            this.QuotedFor = QuotedFor;
            this.Quoted = Quoted;
            this.Co2PerM3 = NoneOrAFigure(Co2PerM3, nameof(Co2PerM3));
        }

        public string     Name       { get; init; }
        public string?    QuotedFor  { get; init; }
        public DateOnly?  Quoted     { get; init; }

        /// The figure the quotation gave; none only where the row never
        /// pretended to know it.
        public double? Co2PerM3
        {
            get => _co2PerM3;
            init => _co2PerM3 = NoneOrAFigure(value, nameof(Co2PerM3));
        }

        public override TResult Match<TResult>(Func<Boverket, TResult> boverket, Func<Engineer, TResult> engineer) =>
            engineer(this);

        /// <summary>
        /// Hand-written because this is not a positional record; keeps positional patterns working
        /// in constructor order.
        /// </summary>
        public void Deconstruct(out string Name, out double? Co2PerM3, out string? QuotedFor, out DateOnly? Quoted)
        {
            Name = this.Name;
            Co2PerM3 = this.Co2PerM3;
            QuotedFor = this.QuotedFor;
            Quoted = this.Quoted;
        }
    }
}

/// The words a rate table's copies are spoken in, so the place and the picker
/// agree.
public static class ConcreteRateRowCopy
{
    /// What a quote the file made up is called until the user names it.
    public const string EngineerDefault = "Your concrete";

    /// The button's confirmation in copy, spoken by the section about the row
    /// it came from.
    public static string AddedAndPricingTheProject(string rowName) =>
        $"Add {rowName} and price the project with it";

    /// What a row is called where the designer scans them: the engineer quote
    /// names itself, Boverket's class is spoken by name.
    public static string For(ConcreteRateRow row) => row.Match(
        boverket: b => $"Boverket {ColumnName(b.Column)}",
        engineer: e => e.Name);

    /// The next name nobody here has used: the first free engineer name, then
    /// a number that does not repeat another. Every row added gets its own
    /// name.
    public static string NextQuoteName(System.Collections.Generic.IEnumerable<string> taken)
    {
        // Duplicates in taken collapse; an empty sequence yields the bare default name.
        var t = taken.ToHashSet();
        if (!t.Contains(EngineerDefault)) return EngineerDefault;
        // The bare name stands for the first quote, so numbering starts at 2 and takes the lowest
        // free number: with "Your concrete" and "Your concrete 3" taken, the result is "Your
        // concrete 2".
        int n = 2;
        while (t.Contains($"{EngineerDefault} {n}")) n++;
        return $"{EngineerDefault} {n}";
    }

    /// <summary>
    /// No default arm, so a column not listed here throws SwitchExpressionException at run time.
    /// </summary>
    public static string ColumnName(BoverketConcreteColumn column) => column switch
    {
        BoverketConcreteColumn.Typical        => "Typical",
        BoverketConcreteColumn.Conservative   => "Conservative",
        BoverketConcreteColumn.KlimatForbattrad => "Klimatförbättrad",
    };
}
