/*
 * Looks up the smallest column width b_min and the axis distance a_tab for a fire duration from
 * the EN 1992-1-2 column tables, and returns each as a traced expression step that carries its
 * reference and explanation. Method A reads fixed cells keyed by duration and μ_fi column, takes
 * one or two columns from the load level, and interpolates linearly in load between two columns.
 * Method B parses the Annex C text rows into a dictionary when the type is initialised. It then
 * brackets ω and λ_fi on their grids, reads every bracketing cell, and takes the widest first
 * width and the largest axis distance. Both methods use CellAt to interpolate in width inside a
 * cell. Both return null where a needed cell is empty, and a read with no axis distance where b
 * falls below b_min.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>Reads column widths and axis distances from EN 1992-1-2: Table 5.2a for Method A, Table
/// 5.2b and Annex C for Method B.</summary>
public static class FireColumnTable
{
    /// <summary>Where Method A is from.</summary>
    public const string MethodAReference = "EN 1992-1-2 Table 5.2a";

    /// <summary>Where Method B is from.</summary>
    public const string MethodBReference = "EN 1992-1-2 Table 5.2b";

    /// <summary>The highest effective load level the tables go to.</summary>
    public const double MaxLoadLevel = 0.7;

    /// <summary>The longest buckling length Method A is written for, in metres.</summary>
    public const double MethodAMaxBucklingLength_m = 3.0;

    /// <summary>The eccentricity ratio e/h Method A allows.</summary>
    public const double MethodAMaxEccentricityRatio = 0.15;

    /// <summary>The steel ratio Method A allows: 4 %.</summary>
    public const double MethodAMaxSteelRatio = 0.04;

    /// <summary>The fewest bars that need a cell of their own; a cell that covers eight covers
    /// more.</summary>
    public const int EightBars = 8;

    /// <summary>The highest eccentricity ratio e/h Method B allows.</summary>
    public const double MethodBMaxEccentricityRatio = 0.25;

    /// <summary>The highest eccentricity Method B allows, in millimetres.</summary>
    public const double MethodBMaxEccentricity_mm = 100.0;

    /// <summary>The highest slenderness Table 5.2b is written for.</summary>
    public const double MethodBMaxSlenderness = 30.0;

    /// <summary>The highest slenderness Annex C is written for.</summary>
    public const double AnnexCMaxSlenderness = 80.0;

    /// <summary>The widest column Annex C tabulates, in millimetres.</summary>
    public const double AnnexCMaxWidth_mm = 600.0;

    /// <summary>The eccentricity ratio of Annex C's low-eccentricity tables.</summary>
    public const double LowEccentricityRatio = 0.025;

    /// <summary>The eccentricity that goes with <see cref="LowEccentricityRatio"/>, in millimetres.</summary>
    public const double LowEccentricity_mm = 10.0;

    /// <summary>The eccentricity ratio of Annex C's high-eccentricity tables.</summary>
    public const double HighEccentricityRatio = 0.5;

    /// <summary>The eccentricity that goes with <see cref="HighEccentricityRatio"/>, in millimetres.</summary>
    public const double HighEccentricity_mm = 200.0;

    /// <summary>
    /// Annex C's n columns, in cell order, so index i of a parsed row is the cell for
    /// LoadLevels[i]. This field must stay above AnnexC, because static initialisers run in text
    /// order and AnnexC's row check reads LoadLevels.Length.
    /// </summary>
    private static readonly double[] LoadLevels = [0.15, 0.3, 0.5, FireColumnTable.MaxLoadLevel];
    /// <summary>
    /// Annex C's λ rows in ascending order. MethodB brackets λ_fi on this grid, and the values are
    /// cast to int to form the AnnexC key, so they must match the row labels exactly.
    /// </summary>
    private static readonly double[] Slendernesses = [30.0, 40.0, 50.0, 60.0, 70.0, 80.0];

    /// <summary>Annex C cells that print a width narrower than the cell at the next lower
    /// slenderness; there the lower-slenderness cell is read as well.</summary>
    private static readonly HashSet<(string Table, int Duration_min, int Slenderness, int Column)>
        LessStrictThanRowBelow =
        [
            ("C.6", 90, 40, 0), // R 90, λ 40, n 0,15
        ];

    /// <summary>The rows of Annex C, Tables C.1 to C.9: duration and slenderness, then one cell per
    /// load level. A cell that is gone is (1).</summary>
    private static Dictionary<string, string[]> AnnexCRows => new()
    {
        ["C.1"] =
        [
            "30 30: 150/25*         150/25*         150/25*         150/25*",
            "30 40: 150/25*         150/25*         150/25*         150/25*",
            "30 50: 150/25*         150/25*         150/25*         200/25*",
            "30 60: 150/25*         150/25*         200/25*         250/25*",
            "30 70: 150/25*         150/25*         250/25*         300/25*",
            "30 80: 150/25*         200/25*         250/30:300/25*  350/25*",
            "60 30: 150/25*         150/25*         200/25*         200/30:250/25*",
            "60 40: 150/25*         150/25*         200/25*         250/25*",
            "60 50: 150/25*         200/25*         250/25*         300/25",
            "60 60: 150/25*         200/40:250/25*  250/40:300/25*  350/30:400/25*",
            "60 70: 200/25*         250/30:300/25*  300/40:350/25*  450/35:550/25*",
            "60 80: 200/30:250/25*  250/40:300/25*  400/30:450/25*  550/60:600/35",
            "90 30: 150/25*         200/25*         200/50:250/25*  250/30:300/25*",
            "90 40: 150/35:200/25*  200/30:250/25*  250/25*         300/25",
            "90 50: 200/25*         250/25*         300/25*         350/50:400/25*",
            "90 60: 200/35:250/25*  250/40:300/25*  350/35:400/25*  450/50:550/25*",
            "90 70: 250/25*         300/35:350/25*  400/45:550/25*  600/40",
            "90 80: 250/30:300/25*  350/35:400/25*  550/40:600/25*  (1)",
            "120 30: 200/25*         250/25*         250/25*         300/45:350/25",
            "120 40: 250/25*         250/25*         300/25*         400/25*",
            "120 50: 250/25*         300/25*         350/50:400/25*  450/50:500/25*",
            "120 60: 250/25*         350/25*         500/25*         550/50",
            "120 70: 250/50:300/25*  400/25*         500/60:550/25*  (1)",
            "120 80: 300/25*         450/40:500/25*  600/45          (1)",
            "180 30: 250/25*         250/25*         350/25*         400/50:450/25*",
            "180 40: 250/25*         300/30:350/25*  400/25*         450/50:500/25*",
            "180 50: 250/50:300/25*  350/50:400/25*  450/40:500/25*  550/60:600/35",
            "180 60: 300/40:350/25*  450/25*         550/40:600/25   (1)",
            "180 70: 350/30:400/25*  500/25*         600/80          (1)",
            "180 80: 400/30:450/25*  550/45:600/25*  (1)             (1)",
        ],
        ["C.2"] =
        [
            "30 30: 150/25*         150/25*         200/30:250/25*  300/30:350/25*",
            "30 40: 150/25*         150/30:200/25*  300/25*         500/40:550/25*",
            "30 50: 150/25          200/40:250/25*  350/40:500/25*  550/25*",
            "30 60: 150/25*         300/25*         550/25*         600/30",
            "30 70: 200/25*         350/40:500/25*  550/30:600/25*  (1)",
            "30 80: 250/25*         550/25*         (1)             (1)",
            "60 30: 150/30:200/25*  200/40:300/25*  300/40:500/25*  500/25*",
            "60 40: 200/30:250/25*  300/35:350/25*  450/50:550/25*  550/40:600/25*",
            "60 50: 200/40:300/25*  350/45:550/25*  550/30:600/30   600/55",
            "60 60: 250/35:400/25*  450/50:550/25*  600/35          (1)",
            "60 70: 300/40:500/25*  550/30:600/25*  600/80          (1)",
            "60 80: 400/40:550/25*  600/30          (1)             (1)",
            "90 30: 200/40:250/25*  300/40:400/25*  500/50:550/25*  550/40:600/25*",
            "90 40: 250/40:350/25*  350/50:550/25*  550/35:600/25*  600/50",
            "90 50: 300/40:500/25*  500/60:550/25*  600/40          (1)",
            "90 60: 300/50:550/25*  550/45:600/25*  (1)             (1)",
            "90 70: 400/50:550/25*  600/45          (1)             (1)",
            "90 80: 500/60:600/25*  (1)             (1)             (1)",
            "120 30: 250/50:350/25*  400/50:550/25*  550/25*         550/60:600/45",
            "120 40: 300/50:500/25*  500/50:550/25*  550/50:600/25   (1)",
            "120 50: 400/50:550/25*  550/50:600/25*  600/60          (1)",
            "120 60: 500/50:550/25*  550/55:600/50   (1)             (1)",
            "120 70: 500/60:600/25*  600/60          (1)             (1)",
            "120 80: 550/50:600/25*  (1)             (1)             (1)",
            "180 30: 400/50:500/25*  500/60:550/25*  550/60:600/30   (1)",
            "180 40: 500/50:550/25*  550/50:600/25*  600/80          (1)",
            "180 50: 550/25*         600/60          (1)             (1)",
            "180 60: 550/50:600/25*  600/80          (1)             (1)",
            "180 70: 600/55          (1)             (1)             (1)",
            "180 80: 600/70          (1)             (1)             (1)",
        ],
        ["C.3"] =
        [
            "30 30: 150/25*         400/40:550/25*  550/25*         (1)",
            "30 40: 200/25*         550/25*         550/35:600/30   (1)",
            "30 50: 250/30:300/25*  550/30:600/25*  (1)             (1)",
            "30 60: 300/40:550/25*  600/50          (1)             (1)",
            "30 70: 400/40:550/25*  (1)             (1)             (1)",
            "30 80: 550/25          (1)             (1)             (1)",
            "60 30: 300/35:500/25*  500/50:550/25*  550/50:600/40   (1)",
            "60 40: 350/40:550/25*  550/40:600/30   (1)             (1)",
            "60 50: 450/50:550/25*  550/50:600/40   (1)             (1)",
            "60 60: 550/30          600/80          (1)             (1)",
            "60 70: 550/35          (1)             (1)             (1)",
            "60 80: 550/40          (1)             (1)             (1)",
            "90 30: 350/50:550/25*  550/45:600/40   600/80          (1)",
            "90 40: 500/60:600/30   550/60:600/50   (1)             (1)",
            "90 50: 550/40          600/80          (1)             (1)",
            "90 60: 550/50:600/45   (1)             (1)             (1)",
            "90 70: 550/60:600/50   (1)             (1)             (1)",
            "90 80: 600/70          (1)             (1)             (1)",
            "120 30: 550/40:600/30   550/50          (1)             (1)",
            "120 40: 550/50:600/45   600/70          (1)             (1)",
            "120 50: 550/55:600/50   (1)             (1)             (1)",
            "120 60: 550/60:600/50   (1)             (1)             (1)",
            "120 70: 600/70          (1)             (1)             (1)",
            "120 80: (1)             (1)             (1)             (1)",
            "180 30: 550/50          600/80          (1)             (1)",
            "180 40: 550/60          (1)             (1)             (1)",
            "180 50: 600/70          (1)             (1)             (1)",
            "180 60: (1)             (1)             (1)             (1)",
            "180 70: (1)             (1)             (1)             (1)",
            "180 80: (1)             (1)             (1)             (1)",
        ],
        ["C.4"] =
        [
            "30 30: 150/25*         150/25*         150/25*         150/25*",
            "30 40: 150/25*         150/25*         150/25*         150/25*",
            "30 50: 150/25*         150/25*         150/25*         200/25*",
            "30 60: 150/25*         150/25*         150/25*         200/30:250/25*",
            "30 70: 150/25*         150/25*         200/25*         250/25*",
            "30 80: 150/25*         150/25*         200/30:250/25*  300/25*",
            "60 30: 150/25*         150/25*         150/30:200/25*  200/35:250/25*",
            "60 40: 150/25*         150/25*         200/25*         250/30:300/25*",
            "60 50: 150/25*         150/35:200/25*  200/40:250/25*  250/40:350/25*",
            "60 60: 150/25*         200/30:250/25*  250/30:300/25*  300/40:450/25",
            "60 70: 150/25*         200/35:250/25*  250/40:350/25*  350/45:600/25",
            "60 80: 150/35:200/25*  250/30:300/25*  300/40:500/25*  450/50:600/35",
            "90 30: 150/25*         150/40:200/25*  200/40:250/25*  250/40:300/25*",
            "90 40: 150/25*         200/35:250/25*  250/30:300/25*  300/40:400/25*",
            "90 50: 150/40:200/25*  200/45:250/25*  250/45:350/25*  350/45:550/25*",
            "90 60: 200/25*         250/35:300/25*  300/45:400/25*  400/50:600/35",
            "90 70: 200/35:250/25*  250/45:350/25*  350/45:600/25*  550/50:600/45",
            "90 80: 200/45:250/25*  250/50:400/25*  400/50:600/35   600/60",
            "120 30: 150/35:200/25*  200/40:250/25*  250/45:300/25*  350/45:500/25*",
            "120 40: 200/25*         250/25*         300/45:350/25*  400/50:550/25*",
            "120 50: 200/40:250/25*  250/45:300/25*  350/45:450/25*  450/50:600/25*",
            "120 60: 200/50:250/25*  300/45:350/25*  400/50:550/25*  500/60:600/35",
            "120 70: 250/35:300/25*  350/45:450/25*  500/50:600/40   600/45",
            "120 80: 250/45:300/25*  400/50:550/25   500/60:600/45   600/60",
            "180 30: 200/45:250/25*  250/35:300/25*  350/45:400/25*  450/45:500/25*",
            "180 40: 250/25*         300/45:350/25*  450/25*         500/55:600/50",
            "180 50: 250/35:300/25*  350/45:400/25*  500/40:550/25   600/65",
            "180 60: 300/40:350/25*  450/25*         500/60:600/55   600/80",
            "180 70: 350/25*         500/40:550/25*  600/65          (1)",
            "180 80: 400/30:450/25*  500/55:600/45   600/80          (1)",
        ],
        ["C.5"] =
        [
            "30 30: 150/25*         150/25*         150/25*         200/30:250/25*",
            "30 40: 150/25*         150/25*         150/25*         300/45:350/25*",
            "30 50: 150/25*         150/25*         200/30:250/25*  350/40:450/25*",
            "30 60: 150/25*         150/25*         250/30:300/25*  500/30:550/25*",
            "30 70: 150/25*         150/35:200/25*  350/30:400/25   550/35:600/30",
            "30 80: 150/25*         200/30:250/25*  400/40:500/25   600/50",
            "60 30: 150/25*         150/35:200/25*  250/35:350/25*  350/40:550/25",
            "60 40: 150/25*         200/30:300/25*  300/35:500/25*  450/50:600/30",
            "60 50: 150/30:200/25*  200/40:350/25*  300/45:550/25*  500/50:600/35",
            "60 60: 150/35:200/25*  250/40:500/25*  400/45:600/30   600/45",
            "60 70: 200/30:300/25*  300/40:500/25*  500/40:600/35   600/80",
            "60 80: 200/35:300/25*  350/40:600/25*  550/55:600/40   (1)",
            "90 30: 150/35:200/25*  200/45:300/25*  300/45:550/25*  500/50:600/40",
            "90 40: 200/35:250/25*  250/45:500/25*  350/50:600/25*  550/50:600/45",
            "90 50: 200/40:300/25*  300/45:550/25*  500/50:600/35   600/55",
            "90 60: 200/50:400/25   350/50:600/25*  550/50:600/45   (1)",
            "90 70: 300/35:500/25*  400/50:600/35   600/50          (1)",
            "90 80: 300/40:600/25*  500/55:600/40   600/80          (1)",
            "120 30: 200/45:300/25*  300/45:550/25*  450/50:600/25*  500/60:600/50",
            "120 40: 200/50:350/25*  350/50:550/25*  500/50:600/40   600/55",
            "120 50: 250/45:450/25*  450/50:600/25*  500/55:550/45   600/80",
            "120 60: 300/50:500/25*  500/45:600/40   550/60:600/60   (1)",
            "120 70: 350/50:550/25*  500/50:550/45   600/75          (1)",
            "120 80: 400/50:600/25*  500/55:550/50   (1)             (1)",
            "180 30: 300/45:450/25*  450/50:600/25*  500/60:600/50   600/75",
            "180 40: 350/50:500/25*  500/50:600/25*  600/60          (1)",
            "180 50: 450/50:500/25*  500/60:600/50   600/70          (1)",
            "180 60: 500/50:600/25*  550/60:600/55   (1)             (1)",
            "180 70: 500/55:600/35   600/65          (1)             (1)",
            "180 80: 500/60:600/55   600/75          (1)             (1)",
        ],
        ["C.6"] =
        [
            "30 30: 150/25*         150/25*         250/35:300/25*  500/40:550/25*",
            "30 40: 150/25*         150/30:200/25*  300/35:450/25*  550/30",
            "30 50: 150/25*         200/30:250/25*  400/40:500/25*  550/50:600/40",
            "30 60: 150/25*         200/35:300/25*  450/50:550/25*  (1)",
            "30 70: 150/25*         250/40:400/25*  500/40:600/30   (1)",
            "30 80: 150/25*         300/40:500/25*  550/50:600/40   (1)",
            "60 30: 150/30:200/25*  200/40:450/25*  450/50:550/30   550/50:600/40",
            "60 40: 150/35:250/25*  250/40:500/25*  500/40:550/35   600/60",
            "60 50: 200/35:300/25*  300/45:550/25*  500/55:550/40   (1)",
            "60 60: 200/40:500/25*  400/40:600/30   550/50:600/45   (1)",
            "60 70: 200/40:550/25*  500/40:550/35   600/60          (1)",
            "60 80: 250/40:600/25*  500/45:600/35   (1)             (1)",
            "90 30: 250/40:450/25*  300/50:500/25*  500/55:600/40   600/80",
            "90 40: 200/50:500/25*  350/50:550/35   550/60:600/50   (1)",
            "90 50: 250/45:550/25*  500/45:550/40   600/60          (1)",
            "90 60: 250/50:550/30   500/50:550/45   600/80          (1)",
            "90 70: 300/50:550/35   550/50:600/45   (1)             (1)",
            "90 80: 350/50:600/35   550/60:600/50   (1)             (1)",
            "120 30: 250/50:550/25*  500/50:550/40   550/50          (1)",
            "120 40: 300/50:600/25*  500/55:550/45   550/60:600/55   (1)",
            "120 50: 400/50:550/35   500/60:600/45   600/80          (1)",
            "120 60: 450/50:600/40   550/50          (1)             (1)",
            "120 70: 500/50:550/45   550/60:600/55   (1)             (1)",
            "120 80: 550/50:600/45   600/70          (1)             (1)",
            "180 30: 500/45:550/30   550/55          600/75          (1)",
            "180 40: 500/50:600/40   550/60          (1)             (1)",
            "180 50: 500/60:550/50   600/70          (1)             (1)",
            "180 60: 550/55          600/75          (1)             (1)",
            "180 70: 550/60          (1)             (1)             (1)",
            "180 80: 600/60          (1)             (1)             (1)",
        ],
        ["C.7"] =
        [
            "30 30: 150/25*         150/25*         150/25*         150/25*",
            "30 40: 150/25*         150/25*         150/25*         150/25*",
            "30 50: 150/25*         150/25*         150/25*         150/30:200/25*",
            "30 60: 150/25*         150/25*         150/25*         200/30:250/25*",
            "30 70: 150/25*         150/25*         150/30:200/25*  250/25*",
            "30 80: 150/25*         150/25*         200/30:250/25*  250/30:300/25*",
            "60 30: 150/25*         150/25*         150/25*         200/40:300/25*",
            "60 40: 150/25*         150/25*         200/30:250/25*  250/35:350/25*",
            "60 50: 150/25*         150/30:200/25*  200/40:250/25*  250/40:350/25*",
            "60 60: 150/25*         150/40:250/25*  250/35:300/25*  300/40:600/25*",
            "60 70: 150/25*         200/35:250/25*  250/40:400/25*  350/40:450/35",
            "60 80: 150/30:200/25*  200/40:300/25*  300/40:550/25*  350/45:450/40",
            "90 30: 150/25*         200/25*         200/40:250/25*  250/45:600/25*",
            "90 40: 150/25*         200/35:250/25*  250/35:350/25*  300/45:600/30",
            "90 50: 150/35:200/25*  200/40:250/25*  250/45:400/25*  350/45:600/35",
            "90 60: 150/40:250/25*  250/55:300/25*  300/45:550/25*  400/50:600/40",
            "90 70: 200/35:250/25*  300/35:350/25*  350/45:600/35   550/50:600/45",
            "90 80: 200/40:250/25*  300/40:500/25   350/50:600/40   550/65:600/55",
            "120 30: 150/40:200/25*  200/45:250/25*  250/40:400/25*  400/40:600/25*",
            "120 40: 200/30:250/25*  250/25*         300/45:400/25*  400/50:600/30",
            "120 50: 200/40:250/25*  250/35:300/25*  350/40:550/25*  550/45:600/40",
            "120 60: 200/45:250/25*  250/45:400/25*  400/50:600/25*  550/60:600/50",
            "120 70: 250/25*         350/35:450/25*  550/40:600/35   600/70",
            "120 80: 250/35:300/25*  350/40:550/25*  550/50:600/45   (1)",
            "180 30: 200/50:250/25*  300/25*         350/45:450/25*  500/50:600/45",
            "180 40: 250/25*         300/45:350/25*  450/45:550/25*  550/60:600/55",
            "180 50: 250/30:300/25*  350/40:450/25*  450/50:600/40   600/70",
            "180 60: 250/40:350/25*  350/50:500/25*  550/55:600/50   600/80",
            "180 70: 300/45:400/25*  450/45:600/35   550/70:600/65   (1)",
            "180 80: 350/40:450/25*  550/50:600/40   600/75          (1)",
        ],
        ["C.8"] =
        [
            "30 30: 150/25*         150/25*         150/25*         200/30:300/25",
            "30 40: 150/25*         150/25*         150/25*         250/30:450/25*",
            "30 50: 150/25*         150/25*         200/25*         300/35:500/25*",
            "30 60: 150/25*         150/25*         200/30:250/25*  400/40:550/25*",
            "30 70: 150/25*         150/25*         250/35:300/25*  500/35:600/30",
            "30 80: 150/25*         150/30:250/25*  300/35:500/25*  500/60:600/35",
            "60 30: 150/25*         150/30:200/25*  200/40:400/25*  300/50:600/30",
            "60 40: 150/25*         150/40:250/25*  250/40:500/25*  400/50:600/35",
            "60 50: 150/25*         200/35:400/25*  300/40:600/25*  500/45:600/40",
            "60 60: 150/30:200/25*  200/40:450/25*  400/40:600/30   550/40:600/40",
            "60 70: 150/35:200/25*  240/40:550/25*  450/45:500/35   600/60",
            "60 80: 200/30:250/25   300/40:550/25   500/50:600/40   600/80",
            "90 30: 200/25*         200/40:300/25*  250/40:550/25*  500/50:600/45",
            "90 40: 200/30:250/25*  200/50:400/25*  300/50:600/35   500/60:600/50",
            "90 50: 200/35:300/25*  250/50:550/25*  400/50:600/40   600/55",
            "90 60: 200/40:400/25   300/45:600/25*  500/50:600/45   600/70",
            "90 70: 200/45:450/25*  300/50:600/35   550/55:600/50   (1)",
            "90 80: 200/50:500/25*  400/50:600/35   600/55          (1)",
            "120 30: 200/40:250/25   250/50:400/25*  450/45:600/30   600/60",
            "120 40: 200/45:300/25*  300/40:500/25*  500/50:600/35   (1)",
            "120 50: 250/40:400/25*  400/40:550/25*  550/50:600/45   (1)",
            "120 60: 250/50:450/25*  400/50:500/35   600/55          (1)",
            "120 70: 300/40:500/25*  500/45:600/35   (1)             (1)",
            "120 80: 300/50:550/25*  500/60:600/40   (1)             (1)",
            "180 30: 300/35:400/25*  450/50:550/25*  500/60:600/45   (1)",
            "180 40: 300/40:450/25*  500/40:600/30   550/65:600/60   (1)",
            "180 50: 400/40:500/25*  500/45:600/35   600/75          (1)",
            "180 60: 400/45:550/25*  500/55:600/45   (1)             (1)",
            "180 70: 400/50:600/30   500/65:600/50   (1)             (1)",
            "180 80: 500/45:600/35   600/70          (1)             (1)",
        ],
        ["C.9"] =
        [
            "30 30: 150/25*         150/25*         200/30:300/25*  500/30:550/25",
            "30 40: 150/25*         150/25*         250/30:450/25*  500/40:600/30",
            "30 50: 150/25*         150/30:200/25*  300/35:500/25*  550/35",
            "30 60: 150/25*         200/30:250/25*  350/40:500/25*  550/50",
            "30 70: 150/25*         200/30:300/25*  450/50:550/25*  (1)",
            "30 80: 150/25*         250/30:350/25*  500/35:600/30   (1)",
            "60 30: 150/25*         200/35:450/25*  350/40:600/30   550/45:600/40",
            "60 40: 150/30:200/25*  200/40:500/25*  450/50:500/35   600/60",
            "60 50: 150/35:250/25*  250/40:550/25*  500/40:600/35   600/80",
            "60 60: 200/30:350/25*  300/40:600/25*  500/50:600/40   (1)",
            "60 70: 250/30:450/25*  350/40:600/30   550/50:600/45   (1)",
            "60 80: 250/55:500/25*  450/40:500/35   600/70          (1)",
            "90 30: 200/35:300/25*  250/50:550/25*  500/50:600/40   600/70",
            "90 40: 200/40:450/25*  300/50:600/30   500/55:600/45   (1)",
            "90 50: 200/45:500/25*  350/50:600/35   550/50          (1)",
            "90 60: 200/50:550/25*  450/50:600/40   600/60          (1)",
            "90 70: 250/45:600/30   500/50:600/45   600/80          (1)",
            "90 80: 250/50:500/35   500/55:600/45   (1)             (1)",
            "120 30: 200/50:450/25*  450/45:600/25*  550/55:600/50   (1)",
            "120 40: 250/50:500/25*  500/40:600/30   600/65          (1)",
            "120 50: 300/40:550/25*  500/50:600/35   (1)             (1)",
            "120 60: 350/45:550/25*  500/60:600/40   (1)             (1)",
            "120 70: 450/40:600/30   550/60:600/50   (1)             (1)",
            "120 80: 450/45:600/30   600/65          (1)             (1)",
            "180 30: 350/45:550/25*  500/45:600/40   600/80          (1)",
            "180 40: 450/45:600/30   500/60:600/45   (1)             (1)",
            "180 50: 450/50:600/35   500/70:600/55   (1)             (1)",
            "180 60: 500/45:600/40   550/70:600/65   (1)             (1)",
            "180 70: 500/50:600/40   600/75          (1)             (1)",
            "180 80: 500/55:600/45   (1)             (1)             (1)",
        ],
    };

    /// <summary>The nine Annex C tables, one cell per grid point, in row order, * dropped. A cell
    /// that is gone is (1).</summary>
    private static readonly IReadOnlyDictionary<(string Table, int Duration_min, int Slenderness),
        Pair[][]> AnnexC = AnnexCRows
        .SelectMany(t => t.Value.Select(row =>
        {
            // The text before the first colon holds the duration and the slenderness, split on a
            // single space. For example, "30 80: ..." gives "30" and "80".
            var cells = row.Split(':', 2)[0].Split(' ');
            // Only the first colon splits the head from the cells, so a two-pair cell such as
            // "250/30:300/25*" stays one space-free token. Splitting on runs of spaces drops the
            // padding between columns.
            var pairs = row.Split(':', 2)[1].Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(ParseCell).ToArray();
            // Each row must have exactly one cell per load level. A malformed row throws while the
            // type is initialised, so the class cannot be used until the text is corrected.
            if (pairs.Length != LoadLevels.Length)
                throw new InvalidOperationException(
                    $"Table {t.Key} row '{row}' has {pairs.Length} cells.");
            // The key is (table, minutes, slenderness). For example, row "60 50" of C.1 becomes
            // ("C.1", 60, 50). Duplicate keys would make ToDictionary throw.
            return ((t.Key, int.Parse(cells[0], CultureInfo.InvariantCulture),
                int.Parse(cells[1], CultureInfo.InvariantCulture)), pairs);
        }))
        .ToDictionary(r => r.Item1, r => r.Item2);

    /// <summary>Annex C's ω grid: 0,1, 0,5 and 1,0.</summary>
    public static IReadOnlyList<double> Omegas { get; } = [0.1, 0.5, 1.0];

    // One cell per μ_fi column.
    private static Pair[] MethodACell(FireDuration duration, int column) => (duration, column) switch
    {
        (FireDuration.Minutes30, 2) => [new(200, 25, false)],
        (FireDuration.Minutes30, 3) => [new(200, 25, false)],
        (FireDuration.Minutes30, 4) => [new(200, 32, false), new(300, 27, false)],
        (FireDuration.Minutes60, 2) => [new(200, 25, false)],
        (FireDuration.Minutes60, 3) => [new(200, 36, false), new(300, 31, false)],
        (FireDuration.Minutes60, 4) => [new(250, 46, false), new(350, 40, false)],
        (FireDuration.Minutes90, 2) => [new(200, 31, false), new(300, 25, false)],
        (FireDuration.Minutes90, 3) => [new(300, 45, false), new(400, 38, false)],
        (FireDuration.Minutes90, 4) => [new(350, 53, false), new(450, 40, true)],
        (FireDuration.Minutes120, 2) => [new(250, 40, false), new(350, 35, false)],
        (FireDuration.Minutes120, 3) => [new(350, 45, true), new(450, 40, true)],
        (FireDuration.Minutes120, 4) => [new(350, 57, true), new(450, 51, true)],
        (FireDuration.Minutes180, 2) => [new(350, 45, true)],
        (FireDuration.Minutes180, 3) => [new(350, 63, true)],
        (FireDuration.Minutes180, 4) => [new(450, 70, true)],
        _ => throw new ArgumentOutOfRangeException(nameof(column), column,
            "Table 5.2a's μ_fi columns are 2 to 4."),
    };

    /// <summary>
    /// The nominal μ_fi of each Table 5.2a column, used only as the ends of the load interpolation
    /// in MethodA. 0.2 and 0.5 match the bounds MethodA uses to choose columns.
    /// </summary>
    private static double MethodALoadLevel(int column) => column switch
    {
        2 => 0.2,
        3 => 0.5,
        4 => MaxLoadLevel,
        _ => throw new ArgumentOutOfRangeException(nameof(column), column,
            "Table 5.2a's μ_fi columns are 2 to 4."),
    };

    /// <summary>Reads the width and the axis distance from Table 5.2a.</summary>
    /// <param name="bars">The number of bars; below 8 the cells that need 8 are left out.</param>
    public static FireColumnTableRead? MethodA(FireDuration duration, Expr mu_fi, Expr b, int bars)
    {
        // μ_fi is evaluated once to pick the columns. The expression itself is kept for the
        // interpolation step, so the trace shows the symbol.
        double load = mu_fi.Evaluate();
        // Only the upper end is checked. Any load at or below 0.2 falls into column 2.
        if (load > MaxLoadLevel)
            throw new ArgumentOutOfRangeException(nameof(mu_fi), load,
                "Table 5.2a stops at 0,7.");

        // The load picks one column on or below a nominal level and two columns between levels.
        // For example, 0.1 gives [2], 0.35 gives [2, 3], exactly 0.5 gives [3], 0.6 gives [3, 4]
        // and 0.7 gives [4]. The 0.5 arm is an exact match, so 0.5000001 reads [3, 4].
        int[] columns = load switch
        {
            <= 0.2 => [2],
            < 0.5 => [2, 3],
            0.5 => [3],
            < MaxLoadLevel => [3, 4],
            _ => [4],
        };
        // With fewer than 8 bars, the pairs that need 8 are removed. For example, R 120 column 3
        // has only 8-bar pairs, so 6 bars leaves it empty.
        var cells = columns.Select(c => (Column: c, Pairs:
            MethodACell(duration, c).Where(p => bars >= EightBars || !p.EightBars).ToArray())).ToList();
        // When any chosen column has no usable pair, no width or axis distance can be read, and
        // the method returns null rather than a partial result.
        if (cells.Any(c => c.Pairs.Length == 0)) return null;

        // b_min is the largest first width over the chosen columns. For example, R 90 at μ_fi 0.6
        // uses columns 3 and 4, whose first widths are 300 and 350, so b_min is 350. This bound
        // also makes every later CellAt call find a pair at or below b.
        var b_min = Expr.Step("b_min",
            new Const(cells.Max(c => c.Pairs[0].B)),
            "Smallest column width for the class", UnitConversion.Millimeters)
            with
        {
            // One column is explained as that column. Two columns are explained as the larger of
            // the pair, in ascending column order.
            EurocodeRef = MethodAReference,
            Explanation = cells.Count == 1
                ? FireColumnTableCopy.Column(cells[0].Column)
                : FireColumnTableCopy.LargerOfColumns(cells[0].Column, cells[1].Column),
        };
        // A width below b_min fails the table. The read keeps b_min for the report, but carries no
        // axis distance and no 8-bar flag.
        if (b.Evaluate() < b_min.Evaluate())
            return new FireColumnTableRead(b_min, null, false);

        // On a nominal load level, or below 0.2, the single cell's axis distance is the result,
        // with no interpolation in load.
        if (cells.Count == 1)
        {
            // CellAt interpolates in width inside the cell. Its flag reports whether the pair or
            // pairs it used need 8 bars.
            var cell = CellAt(cells[0].Pairs, b, "a_tab",
                FireColumnTableCopy.Column(cells[0].Column), MethodAReference);
            // The 8-bar flag comes straight from the one cell that was read.
            return new FireColumnTableRead(b_min, cell.Item1, cell.Item2);
        }

        // Each column is read at the same b first, under its own symbol a_2, a_3 or a_4, so the
        // trace shows both values before they are blended.
        var reads = cells.Select(c => CellAt(c.Pairs, b, $"a_{c.Column}",
            FireColumnTableCopy.Column(c.Column), MethodAReference)).ToList();
        // cells keeps the order of the switch above, so the first column always has the lower load
        // level.
        int below = cells[0].Column, above = cells[1].Column;
        // The load level is interpolated between the two columns' nominal values, 0,2 and 0,5 at
        // 2 and 3 and 0,5 and 0,7 at 3 and 4.
        var loadLo = Expr.Var($"μ_{below}", MethodALoadLevel(below), 1)
            with { Label = "lower tabulated load level" };
        // Example: R 60, μ_fi 0.35, b 300. Column 2 has only 200/25, so it reads 25. Column 3 hits
        // 300/31 exactly, so it reads 31. a_tab is then 25 + 6·(0.35 − 0.2)/(0.5 − 0.2) = 28.
        var loadHi = Expr.Var($"μ_{above}", MethodALoadLevel(above), 1)
            with { Label = "upper tabulated load level" };
        // Linear interpolation in μ_fi between the two column reads. It gives the lower column's
        // value at its nominal load and the upper column's value at its own.
        var a_tab = Expr.Step("a_tab",
            reads[0].Item1 + (reads[1].Item1 - reads[0].Item1) * (mu_fi - loadLo)
                / (loadHi - loadLo), "Axis distance for the class", UnitConversion.Millimeters, 1)
            with
        {
            // The reference adds §5.2(12) because this value is interpolated rather than read
            // straight from the table.
            EurocodeRef = "EN 1992-1-2 Table 5.2a, §5.2(12)",
            Explanation = FireColumnTableCopy.BetweenLoadLevels(below, above),
        };
        // The result needs 8 bars when either column's read used an 8-bar pair.
        return new FireColumnTableRead(b_min, a_tab, reads.Any(r => r.Item2));
    }

    /// <summary>Reads the width and the axis distance from Annex C, as Table 5.2b where a moderately
    /// eccentric column sits at its slenderness.</summary>
    /// <param name="lambda_fi">The effective slenderness λ_fi; Annex C's grid is 30 to 80.</param>
    public static FireColumnTableRead? MethodB(FireDuration duration,
        ColumnEccentricity eccentricity, Expr omega, Expr n, Expr lambda_fi, Expr b)
    {
        // All three inputs are evaluated once. The expressions are kept only for the width check
        // and the cell reads below.
        double omegaValue = omega.Evaluate(), load = n.Evaluate(), slenderness = lambda_fi.Evaluate();
        // ω must lie on the span of Omegas, so Bracket below always finds a neighbour on each
        // side.
        if (omegaValue < Omegas[0] || omegaValue > Omegas[^1]) throw new ArgumentOutOfRangeException(
            nameof(omega), omegaValue, "Annex C covers ω from 0,1 to 1,0.");
        // Only the upper end of n is checked. Low loads fall into the first column through the
        // search below.
        if (load > MaxLoadLevel) throw new ArgumentOutOfRangeException(nameof(n), load,
            "Annex C stops at n = 0,7.");
        // Above 80 there is no row to bracket. Below 30 the next step clamps λ to the first row.
        if (slenderness > AnnexCMaxSlenderness) throw new ArgumentOutOfRangeException(nameof(lambda_fi), slenderness,
            "Annex C stops at λ = 80.");

        // n is rounded up to the first grid level at or above it, with a 1e-9 tolerance. For
        // example, n 0.2 reads column 1 (0.3) and n 0.3 reads column 1. The check above keeps the
        // index at 0 or more.
        int column = Array.FindIndex(LoadLevels, l => load <= l + 1e-9);
        // λ_fi at or below 30 reads only the 30 row. Otherwise the rows around it are read. For
        // example, 45 gives [40, 50] and 60 gives [60].
        var lambdas = slenderness <= Slendernesses[0] ? [Slendernesses[0]] : Bracket(Slendernesses, slenderness);
        // A moderately eccentric column at λ_fi = 30 reads the cells Table 5.2b is taken from.
        bool atMax = eccentricity == ColumnEccentricity.Moderate
                     && lambdas is [var only] && only == MethodBMaxSlenderness;

        // Each entry is one Annex C cell, with the explanation and reference to report. Width and
        // axis distance are read over all of them.
        var cells = new List<(Pair[] Pairs, string Explanation, string Reference)>();
        // Set when any table adds the row below because of LessStrictThanRowBelow. It only
        // switches on the extra sentence in the explanations.
        bool swapped = false;
        // One or two ω grid values. For example, ω 0.3 gives 0.1 and 0.5, so two tables are read
        // for each λ row.
        foreach (double omegaBracket in Bracket(Omegas, omegaValue))
        {
            // Each ω grid index picks a block of three tables. The eccentricity's integer value
            // picks the table inside the block. For example, ω 0.5 is index 1, so with an
            // eccentricity value of 0 the table is C.4.
            string table = $"C.{3 * Omegas.ToList().IndexOf(omegaBracket) + (int)eccentricity + 1}";
            // For each λ row listed in LessStrictThanRowBelow for this table, duration and column,
            // the row 10 lower is also read. Its wider cell then feeds b_min.
            var fromTable = lambdas
                .Where(s => LessStrictThanRowBelow.Contains((table, (int)duration, (int)s, column)))
                .Select(s => s - 10.0).ToList();
            // The flag is sticky across ω values, so one listed cell in either table adds the
            // sentence.
            swapped |= fromTable.Count > 0;
            // Distinct drops a row that is already being read, and Order keeps the cells in
            // ascending λ. For example, λ 45 in C.6 at R 90 and column 0 reads rows 30, 40 and 50.
            foreach (double lambdaRow in fromTable.Concat(lambdas).Distinct().Order())
            {
                // The key needs the integer value of FireDuration to equal the minutes in the row
                // labels. A duration with no rows throws KeyNotFoundException.
                var pairs = AnnexC[(table, (int)duration, (int)lambdaRow)][column];
                // An empty cell, (1), in any bracketing cell means the class is not covered. The
                // whole read is null, even if other cells exist.
                if (pairs is null) return null;
                // At λ 30 and moderate eccentricity, the cell is reported as Table 5.2b's at this
                // ω and n. Otherwise it is reported as the Annex C cell with its row and load
                // level.
                cells.Add(atMax
                    ? (pairs, FireColumnTableCopy.TableBCell(omegaBracket, LoadLevels[column]),
                        MethodBReference)
                    : (pairs, FireColumnTableCopy.AnnexCCell(table, lambdaRow, LoadLevels[column]),
                        $"EN 1992-1-2 Table {table}"));
            }
        }
        // Each distinct reference appears once, in the order the cells were read. For example,
        // reading C.1 and C.4 gives both, joined by a comma.
        var references = string.Join(", ", cells.Select(c => c.Reference).Distinct());
        // Cells are compared by their first, narrowest width. On a tie, MaxBy keeps the first cell
        // read, and its explanation is used.
        var widest = cells.MaxBy(c => c.Pairs[0].B);
        // This fixed sentence describes the one entry in LessStrictThanRowBelow. Adding entries
        // there would need this text to change.
        string swap = swapped
            ? " Table C.6 prints 200/50 at R 90, $\\lambda$ = 40, $n$ = 0.15, narrower than at $\\lambda$ = 30, so the $\\lambda$ = 30 cell is read with it."
            : "";
        // b_min is the largest first width among all bracketing cells. For example, cells starting
        // at 200 and 250 give 250.
        var b_min = Expr.Step("b_min", new Const(widest.Pairs[0].B), "Smallest column width for the class", UnitConversion.Millimeters)
            with
        {
            // A single cell keeps its own explanation. Several cells are explained as the widest
            // of them, which is the cell that set b_min.
            EurocodeRef = references,
            Explanation = (cells.Count == 1 ? widest.Explanation : FireColumnTableCopy.WidestOf(widest.Explanation)) + swap,
        };
        // The same short-circuit as Method A: a width below b_min fails, and the read carries no
        // axis distance.
        if (b.Evaluate() < b_min.Evaluate())
            return new FireColumnTableRead(b_min, null, false);

        // A single cell needs no maximum. Annex C pairs never need 8 bars, so the flag is false.
        if (cells.Count == 1)
            return new FireColumnTableRead(b_min,
                CellAt(cells[0].Pairs, b, "a_tab", cells[0].Explanation, cells[0].Reference).Item1, false);

        // Every cell is read at the same b under a_1, a_2 and so on, in the order the cells were
        // added. The trace then shows each value.
        var reads = cells.Select((c, i) =>
            CellAt(c.Pairs, b, $"a_{i + 1}", c.Explanation, c.Reference).Item1).ToList<Expr>();
        // Aggregate folds Expr.Max over the reads left to right, so a_tab is the largest axis
        // distance among the bracketing cells. No interpolation is done in λ or ω.
        var a_tab = Expr.Step("a_tab", reads.Aggregate(Expr.Max), "Axis distance for the class", UnitConversion.Millimeters, 1)
            with
        {
            // Annex C(2) is added to the reference because this value combines several cells.
            EurocodeRef = references + ", Annex C(2)",
            Explanation = "The largest of the cells that bracket $\\lambda_{fi}$ and $\\omega$." + swap,
        };
        // As with one cell, the 8-bar flag is false, because ParseCell never sets it.
        return new FireColumnTableRead(b_min, a_tab, false);
    }

    // The two grid values the value falls between; the grid value itself where it falls on one.
    private static double[] Bracket(IReadOnlyList<double> grid, double value)
        => grid.Any(g => Math.Abs(g - value) < 1e-9)
            ? [grid.First(g => Math.Abs(g - value) < 1e-9)]
            : [grid.Last(g => g < value), grid.First(g => g > value)];

    /// <summary>
    /// Reads the axis distance at width b from one cell's pairs, which are in ascending width. The
    /// caller must make sure b is at least the first width, or index 0 would read pairs[-1]. Both
    /// callers do this through their b_min check.
    /// </summary>
    private static (StepExpr a, bool EightBars) CellAt(Pair[] pairs, Expr b, [NaturalNotation] string symbol,
        string name, string reference)
    {
        // The width is evaluated for the search. The interpolation step below uses the expression
        // b, so the trace shows it.
        double width = b.Evaluate();
        // index is the first pair wider than b. −1 means b is at or past the widest pair.
        int index = Array.FindIndex(pairs, p => p.B > width);
        // Past the widest pair, or exactly on a tabulated width, the cell is read directly. The ||
        // short-circuits, so pairs[index − 1] is never read with index −1.
        if (index < 0 || width == pairs[index - 1].B)
        {
            // Widths beyond the cell keep the widest pair's axis distance. For example, b 500 in
            // 300/45:400/38 reads 38.
            var cell = index < 0 ? pairs[^1] : pairs[index - 1];
            // The variable's subscript gets the pair's width, so reads of different pairs show
            // different symbols.
            var a = Expr.Var(SymbolDef.Natural(symbol).WithSubscriptSuffix(
                        cell.B.ToString(CultureInfo.InvariantCulture)), cell.A, "mm")
                    with { Label = "tabulated axis distance" };
            // The step carries the caller's explanation and reference unchanged, since the value
            // is a direct read.
            return (Expr.Step(symbol, a, "Axis distance in the cell", UnitConversion.Millimeters) with
            {
                EurocodeRef = reference,
                Explanation = name,
            }, cell.EightBars);
        }

        // b lies strictly between these two pairs. For example, b 350 in 300/45:400/38 gives lower
        // 300/45 and upper 400/38.
        var (lower, upper) = (pairs[index - 1], pairs[index]);
        // The four named variables let the trace print the interpolation with its tabulated
        // values.
        var a1 = Expr.Var("a_1", lower.A, "mm") with { Label = "axis distance at lower width" };
        var a2 = Expr.Var("a_2", upper.A, "mm") with { Label = "axis distance at upper width" };
        var b1 = Expr.Var("b_1", lower.B, "mm") with { Label = "lower tabulated width" };
        var b2 = Expr.Var("b_2", upper.B, "mm") with { Label = "upper tabulated width" };
        // Linear interpolation in width. With 300/45 and 400/38 at b 350, it gives 45 + (38 −
        // 45)·50/100 = 41.5.
        return (Expr.Step(
            symbol, a1 + (a2 - a1) * (b - b1) / (b2 - b1), "Axis distance in the cell", UnitConversion.Millimeters, 1)
            with
        {
            // §5.2(12) is added because the value lies between tabulated widths. The 8-bar flag is
            // set when either pair needs 8 bars.
            EurocodeRef = reference + ", §5.2(12)",
            Explanation = FireColumnTableCopy.BetweenCombinations(name),
        }, lower.EightBars || upper.EightBars);
    }

    /// <summary>
    /// "(1)" becomes null, which MethodB treats as no result. Otherwise each colon-separated
    /// width/axis pair is parsed with '*' trimmed. For example, "250/30:300/25*" gives (250, 30)
    /// and (300, 25), neither needing 8 bars.
    /// </summary>
    private static Pair[]? ParseCell(string cell) => cell == "(1)" ? null
        : [.. cell.Split(':').Select(c => c.TrimEnd('*').Split('/'))
            .Select(p => new Pair(double.Parse(p[0], CultureInfo.InvariantCulture),
                double.Parse(p[1], CultureInfo.InvariantCulture), false))];

    /// <summary>A tabulated width and axis distance; a pair with <c>EightBars</c> holds only for at
    /// least 8 bars.</summary>
    private readonly record struct Pair(double B, double A, bool EightBars);
}
