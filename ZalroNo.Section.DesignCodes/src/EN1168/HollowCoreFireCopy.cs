using System.Globalization;

namespace ZalroNo.Section.DesignCodes.EN1168;

/// <summary>
/// The prose of the hollow core's fire path that more than one site writes.
/// </summary>
public static class HollowCoreFireCopy
{
  // ========================================== ▸ Checks ◂ ===========================================
  /// <summary>The note that Table G.1 has no REI 30 column.</summary>
  public const string NoRei30Column =
    "Table G.1 has no REI 30 column.";

  // ========================================== ▸ Notes ◂ ===========================================
  /// <summary>The label for the concrete area that Table G.1 is based on.</summary>
  public const string ConcreteAreaBasis =
    "Concrete area Table G.1 is based on";

  // ========================================== ▸ Statements ◂ ===========================================
  /// <summary>The statement that Table G.1 applies.</summary>
  public const string TableG1Applies =
    "Table G.1 applies";

  /// <summary>The statement that Table G.1 does not apply.</summary>
  public const string TableG1DoesNotApply =
    "Table G.1 does not apply";

  // ========================================== ▸ Steps ◂ ===========================================
  /// <summary>A Table G.2 entry read between its two columns.</summary>
  public const string Interpolated =
    "Linear between two columns of Table G.2 (EN 1992-1-2 §5.2(12)).";

  // ========================================== ▸ Premise ◂ ===========================================
  /// <summary>The premise of the moment ratio under the unchanged lever arm in G.1.2's strand reading.</summary>
  public const string MomentRatioPremise =
    $"$M_{{Ed,fi}}/M_{{Rd}}$ stands for $(E_{{d,fi}}/E_d)\\cdot(A_{{p,req}}/A_{{p,prov}})$, "
    + "equal under the unchanged internal lever arm EN 1168 G.1.2 takes in fire.";

  // ========================================== ▸ Notation ◂ ===========================================
  /// <summary>The strand noun the wordings carry.</summary>
  public const string Strand = "strand";

  /// <summary>The ordinary-reinforcement noun the wordings carry.</summary>
  public const string Bar = "bar";

  // ========================================== ▸ Statements ◂ ===========================================
  /// <summary>Why the fire torque demand leaves <c>V_ETd</c> unreduced.</summary>
  public const string TorqueAfterR =
    "r reduces $V_{Rd,c}$ only; the torque's $V_{ETd}$ is subtracted unreduced (EN 1168 §4.3.3.2.2.4).";

  /// <summary>The note that the levels above <c>a₅₀</c> are read at <c>a₅₀</c>.</summary>
  public static string ReadAtA50(
    int strandCount, IEnumerable<double> a_mm, string noun = HollowCoreFireCopy.Strand)
  {
    // Depths are rounded to 0.1 mm before Distinct, so 45.04 and 45.0 print once as "45.0". The
    // invariant culture keeps the decimal point whatever the locale.
    var rows = a_mm
      .Select(a => Math.Round(a, 1))
      .Distinct()
      .Order()
      .Select(a => a.ToString("0.0", CultureInfo.InvariantCulture))
      .ToList();
    // One depth prints alone, two as "45.0 and 50.0", three as "40.0, 45.0 and 50.0".
    var rowList = rows.Count == 1
      ? rows[0]
      : string.Join(", ", rows[..^1]) + " and " + rows[^1];

    // The verb follows strandCount, not the number of distinct depths. Two strands both at 55.0 mm
    // read "strands at 55.0 mm lie". The plural just adds "s" to the noun.
    return strandCount == 1
      ? $"The {noun} at {rowList} mm lies above $a_{{50\\%}}$, "
        + $"so it is read at $a_{{50\\%}}$ (EN 1168 G.1.2)."
      : $"The {noun}s at {rowList} mm lie above $a_{{50\\%}}$, "
        + $"so they are read at $a_{{50\\%}}$ (EN 1168 G.1.2).";
  }
}
