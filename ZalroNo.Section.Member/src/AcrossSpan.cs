using ZalroNo.Section;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// One band of across-spans, from <c>From_m</c> to <c>To_m</c>.
/// </summary>
internal sealed record AcrossSpan(double From_m, double To_m);
