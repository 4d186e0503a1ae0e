using System;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability
{
    /// <summary>
    /// What the cover is measured to: a bar, a link, a tendon, or nothing at all.
    /// Each case supplies its own wording for titles, symbols and subscripts.
    /// </summary>
    public abstract record CoverPiece
    {
        /// <summary>
        /// The private constructor lets only the nested records derive from CoverPiece, so Bar,
        /// Link, Tendon and None are the only cases, and the throwing arm in Match is not reached
        /// by them. Each case also has a private constructor, so its Instance field is the only
        /// object of that case. These records have no fields, so equality depends only on the case
        /// type. NotTheLinkCage maps a bond to Bar, Tendon or None. Any case without a subscript
        /// returns null from Subscript, so callers must handle null.
        /// </summary>
        private CoverPiece() { }

        /// <summary>bar</summary>
        public sealed record Bar : CoverPiece { private Bar() { } public static readonly Bar Instance = new(); };

        /// <summary>link</summary>
        public sealed record Link : CoverPiece { private Link() { } public static readonly Link Instance = new(); };

        /// <summary>tendon</summary>
        public sealed record Tendon : CoverPiece { private Tendon() { } public static readonly Tendon Instance = new(); };

        /// <summary>none</summary>
        public sealed record None : CoverPiece { private None() { } public static readonly None Instance = new(); };

        /// <summary>Calls the function that belongs to the current case; the others are not run.</summary>
        public T Match<T>(Func<T> bar, Func<T> link, Func<T> tendon, Func<T> none) => this switch
        {
            Bar                 => bar(),
            Link                => link(),
            Tendon              => tendon(),
            None                => none(),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(this),
        };

        /// <summary>
        /// The piece covered for a bond: a bar, a tendon or nothing. A link is never returned.
        /// </summary>
        public static CoverPiece NotTheLinkCage(CoverBond bond) =>
            bond.Match<CoverPiece>(
                _ => Bar.Instance,
                _ => Tendon.Instance,
                _ => None.Instance);

        /// <summary>Title of the provided cover.</summary>
        public string ProvidedCoverTitle => Match(
            bar:    () => "Cover to the bar",
            link:   () => "Cover to the link",
            tendon: () => "Cover to the tendon",
            none:   () => "Provided cover");

        /// <summary>The required-cover counterpart to <see cref="ProvidedCoverTitle"/>.</summary>
        public string RequiredCoverTitle => Match(
            bar:    () => "Required cover to the bar",
            link:   () => "Required cover to the link",
            tendon: () => "Required cover to the tendon",
            none:   () => "Required cover");

        /// <summary>The utilisation header.</summary>
        public string UtilizationTitle => Match(
            bar:    () => "Utilisation of the bar",
            link:   () => "Utilisation of the link",
            tendon: () => "Utilisation of the tendon",
            none:   () => "Utilisation");

        /// <summary>The formula variable: <c>c_bar</c>, <c>c_link</c>, <c>c_p</c>, or plain <c>c</c> when nothing is covered.</summary>
        public string ProvidedCoverSymbol => Match(
            bar:    () => "c_bar",
            link:   () => "c_link",
            tendon: () => "c_p",
            none:   () => "c");

        /// <summary>The formula subscript: <c>bar</c>, <c>link</c> or <c>p</c>, or null when nothing is covered.</summary>
        public string Subscript => Match(
            bar:    () => "bar",
            link:   () => "link",
            tendon: () => "p",
            none:   () => null);
    }
}
