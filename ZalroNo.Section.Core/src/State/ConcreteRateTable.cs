using System.Collections.Immutable;
using System.Text.Json.Serialization;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.DesignCodes.Sustainability;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The project's concrete rate book, and which row CO₂ and price are read
/// from.
///
/// A <strong>row</strong> is a concrete the project may be built in. The
/// table always holds at least one row and exactly one of them is active;
/// every change returns a new, validated table.
/// </summary>
public sealed record ConcreteRateTable
{
    /// <summary>
    /// Defaults to empty, so a table built without rows fails Validated and throws on Active until
    /// rows are supplied.
    /// </summary>
    public ImmutableList<ConcreteRateRow> Rows { get; init; } = [];

    /// <summary>
    /// Defaults to 0, the first row; the seed overrides it with 1.
    /// </summary>
    public int ActiveIndex { get; init; }

    /// <summary>
    /// Derived from Rows and ActiveIndex, so it is left out of JSON to avoid storing the active row
    /// twice.
    /// </summary>
    [JsonIgnore]
    public ConcreteRateRow Active => Rows[ActiveIndex];

    /// <summary>
    /// Returns this instance unchanged when every rule holds and throws otherwise, so each With...
    /// method ends in a call here and a broken table is never handed back.
    /// </summary>
    public ConcreteRateTable Validated()
    {
        // Checked first so the range check below always has a non-empty list to report against.
        if (Rows.Count == 0)
            throw new ArgumentException(
                "A concrete rate table holds at least one row " +
                "- one of them prices the project.");

        // With 3 rows only 0, 1 and 2 pass; negative indices and 3 are rejected.
        if (ActiveIndex < 0 || ActiveIndex >= Rows.Count)
            throw new ArgumentOutOfRangeException(
                paramName: nameof(ActiveIndex),
                actualValue: ActiveIndex,
                message: $"No row {ActiveIndex} in a table of {Rows.Count}.");

        // The indicative flag needs a price beside it; a price without the flag is allowed.
        if (Rows.Any(r => r.PricePerM3 is null && r.PriceIsIndicative))
            throw new ArgumentException(
                "An unpriced row cannot be carrying our indicative price.");

        return this;
    }

    /// <summary>
    /// Where a project's table starts: Boverket's three columns, climate
    /// figures only, with the second one active.
    /// </summary>
    public static ConcreteRateTable PublishedSeed { get; } = new()
    {
        Rows =
        [
            new ConcreteRateRow.Boverket(BoverketConcreteColumn.Typical),
            new ConcreteRateRow.Boverket(BoverketConcreteColumn.Conservative),
            new ConcreteRateRow.Boverket(BoverketConcreteColumn.KlimatForbattrad),
        ],

        ActiveIndex = 1
    };

    /// <summary>
    /// The published seed with the active row carrying the indicative price
    /// our cost register lists for <paramref name="concreteGradeName"/>, when
    /// it lists one.
    ///
    /// A grade our register does not know installs no price, so the call is
    /// safe wherever a project can be created.
    /// </summary>
    public static ConcreteRateTable SeededFor(string concreteGradeName) =>
        PublishedSeed.WithIndicativePriceOnActive(SeededPriceFor(ClassOf(concreteGradeName)));

    /// <summary>
    /// The cost <em>our</em> <see cref="IndicativeMarketCosts_2026_07"/>
    /// register lists for a cubic metre of <paramref name="grade"/>, when it
    /// lists one. The register keys on the <em>parsed</em> class, not on a
    /// grade name.
    /// </summary>
    public static double? SeededPriceFor(ConcreteStrengthClass? grade) =>
        grade is { } strengthClass
            ? IndicativeMarketCosts_2026_07.TryConcreteCostPerM3(strengthClass)
            : null;

    /// <summary>
    /// The material class <paramref name="concreteGradeName"/> names, by
    /// <see cref="ConcreteStrengthClasses.TryParse">TryParse</see>.
    ///
    /// <c>null</c> when the name maps to no class at all.
    /// </summary>
    public static ConcreteStrengthClass? ClassOf(string concreteGradeName)
    {
        if (ConcreteStrengthClasses.TryParse(concreteGradeName, out var materialClass))
            return materialClass;

        return null;
    }

