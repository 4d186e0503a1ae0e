using System.Collections.Generic;
using System.Linq;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// <br>
/// The strings EN 1168's hollow core designers show: the row labels
/// and the notes of the web shear tension and spalling checks.
/// One place for them, so a row and the text naming it cannot drift
/// apart.
/// </br>
/// </summary>
public static class HollowCoreEn1168Copy
{
  /// <summary>
  /// The line of the web shear tension row.
  /// </summary>
  public const string WebShearRegion =
    "Resistance of a web region uncracked in flexure. A region " +
    "cracked in flexure is verified instead by EC2 Eq. (6.2) on the " +
    "Shear row (EN 1168 §4.3.3.2.2.1). The calculated resistance is " +
    "confirmed by the producer's full-scale type test (Annex J).";

  /// <summary>
  /// EN 1168 §4.3.3.2.2.1 for the web shear tension strength: a region is
  /// verified at its centroid without the transmission shear stress.
  /// </summary>
  public const string WebShearAtTheCentroid =
    "At the centroid, without the transmission shear stress.";

  /// <summary>
  /// The shear row's line where the web region is cracked in flexure.
  /// </summary>
  public const string WebShearCrackedInBending =
    "Cracked in bending. See the Shear check.";

  /// <summary>
  /// The caveat the calculated shear resistance is printed with: EN 1168
  /// §4.3.3.2.2.1 reduces the resistance for a flexible support, which is
  /// not calculated.
  /// </summary>
  public const string RigidSupportAssumed =
    "The resistance assumes a rigid support. The reduction for a " +
    "flexible support (EN 1168 §4.3.3.2.2.1) is not calculated.";

  /// <summary>The torsion paragraph's own premise (EN 1168 §4.3.3.2.2.4).</summary>
  public const string WebShearTorsionWebsNotSideBySide =
    "The cores do not stand side by side, so the outermost web the " +
    "torque is converted over cannot be identified (EN 1168 " +
    "§4.3.3.2.2.4). Arrange the cores in one row across the width, or " +
    "set T to zero.";

  /// <summary>
  /// The line of the filled cores' sum: Annex F.3.1 permits adding the
  /// fill's resistance to the unfilled unit's.
  /// </summary>
  public const string FilledCoresRegion =
    "Web shear tension of the unfilled unit plus the tensile capacity " +
    "of the fill in the filled cores (EN 1168 Annex F.3), for a web " +
    "region uncracked in flexure. A region cracked in flexure is " +
    "verified by EC2 Eq. (6.2) on the Shear row, which takes no credit " +
    "for the fill. Checked up to h short of the fill's end (Annex F.1). " +
    "The calculated resistance is confirmed by the producer's " +
    "full-scale type test (Annex J).";

  /// <summary>
  /// The label of the web with the given number.
  /// </summary>
  public static string Web(int number) => $"Web {number}";

  /// <summary>
  /// The filled cores' line for a unit with a structural topping.
  /// </summary>
  public const string FilledCoresToppedRegion =
    "Web shear tension of the topped unit (EN 1168 Annex F.2.2) plus " +
    "the tensile capacity of the fill in the filled cores (Annex F.3), " +
    "summed as Annex F.3.1 allows, for a web region uncracked in " +
    "flexure. A region cracked in flexure is verified by EC2 Eq. (6.2) " +
    "on the Shear row, which takes no credit for the fill. Checked up " +
    "to h short of the fill's end (Annex F.1). The calculated " +
    "resistance is confirmed by the producer's full-scale type test " +
    "(Annex J).";

  /// <summary>
  /// Annex F.2.2's stress check, read as a shear.
  /// </summary>
  public const string ToppedResistanceAsAShear =
    "Annex F.2.2's stress check read as a shear: the shear on the unit " +
    "alone, plus the shear the composite section carries until the " +
    "stress at the unit's centroid reaches the web shear tension " +
    "strength.";

  /// <summary>
  /// The sum of the topped unit's and the filled cores' resistances.
  /// </summary>
  public const string ToppedFilledCoresSum =
    "EN 1168 Annex F.3.1: the topped unit's shear tension resistance of " +
    "Annex F.2 plus the filled cores' resistance of Annex F.3.";

  /// <summary>
  /// The premise on the geometry row, where the resistance reads the
  /// narrowest core.
  /// </summary>
  public const string NarrowestCoreRead =
    "The narrowest core, so the credit never counts a wider core than " +
    "the one filled";

  /// <summary>
  /// The line of the web shear tension row where the unit is composite
  /// with its structural topping.
  /// </summary>
  public const string ToppedWebShearRegion =
    "Resistance of a web region uncracked in flexure, the unit verified " +
    "as a composite member with its structural topping. A region " +
    "cracked in flexure is verified instead by EC2 Eq. (6.2) on the " +
    "Shear row, with the depth and strand ratio of Annex F.4. The " +
    "calculated resistance is confirmed by the producer's full-scale " +
    "type test (Annex J).";

