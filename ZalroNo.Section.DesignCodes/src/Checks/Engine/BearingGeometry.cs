using Length = UnitsNet.Length;

using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The bearing as a check sees it: its width and span, the member length, and
/// the provided bearing length as an expression.
/// </summary>
public sealed record BearingGeometry(
  Length Width,
  Length Span,
  Length MemberLength,
  Expr Provided)
{
  /// <summary>How the member length is named where the row is printed.</summary>
  public string MemberLengthLabel { get; init; } = "member length";
}

/// <summary>
/// A band of the bearing table: its label, upper bound, minimum bearing in mm
/// and the column used for the support allowances.
/// </summary>
internal sealed record BearingBand(string Label, double UpperBound,
  double Minimum_mm, int Column)
{
  /// <summary>
  /// The allowance for a line support, graded over the bearing's material and
  /// the band's column: steel none in the first two columns and ten after;
  /// reinforced concrete of at least thirty MPa five, ten, fifteen; other
  /// concrete ten, fifteen, twenty-five; brickwork ten, fifteen, and none given
  /// in the last column.
  /// </summary>
  public double? LineSupportAllowance(SupportMaterial material) => material switch
  {
    SupportMaterial.Steel => Column is 0 or 1 ? 0 : 10,
    SupportMaterial.Concrete
    {
      // This arm must stay above the plain Concrete arm: both match reinforced concrete of fck 30
      // or more, and the first match wins, which gives it the lower allowances.
      Reinforcement: ConcreteReinforcement.Reinforced,
      Grade.Fck_MPa: >= 30,
    } => Column switch
    {
      0 => 5,
      1 => 10,
      _ => 15,
    },
    SupportMaterial.Concrete => Column switch
    {
      0 => 10,
      1 => 15,
      _ => 25,
    },
    SupportMaterial.Brickwork => Column switch
    {
      0 => 10,
      1 => 15,
      _ => null,
    },
  };

  /// <summary>Slack for the rounding in an authored bound.</summary>
  public const double BoundRoundoff = 1e-9;

  /// <summary>
  /// Ordered by rising upper bound, with Column equal to the position; the infinite last bound
  /// means any value above 0.4 still finds a band.
  /// </summary>
  public static ImmutableArray<BearingBand> All { get; } = [
    new("≤ 0.15", 0.15, 25, 0),
    new("0.15 to 0.4", 0.4, 30, 1),
    new("> 0.4", double.PositiveInfinity, 40, 2),
  ];
}