    /// <summary>
    /// The class <paramref name="concreteGradeName"/> resolves to: the one
    /// <see cref="ClassOf"/> finds, or else the class of a Swedish K-class
    /// designation (K25 to K60).
    ///
    /// <c>null</c> when neither resolves.
    /// </summary>
    public static ConcreteStrengthClass? BoverketClassOf(string concreteGradeName)
    {
        // A name the parser accepts never reaches the K-class mapping, and only the K-class path
        // drops spaces: the grade libraries write "K 30", older project files "K30".
        if (ClassOf(concreteGradeName) is { } materialClass)
            return materialClass;

        // A Swedish K-class: its Eurocode counterpart.
        return concreteGradeName.Replace(" ", "") switch
        {
            "K25" => ConcreteStrengthClass.C20_25,
            "K30" => ConcreteStrengthClass.C25_30,
            "K35" => ConcreteStrengthClass.C28_35,
            "K40" => ConcreteStrengthClass.C32_40,
            "K45" => ConcreteStrengthClass.C35_45,
            "K50" => ConcreteStrengthClass.C40_50,
            "K55" => ConcreteStrengthClass.C45_55,
            "K60" => ConcreteStrengthClass.C50_60,
            _ => null,
        };
    }

    /// <summary>
    /// Make the row at <paramref name="index"/> the active one. Validated -
    /// an out-of-range index throws rather than constructing a table
    /// nothing downstream can read.
    ///
    /// Choosing the <em>same</em> row again is a no-op: the result keeps the
    /// current row's price and flag. To acquire the indicative price
    /// explicitly, use <see cref="WithIndicativePriceOnActive"/>.
    /// </summary>
    public ConcreteRateTable WithActive(int index) =>
        (this with { ActiveIndex = index }).Validated();

    /// <summary>
    /// Replace the price on the row at <paramref name="index"/> with a
    /// <b>resolved</b> price - <c>PriceIsIndicative = false</c>.
    ///
    /// Clearing the price ("not known yet") clears the flag with it.
    /// </summary>
    public ConcreteRateTable WithPrice(int index, double? price)
    {
        var retained = index;
        // The ImmutableList indexer throws on an out-of-range index before any validation runs.
        var next = Rows[index] with
        {
            PricePerM3 = price,
            PriceIsIndicative = false
        };

        return WithRow(retained, next);
    }

    /// <inheritdoc cref="WithPrice"/>
    public ConcreteRateTable WithPriceOnActive(double? price) =>
        WithPrice(ActiveIndex, price);

    /// <summary>
    /// Install an <b>indicative</b> price on the active row - the one route
    /// onto <see cref="ConcreteRateRow.PriceIsIndicative"/>.
    ///
    /// A null price installs no price and leaves the flag cleared, so the
    /// flag's invariant (<c>PriceIsIndicative =&gt; PricePerM3 != null</c>)
    /// holds.
    /// </summary>
    public ConcreteRateTable WithIndicativePriceOnActive(double? price)
    {
        var retained = ActiveIndex;
        // Copies the active row; only its price and flag change.
        var next = Active with
        {
            PricePerM3 = price,
            PriceIsIndicative = price is not null
        };

        return WithRow(retained, next);
    }

    /// <summary>Replace the row at an explicit <paramref name="index"/>.</summary>
    public ConcreteRateTable WithRow(int index, ConcreteRateRow row) =>
        (this with { Rows = Rows.SetItem(index, row) }).Validated();

    /// <summary>
    /// Add a row at the end of the list.
    ///
    /// The active selection is untouched: a project that enters a concrete
    /// and then chooses it does so with <see cref="WithActive"/>.
    /// </summary>
    public ConcreteRateTable WithRowAdded(ConcreteRateRow row) =>
        (this with { Rows = Rows.Add(row) }).Validated();

    /// <summary>
    /// The CO₂ the <b>project</b> is draped with for a concrete named
    /// <paramref name="concreteGradeName"/> - the active row's figure,
    /// resolved against the class that name maps to.
    /// </summary>
    public double? ActiveCo2PerM3For(string concreteGradeName) =>
        Active.ResolveCo2PerM3(BoverketClassOf(concreteGradeName));

    /// <summary>
    /// The price the project is charged per m³: the active row's own price,
    /// or - when that price is only indicative - the register's indicative
    /// price for <paramref name="concreteGradeName"/>.
    /// </summary>
    public double? ActivePricePerM3For(string concreteGradeName) =>
        Active.PriceIsIndicative
            ? SeededPriceFor(ClassOf(concreteGradeName))
            : Active.PricePerM3;

    /// <summary>
    /// Add an engineer's quote. It becomes the active row only when the
    /// active row holds no CO₂ figure for <paramref name="concreteGradeName"/>.
    /// </summary>
    public ConcreteRateTable WithQuoteAdded(
        ConcreteRateRow.Engineer quote,
        string concreteGradeName) =>
        ActiveCo2PerM3For(concreteGradeName) is not null
            ? WithRowAdded(quote)
            : WithRowAdded(quote).WithActive(Rows.Count);

