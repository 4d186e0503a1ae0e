using System.Globalization;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
///   A moment at which the prestressing force of a combination acts: at a stage of a given
///   age in days, or once every loss is spent. The moment decides the sub-symbol the force
///   and the tendon stress are named by: t at a stage, infinity after all losses.
/// </summary>
public abstract record PrestressInstant
{
    /// <summary>
    /// The private constructor means only the two nested records can derive, so the switches on
    /// Force and TendonStress cover every instance.
    /// </summary>
    private PrestressInstant()
    {
    }

    /// <summary>
    ///   A moment of the loss history at a given age, optionally the start of a named stage.
    /// </summary>
    /// <param name="Age_days">
    ///   The instant's age, in days.
    /// </param>
    public sealed record AtStage(double Age_days) : PrestressInstant
    {
        /// <summary>
        /// Stage is only set through its init accessor. Object-initialiser syntax in Of fills it
        /// after construction.
        /// </summary>
        private string? fid;
        /// <summary>
        /// The primary-constructor parameter seeds this field. The explicit Age_days property below
        /// replaces the positional one the record would otherwise generate.
        /// </summary>
        private double fic = Age_days;

        public double Age_days
        {
            get => fic;
            init => fic = value;
        }

        /// <summary>
        ///   The stage whose start the moment marks, if any.
        /// </summary>
        public string? Stage
        {
            get => fid;
            init => fid = value;
        }

        /// <summary>
        /// Invariant culture keeps the day number's decimal point fixed whatever the host culture.
        /// "g" drops trailing zeros, e.g. 28 gives "on day 28" and 7.5 gives "day 7.5".
        /// </summary>
        public string When => Stage is null
            ? string.Create(CultureInfo.InvariantCulture, $"on day {Age_days:g}")
            : string.Create(CultureInfo.InvariantCulture, $"at the start of {Stage}, day {Age_days:g}");
    }

    /// <summary>
    ///   The moment every loss is spent: the infinite-time limit of the loss history.
    /// </summary>
    public sealed record AfterAllLosses() : PrestressInstant;

    /// <summary>
    ///   The force symbol for the instant: <c>P_{m,t}</c> at a stage, <c>P_{m,∞}</c> once its
    ///   losses are all spent.
    /// </summary>
    public SymbolDef Force => this switch
    {
        AtStage => "P_{m,t}",
        AfterAllLosses => "P_{m,\\infty}",
    };

    /// <summary>
    ///   The tendon stress the same instant names: <c>σ_{pm,t}</c> at a stage, and
    ///   <c>σ_{pm,∞}</c> once its losses are all spent.
    /// </summary>
    public SymbolDef TendonStress => this switch
    {
        AtStage => "\\sigma_{\\mathrm{pm},t}",
        AfterAllLosses => "\\sigma_{\\mathrm{pm},\\infty}",
    };

    /// <param name="allLossesSpent">
    ///   Whether every loss is spent at this moment.
    /// </param>
    /// <param name="age_days">
    ///   The instant's age, for a moment <paramref name="allLossesSpent"/> does not spend all.
    /// </param>
    /// <param name="stage">
    ///   The stage whose start the moment marks, if any.
    /// </param>
    public static PrestressInstant Of(bool allLossesSpent, double age_days, string? stage = null)
        => allLossesSpent
            ? new AfterAllLosses()
            : new AtStage(age_days) { Stage = stage };
}
