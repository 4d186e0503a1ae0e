  using ZalroNo.Section.DesignCodes.Checks;
  using ZalroNo.Section.DesignCodes.StageSteps;
  using ZalroNo.Section.Member;
  using UnitsNet;

  namespace ZalroNo.Section.Core.PrecastElement;

  /// <summary>
  /// <paramref name="Face"/>: which face the crack starts on;
  /// <paramref name="FirstIn"/>: the stage in which it first appears.
  /// A crack-free position has <c>SectionAt.Solved.Crack = null</c>.
  /// </summary>
  public sealed record SectionCrack(CrackedFace Face, Stage FirstIn);

  /// <summary>
  /// Section stresses at the top and bottom faces;
  /// <paramref name="LowestStrand_MPa"/> is the stress in the lowest strand
  /// and is null for sections without any strand.
  /// </summary>
  public sealed record SectionStresses(double Top_MPa, double Bottom_MPa, double? LowestStrand_MPa);