    /// <summary>
    /// Drop the row at <paramref name="index"/>. The last row cannot be
    /// removed (the table always prices the project), and removing the
    /// active row keeps the sheet on a still-existing row.
    /// </summary>
    public ConcreteRateTable WithRowRemoved(int index)
    {
        // A single row is never removed, and the index is not checked in that case, so any index
        // returns the same table.
        if (Rows.Count == 1)
            return this;

        var rows = Rows.RemoveAt(index);
        // Keeps the active row pointing at the same concrete. With 4 rows and active 2: removing 0
        // gives 1, removing 3 keeps 2, and removing 2 gives min(2, 2) = 2, the row that followed.
        // Removing an active last row at 3 gives min(3, 2) = 2, the one before it.
        var active =
            ActiveIndex < index ? ActiveIndex :
            ActiveIndex > index ? ActiveIndex - 1 :
            Math.Min(index, rows.Count - 1);

        // Rows and ActiveIndex change in one step so that validation never sees one updated
        // without the other.
        return (this with { Rows = rows, ActiveIndex = active }).Validated();
    }

    /// <summary>
    /// The index of the row naming the <em>same concrete</em> as
    /// <paramref name="row"/>, or <c>-1</c> when no row names it.
    /// </summary>
    public int IndexOfSameConcreteAs(ConcreteRateRow row) =>
        Rows.FindIndex(r => r.NamesTheSameConcreteAs(row));

    /// <summary>
    /// Add <paramref name="row"/> and make it active - or, when its concrete
    /// is already on the list, <b>make that row active instead</b>, so the
    /// same concrete never sits on the list twice.
    /// </summary>
    public ConcreteRateTable WithActiveConcrete(ConcreteRateRow row)
    {
        var index = IndexOfSameConcreteAs(row);

        // Rows.Count here is read before the add, so it is the index the appended row lands on.
        if (index < 0)
            return WithRowAdded(row).WithActive(Rows.Count);

        // An existing match is only selected; its own price and flag are left as they are.
        return WithActive(index);
    }

    /// <summary>
    /// As <see cref="WithActiveConcrete"/>, with the newly active row
    /// carrying the price and flag of the row that was active before.
    /// </summary>
    public ConcreteRateTable WithActiveConcreteKeepingPrice(ConcreteRateRow row)
    {
        var switched = WithActiveConcrete(row);
        // The right-hand Active belongs to this table, the one before the switch; switched.Active
        // is the newly selected row.
        var next = switched.Active with
        {
            PricePerM3 = Active.PricePerM3,
            PriceIsIndicative = Active.PriceIsIndicative
        };

        // The copied price and flag come from a table that already passed validation, so the flag
        // invariant carries over.
        return switched.WithRow(switched.ActiveIndex, next);
    }

    /// <summary>
    /// An edit to the project's concrete. When it edits the active row in
    /// place (see <see cref="EditsTheActiveRowInPlace"/>), the edited row
    /// replaces the active one and keeps its price and flag; otherwise it
    /// goes through <see cref="WithActiveConcrete"/>.
    /// </summary>
    public ConcreteRateTable WithActiveConcreteEdited(ConcreteRateRow row)
    {
        // Only an engineer's row replacing an engineer's row edits in place; every other pairing
        // adds a row or switches to one.
        if (!EditsTheActiveRowInPlace(row))
            return WithActiveConcrete(row);

        var retained = ActiveIndex;
        // The incoming row's own price and flag are discarded in favour of the active row's.
        var next = row with
        {
            PricePerM3 = Active.PricePerM3,
            PriceIsIndicative = Active.PriceIsIndicative
        };

        return WithRow(retained, next);
    }

    /// <summary>
    /// Whether <paramref name="row"/> edits the <b>active row in place</b> -
    /// as opposed to adding or switching: both it and the active row are
    /// engineer's rows.
    /// </summary>
    public bool EditsTheActiveRowInPlace(ConcreteRateRow row) =>
        Active is ConcreteRateRow.Engineer && row is ConcreteRateRow.Engineer;

    /// <summary>
    /// Rows are hashed one by one because ImmutableList does not hash by content. Row order and the
    /// active index both change the result.
    /// </summary>
    public int ComputeHash()
    {
        var hash = new HashCode();
        hash.Add(ActiveIndex);

        foreach (var row in Rows)
            hash.Add(row);

        return hash.ToHashCode();
    }
}
