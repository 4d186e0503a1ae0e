using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;

using UnitsNet;

namespace BeamEC2.Core.Eurocode;

/// <summary>
///   One region along the span, with the length and the rule used to derive it.
/// </summary>
public sealed record FlangeSpanRegion(Length L0, string Rule, string Numbers, Length X0, Length X1);

public static class EffectiveFlange
{
  public static FlangeSpanRegion? Governing(IReadOnlyList<Span> spans)
  {
    // An empty span list has no region at all.
    if (spans.Count == 0) return null;

    // Every span region and every support region is a candidate: each span's left support, plus
    // the last span's right support, so each support is tried once when spans are listed in order.
    // Null candidates from hinged or free supports drop out, and the shortest l0 governs. MinBy
    // keeps the first of equal lengths, so spans win ties over supports.
    var candidates =
      Enumerable.Range(0, spans.Count)
                .Select(i => SpanLength(spans, i))
                .Concat(spans.Select(s => SupportLength(spans, s.LeftSupport)))
                .Append(SupportLength(spans, spans[^1].RightSupport))
                .Where(r => r is not null)
                .Cast<FlangeSpanRegion>()
                .ToList();

    return candidates.Count == 0
      ? null
      : candidates.MinBy(r => r.L0);
  }

  /// <summary>
  ///   Effective flange width according to Eurocode 2. The effective width b_eff,i is calculated for each side of the web.
  ///   b_eff = min ( b_w + Sum b_eff,i ; b )
  ///   b_i = (b − b_w) / 2
  ///   b_eff,i = min ( 0.2 b_i + 0.1 l_0 ; 0.2 l_0 ; b_i )
  ///
  ///   The calculation report shows the chain end to end: first the governing span length l<sub>0</sub>, then
  ///   half of b<sub>i</sub>, then the effective width for one side, and finally the total for the section.
  /// </summary>
  /// <param name="section">TSection area</param>
  /// <param name="region">symmetry region to calculate the effective flange width</param>
  /// <returns>bEff</returns>
  public static Calculation<Length> Width(TSection section, FlangeSpanRegion region)
  {
    var b_f = section.FlangeWidth;
    var b_w = section.WebWidth;
    
    var l0 = Calculation<Length>.Success(value: region.L0,
                                         symbol: "l" + StringMixins.Sub("0"),
                                         symbolicExpression: region.Rule,
                                         numericExpression: region.Numbers,
                                         resFormat: x => x.ToUnitValue());

    // b_i is half of b - b_w, so this assumes a symmetric flange.
    var bi = Calculation<Length>.Success(value: .5 * (b_f - b_w),
                                         symbol: "b" + StringMixins.Sub("i"),
                                         symbolicExpression: @"\frac{ b - b" + StringMixins.Sub("w") + " }{ 2 }",
                                         numericExpression: @$"\frac{{ {Mm(b_f)} - {Mm(b_w)} }}{{ 2 }}",
                                         resFormat: x => x.ToUnitValue());

    // The three limits for one flange side; for b_i = 400, l0 = 4200 they are 500, 840 and 400, so
    // b_eff,i = 400.
    Length[] beffCandidates = [.2 * bi.Result + .1 * l0.Result, .2 * l0.Result, bi.Result];

    var beffi = Calculation<Length>.Success(
             value: beffCandidates.Min(),
             symbol: "b" + StringMixins.Sub("eff,i"),
             symbolicExpression: @$"\mathrm{{min}}\left( 0.2 \cdot {bi.Symbol} + 0.1 \cdot {l0.Symbol} ;\; 0.2 \cdot {l0.Symbol} ;\; {bi.Symbol} \right)",
             numericExpression: @$"\mathrm{{min}}\left( {Mm(beffCandidates[0])} ;\; {Mm(beffCandidates[1])} ;\; {Mm(beffCandidates[2])} \right)",
             resFormat: x => x.ToUnitValue(),
             l0.LatexEquationLines, bi.LatexEquationLines);

    // Both sides are taken as equal because b_i is half the total overhang. The total is then
    // capped at the real flange width b.
    Length b = b_w + 2.0 * beffi.Result;
    return Calculation<Length>
      .Success(new[] { b, b_f }.Min(),
               symbol: "b" + StringMixins.Sub("eff"),
               symbolicExpression: @$"\mathrm{{min}}\left( b{StringMixins.Sub("w")} + 2 \cdot {beffi.Symbol} ;\; b \right)",
               numericExpression: @$"\mathrm{{min}}\left( {Mm(b_w)} + 2 \cdot {Mm(beffi.Result)} ;\; {Mm(b_f)} \right)",
               resFormat: x => x.ToUnitValue(),
               beffi.LatexEquationLines);
  }

