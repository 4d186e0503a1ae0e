using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The two intermediates fig. D.4 numbers after unnumbered depths (➂ and now ➅): the tensile-zone depth and
/// the steel stress. In D.1 ➂ and ➅ are the literal plural where there are two; here there is always only
/// the band the equation is written for, so their name and their subscript say it as well as the prose
/// clause does. An expression is an equality: <c>db2 = 2 · (250 mm − 156.7 mm) = 186.6 mm</c> states
/// nothing, where <c>d_t,bot = 2·(h − x) = 2 · (250 mm − 156.7 mm) = 186.6 mm</c> records what the
/// substitution proved.
/// </summary>
public abstract record BandSymbols {
    /// <summary>
    /// The constructor is private so the cases are declared here, beside the switches in PhiT and
    /// Qualified, which handle only OneBand, AtFace and AtUncrackedLine. A new nested case needs an
    /// arm in both switches, or they throw a SwitchExpressionException for it. H and X check only
    /// for AtUncrackedLine, so they would write a new case with the plain h and x.
    /// </summary>
    private BandSymbols() { }

    /// <summary>
    /// The area is a single band, so no symbol needs telling apart.
    /// </summary>
    public sealed record OneBand : BandSymbols;

    /// <summary>
    /// The area is one of two bands, told apart by the face it sits at.
    /// </summary>
    /// <param name="IsTop">Whether the band is at the top face.</param>
    public sealed record AtFace(bool IsTop) : BandSymbols;

    /// <summary>
    /// The area is measured about the uncracked zero-stress line.
    /// </summary>
    /// <param name="CrackedFrameDepth">The section depth in the cracked frame.</param>
    public sealed record AtUncrackedLine(Length CrackedFrameDepth) : BandSymbols;

    /// <summary>
    /// <c>h_c,eff</c> — fig. D.4 ➌'s effective cover, a projection of its tensile fibre: qualified by
    /// face on <see cref="AtFace"/>, plain on the others.
    /// </summary>
    internal SymbolDef HcEff => Qualified(SymbolDef.Natural("h_c,eff"));

    /// <summary>
    /// <c>h</c> — the section depth this <c>A_ct</c> is being sized for, written <c>h_I</c> when it is
    /// the depth normal to an uncracked line that differs from the cracked frame's depth.
    /// </summary>
    /// <param name="h">The section depth the band is being sized for.</param>
    /// <returns>The five-field contract line for <c>h</c> in millimetres.</returns>
    internal Var H(Length h) => this is not AtUncrackedLine u || LengthPrecision.ShowsAsZero(h - u.CrackedFrameDepth)
        ? Expr.Var("h", h.Millimeters, "mm") with { Label = "section depth" }
        : Expr.Var(SymbolDef.Natural("h").WithSubscriptSuffix("I"), h.Millimeters, "mm") with {
            Label = "depth normal to the uncracked axis",
            Annotation = "Section depth normal to the uncracked zero-stress line."
        };

    /// <summary>
    /// <c>x</c> — the neutral axis depth the area this <c>A_ct</c> is <em>about</em> is <em>to</em>,
    /// qualified with <c>I</c> when that is the uncracked line so that it does not read as the cracked
    /// <c>x</c> of fig. 7.101 — the same qualification <see cref="H(Length)"/> / <c>h_I</c> keeps the
    /// <c>h</c> normal to the axis in. ➂ and ➅ are measured to this and nothing else, whichever
    /// axis <em>this</em> area is about; the default <c>x</c> stays the unnumbered interior depth the
    /// equation then subtracts.
    /// </summary>
    /// <param name="x">The neutral axis depth this <c>A_ct</c> is about.</param>
    /// <returns>The five-field contract line for <c>x</c> in millimetres.</returns>
    internal Var X(Length x) => this is AtUncrackedLine
        ? Expr.Var(SymbolDef.Natural("x").WithSubscriptSuffix("I"), x.Millimeters, "mm") with {
            Label = "uncracked neutral axis depth",
            Annotation = "Depth of the uncracked zero-stress line, which $A_{ct}$ and this band are measured to."
        }
        : Expr.Var("x", x.Millimeters, "mm") with { Label = "neutral axis depth" };

    /// <summary>
    /// <c>d</c> — the longitudinal bar's centroid, which no book qualifies: two longitudinal rows
    /// would both write it, so it is <c>d</c> with <em>this</em> band's in-plane position on it like
    /// every other qualified symbol. On a single band it is written with no subscript at all.
    /// </summary>
    internal SymbolDef D => Qualified(SymbolDef.Natural("d"));

    /// <summary>
    /// <c>φ_t</c> — fig. D.4 ➍'s bar diameter: plain where the area is one band or about the
    /// uncracked line, or <em>this</em> band's own when there are two, its face written the <c>_t</c>
    /// fig. D.1 puts on <c>s_t</c> for the face with <c>x</c> as its depth — <c>φ_t,top</c> on the
    /// <see cref="AtFace"/> area for the top band, <c>φ_t,bot</c> for the bottom. Each band's symbol is
    /// its own: the D.1 ➍ certificate names the top set and stops, so the two ➍s feeding
    /// row ➎'s stress sum are separate symbols, the top's to be worked under a certificate of its own.
    /// </summary>
    internal SymbolDef PhiT => this switch {
        OneBand or AtUncrackedLine => @"\phi_{\mathrm{t}}",
        AtFace { IsTop: true } => @"\phi_{\mathrm{t,top}}",
        AtFace => @"\phi_{\mathrm{t,bot}}"
    };

    /// <summary>
    /// Writes <paramref name="symbol"/> the way this band is told apart anywhere its convention puts two
    /// side by side: plain on one band, <c>_top</c>/<c>_bot</c> by face on two.
    /// </summary>
    /// <param name="symbol">The natural symbol to qualify.</param>
    /// <returns><paramref name="symbol"/> with this band's tag written on it.</returns>
    private SymbolDef Qualified(SymbolDef symbol) => this switch {
        OneBand or AtUncrackedLine => symbol,
        AtFace { IsTop: true } => symbol.WithSubscriptSuffix("top"),
        AtFace => symbol.WithSubscriptSuffix("bot")
    };
}