  /// <summary>
  /// The warning where Annex F.2.2 takes no torsion term for a unit with a
  /// structural topping: the torque cannot be verified here.
  /// </summary>
  public const string ToppedWebShearTorsion =
    "Annex F.2.2 has no torsion term for a unit with a structural " +
    "topping, so a torque cannot be verified here. Set T to zero, or " +
    "verify the torque on the unit by hand.";

  /// <summary>
  /// Shown when no tensile strength at release is stated, which the
  /// spalling check is run against.
  /// </summary>
  public const string SpallingNeedsReleaseTensileStrength =
    "Spalling is verified against the tensile strength at release from " +
    "tests, and none is stated.";

  /// <summary>
  /// Shown where spalling at release is not checked.
  /// </summary>
  public const string SpallingLeftToTheProducer =
    "Not checked: spalling at release is left to the producer.";

  /// <summary>
  /// The n/a reason where $f_{ct}$ is not stated.
  /// </summary>
  public const string SpallingStrengthNotStated =
    $"$f_{{ct}}$ not stated";

  /// <summary>
  /// Shown where the slab's cores do not stand side by side, so the
  /// individual webs cannot be identified.
  /// </summary>
  public const string SpallingWebsNotSideBySide =
    "The cores do not stand side by side, so the individual webs " +
    "cannot be identified. Spalling may be verified by a " +
    "fracture-mechanics design instead (EN 1168 §4.3.3.2.1 b).";

  /// <summary>
  /// Shown where the strand diameter the transmission length needs is
  /// not stated.
  /// </summary>
  public const string SpallingNeedsStrandDiameter =
    "The transmission length at release needs the strand diameter. " +
    "State it on the Prestressing page.";

  /// <summary>
  /// Shown where no strand sits below the centroid.
  /// </summary>
  public const string SpallingNoWebBelowCentroid =
    "No strand sits below the centroid, where the spalling expression " +
    "applies. Spalling may be verified by a fracture-mechanics design " +
    "instead (EN 1168 §4.3.3.2.1 b).";

  /// <param name="unfilledRow">The row's headline at the unfilled section.</param>
  public static string FillShorterThanTransmission(
    double fill_mm, double transmission_mm, string unfilledRow) =>
    System.FormattableString.Invariant(
      $"The fill runs {fill_mm:0} mm from the slab end, short of the {transmission_mm:0} mm transmission length, so it adds no resistance (EN 1168 Annex F.1). {unfilledRow} checks this section unfilled.");

  /// <summary>
  /// Shown where a torque acts, under which the filled cores add nothing.
  /// </summary>
  public static string FilledCoresUnderTorque(string unfilledRow) =>
    "Annex F.3 gives no resistance under a torque (EN 1168 " +
    "§4.3.3.2.2.4), so the filled cores add none here. " +
    $"{unfilledRow} checks this section unfilled.";

  /// <summary>
  /// Shown where more cores are filled than the unit has.
  /// </summary>
  public static string MoreFilledThanCores(int filled, int cores) =>
    $"{filled} cores are filled, and the unit has {cores} here. Fill at most {cores}.";

  /// <summary>
  /// The detail beside the spalling line: which strands each web took,
  /// which were left out above the centroid, and which webs hold no
  /// strand below it.
  /// </summary>
  public static string SpallingDetailNote(
    IEnumerable<(string web, IReadOnlyList<string> strands)> assignment,
    IReadOnlyList<string> aboveCentroid,
    IReadOnlyList<string> websWithoutBottomStrands)
  {
    // Webs are separated by semicolons because the strands within a web are already comma-joined.
    // For example, ("Web 1", [S1, S2]) and ("Web 2", [S3]) give "Web 1: S1, S2; Web 2: S3". An
    // empty assignment gives empty text.
    string assigned = string.Join("; ", assignment.Select(
      w => w.web + ": " + string.Join(", ", w.strands)));
    // Count is read, so the list must not be null. An empty list adds nothing, and a filled one
    // brings its own full stop.
    string left = aboveCentroid.Count == 0
      ? ""
      : " Left out, above the centroid: " +
        string.Join(", ", aboveCentroid) + ".";
    // The web names are joined as passed, followed by one fixed phrase, as in "Web 3, Web 4 not
    // checked: …". An empty list adds nothing, and a null list throws at Count.
    string bare = websWithoutBottomStrands.Count == 0
      ? ""
      : " " + string.Join(", ", websWithoutBottomStrands) +
        " not checked: no strand below the centroid.";
    // The parts run in a fixed order: the assignment in parentheses, then the left-out strands,
    // then the bare webs, then the alternative. Each optional part carries its own leading space,
    // so an empty part leaves no double space. With nothing assigned, the parentheses print empty
    // as "()".
    return
      "Webs counted from the left, each strand below the centroid in " +
      "the web nearest it (" + assigned + ")." + left + bare +
      " A fracture-mechanics design showing no spalling crack develops " +
      "is the alternative (EN 1168 §4.3.3.2.1 b).";
  }
}
