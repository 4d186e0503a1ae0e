using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>평면의 명명 방식 — 이름을 쓰지 않으면 {`Bare`}, 쓰면 축 첨자(`AxisLetter`)로 정의되는 {`Direction`}.</summary>
internal abstract record LinkPlaneNaming
{
    /// <summary>
    /// The private constructor limits the variants to Unnamed and Direction, which the switches in
    /// Of and Described rely on since they have no default arm.
    /// </summary>
    private LinkPlaneNaming() { }

    public sealed record Unnamed : LinkPlaneNaming;

    public sealed record Direction(string AxisLetter) : LinkPlaneNaming
    {
        /// <summary>동반 읽기 문장에 내보내는 전단기호명 — 기호 V 에 축 첨자를 붙인 LaTeX 표기.</summary>
        public string ShearLatex => SymbolDef.Natural("V").WithSubscriptSuffix(AxisLetter).ToLaTeX();
    }

    /// <summary>평면의 **기호** — 축(`AxisLetter`)이 있으면 첨자로 구별하지만 `Bare` 는 기본 기호로 둔다.</summary>
    public SymbolDef Of([NaturalNotation] string symbol)
        => this switch
        {
            Unnamed   => SymbolDef.Natural(symbol),
            Direction { AxisLetter: var a } => SymbolDef.Natural(symbol).WithSubscriptSuffix(a),
        };

    /// <summary>값에 **설명(서술)** 을 붙일 때 — `Bare` 는 설명을 그대로 쓰고, 방향 평면은 설명에 전단기호명을 함께 쓴다.</summary>
    public string Described(string description)
        => this switch
        {
            Unnamed => description,
            Direction { ShearLatex: var s } => DetailingCopy.UnderShear(description, s),
        };

    /// <summary>
    /// A shared Unnamed instance. Records compare by value, so any Unnamed equals Bare.
    /// </summary>
    public static LinkPlaneNaming Bare { get; } = new Unnamed();
}