  /// <summary>
  /// <see cref="SpanLength">Span length</see> that taking under considerations continuty of the connected supports.
  /// </summary>
  /// <param name="spans">Span list</param>
  /// <param name="i">Span index</param>
  /// <returns>region with length and symmetry.</returns>
  public static FlangeSpanRegion? SpanLength(IReadOnlyList<Span> spans, int i)
  {
    var l = spans[i].Length;
    var name = i + 1; //1-based span number

    if (IsCantilever(spans, i))
    {
      // A cantilever takes its neighbour: the right neighbour at the left end, the left neighbour
      // at the right end. For a 2000 mm cantilever next to a 6000 mm span, l0 = 0.15·6000 + 2000 =
      // 2900 mm, measured from the free end inwards.
      var adjacent = i == 0 ? 1 : i - 1;
      if (adjacent >= spans.Count) return null;
      var lAdjacent = spans[adjacent].Length;
      var len = 0.15 * lAdjacent + l;
      return new FlangeSpanRegion(len,
                                  "0.15 \\cdot " + L(adjacent + 1) + " + " + L(name),
                                  "0.15 \\cdot " + Mm(lAdjacent) + " + " + Mm(l),
                                  i == 0 ? spans[i].X0 : spans[i].X1 - len, i == 0 ? spans[i].X0 + len : spans[i].X1);
    }

    var leftContinuous = IsLeftEndContinuous(spans, i);
    var rightContinuous = IsRightEndContinuous(spans, i);

    // Continuity shortens l0: both ends 0.7·l, one end 0.85·l, neither the full l. A span with a
    // continuous left end starts its region 0.15·l in from X0; for l = 6000 mm with both ends
    // continuous that gives l0 = 4200 mm over X0+900 to X0+5100.
    var (factor, x) = (leftContinuous, rightContinuous) switch
    {
      (true, true)  => (0.7, spans[i].X0 + .15 * l),
      (true, false) => (0.85, spans[i].X0 + .15 * l),
      (false, true) => (0.85, spans[i].X0),
      _             => (1.0, spans[i].X0)
    };

    return new FlangeSpanRegion(factor * l,
                                factor < 1.0        ? Factor(factor) + " \\cdot " + L(name) : L(name),
                                factor < 1.0        ? Factor(factor) + " \\cdot " + Mm(l)   : Mm(l),
                                x, x + factor * l);
  }

  /// <summary>
  /// <see cref="SupportLength">Support length</see> that taking under considerations continuty of the connected supports.
  /// </summary>
  /// <param name="spans">Span list.</param>
  /// <param name="support">Support span.</param>
  /// <returns>region with length and symmetry.</returns>
  public static FlangeSpanRegion? SupportLength(IReadOnlyList<Span> spans, Support support)
  {
    // A hinged or free end has no hogging at all: nothing to widen.
    if (support.SupportType is SupportType.Hinge or SupportType.Free)
      return null;

    // Where does this joint sit along the beam?
    var r = spans.IndexOf(s => s.RightSupport.Id == support.Id);
    var l = spans.IndexOf(s => s.LeftSupport.Id == support.Id);

    // A span on each side meets it: each such span contributes 0.15·l.
    if (r >= 0 && l >= 0)
    {
      if (IsCantilever(spans, r))
        return SpanLength(spans, r);
      if (IsCantilever(spans, l))
        return SpanLength(spans, l);
      var wl = spans[r].Length;
      var wr = spans[l].Length;
      return new FlangeSpanRegion(0.15 * (wl + wr),
                                  $"0.15 \\cdot \\left( {L(r + 1)} + {L(l + 1)} \\right)",
                                  $"0.15 \\cdot \\left( {Mm(wl)} + {Mm(wr)} \\right)",
                                  support.X - 0.15 * wl, support.X + 0.15 * wr);
    }

    if (support.SupportType == SupportType.Fixed)
    {
      // A fixed end with a span on one side only counts 0.15 of that span, laid out on the span's
      // side of the support.
      if (r >= 0 || l >= 0)
      {
        var index = r >= 0 ? r : l;
        var wi = spans[index].Length;
        return new FlangeSpanRegion(0.15 * wi,
                                    "0.15 \\cdot " + L(index + 1), "0.15 \\cdot " + Mm(wi),
                                    r >= 0 ? support.X - 0.15 * wi : support.X,
                                    r >= 0 ? support.X : support.X + 0.15 * wi);
      }
    }

    // Otherwise no support region is taken into account.
    return null;
  }

  public static bool IsCantilever(IReadOnlyList<Span> spans, int i)
    => (i == 0 && spans[i].LeftSupport.SupportType == SupportType.Free)
    || (i == spans.Count - 1 && spans[i].RightSupport.SupportType == SupportType.Free);

  /// <summary>
  /// At a beam end only a fixed support counts as continuous; at an inner joint anything but a
  /// hinge does.
  /// </summary>
  private static bool IsLeftEndContinuous(IReadOnlyList<Span> spans, int i) => i <= 0 ? spans[i].LeftSupport.SupportType == SupportType.Fixed : spans[i].LeftSupport.SupportType != SupportType.Hinge;

  private static bool IsRightEndContinuous(IReadOnlyList<Span> spans, int i) => i >= spans.Count - 1 ? spans[i].RightSupport.SupportType == SupportType.Fixed : spans[i].RightSupport.SupportType != SupportType.Hinge;

  /// <summary>
  /// Returns the first match only, or -1 when none matches.
  /// </summary>
  private static int IndexOf(this IReadOnlyList<Span> spans, Func<Span, bool> pred)
  {
    for (var i = 0; i < spans.Count; ++i)
      if (pred(spans[i]))
        return i;
    return -1;
  }

  private static string L(int n) => "l" + StringMixins.Sub(n.ToString());

  private static string Mm(UnitsNet.Length l) => l.Millimeters.ToUnitValue(0, 0, "").ToLaTeX(false);

  private static string Factor(double factor) => factor.ToUnitValue(2, 0, "").ToLaTeX(false);
}
