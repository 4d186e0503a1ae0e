using ZalroNo.UI.Models;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// A popup to display calculation steps.
/// </summary>
public abstract record class CalcPopup
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so every popup is either a
    /// Derivation or a NotComputable.
    /// </summary>
    private CalcPopup()
    {
    }

    /// <summary>
    /// The content the popup shows.
    /// </summary>
    public abstract PopupContent Content { get; }

    /// <summary>
    /// A popup with no content.
    /// </summary>
    public static CalcPopup Empty { get; } = new Derivation(PopupContent.Empty);

    /// <summary>
    /// A popup showing how a value was derived.
    /// </summary>
    public sealed record class Derivation(PopupContent Content) : CalcPopup
    {
        /// <summary>
        /// The explicit override gives the abstract property its value from the positional
        /// parameter.
        /// </summary>
        public override PopupContent Content { get; } = Content;
    }

    /// <summary>
    /// A popup stating why a value could not be computed.
    /// </summary>
    public sealed record class NotComputable(string Title, string Symbol, string Reference, string Statement) : CalcPopup
    {
        /// <summary>
        /// This is rebuilt on every read. The statement becomes the only step, with no inputs and
        /// an empty conclusion.
        /// </summary>
        public override PopupContent Content =>
            new(Title, Symbol, Reference, "", ImmutableArray<InputParameter>.Empty,
                [new CalculationStep(Statement, "", null, IsFirstSection: true)]);
    }
}
