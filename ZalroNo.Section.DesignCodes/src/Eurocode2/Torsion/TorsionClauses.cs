namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// The code clauses quoted on a torsion part, grouped by the edition each belongs to. One record per
/// edition keeps every clause citation out of the calculation methods.
/// </summary>
public sealed record TorsionClauses
{
    /// <summary>The clause set EN 1992-1-1:2004 torsion calculations quote.</summary>
    public static TorsionClauses Ec2004 { get; } = new()
    {
        WallThickness = "EC2 6.3.2(1)",
        EnclosedArea = "EC2 6.3.2(1)",
        EnclosedPerimeter = "EC2 6.3.2(3)",
        StiffnessShare = "EC2 6.3.1(4)",
        Cracking = "EC2 6.3.2(5)",
        CrackingUncracked = "EC2 6.3.2",
        CrackingRow = "6.3.2(5)",
        CrushingRow = "6.3.2(4)",
        SubSectionSplit = "EC2 6.3.1(3)",
        CheckRow = "6.3",
        LinksRow = "6.3.2(2)",
        InteractionRow = "6.3.2(4)",
        ChordShare = "EC2 6.3.2(3)",
        CompressionChord = "EC2 6.3.2(3)",
        AvailableChordForceSource = "EC2 6.3.2(3) lets the compression chord's steel be reduced in proportion to the available compressive force but gives no expression for that force, so the EN 1992-1-1:2023 Eq. (8.52) form is adopted."
    };

    /// <summary>The clause set EN 1992-1-1:2023 torsion calculations quote.</summary>
    public static TorsionClauses Ec2023 { get; } = new()
    {
        WallThickness = "EC2 8.3.2(2)",
        EnclosedArea = "EC2 8.3.2(2)",
        EnclosedPerimeter = "EC2 8.3.4(2)",
        StiffnessShare = "EC2 8.3.1(3)",
        Cracking = "EC2 Formula (8.79)",
        CrackingUncracked = "EC2 8.3.2",
        CrackingRow = "8.3.2(2)",
        CrushingRow = "8.3.4(3)",
        SubSectionSplit = "EC2 8.3.1(2)",
        CheckRow = "8.3",
        LinksRow = "8.3.5(2)",
        InteractionRow = "8.3.6",
        ChordShare = "EC2 8.3.4(2)",
        CompressionChord = "EC2 8.3.5(2)",
        AvailableChordForceSource = null
    };

    /// <summary>Reference of the clause giving the effective wall thickness of a hollow section.</summary>
    public required string WallThickness { get; init; }

    /// <summary>Reference of the clause defining the area enclosed by the wall centreline.</summary>
    public required string EnclosedArea { get; init; }

    /// <summary>Reference of the clause defining the perimeter of the area enclosed by the wall centreline.</summary>
    public required string EnclosedPerimeter { get; init; }

    /// <summary>Reference of the clause dividing the torsion between split subsections by stiffness.</summary>
    public required string StiffnessShare { get; init; }

    /// <summary>Reference of the clause deriving the cracking torsion.</summary>
    public required string Cracking { get; init; }

    /// <summary>Reference of the clause with the uncracked-justification condition.</summary>
    public required string CrackingUncracked { get; init; }

    /// <summary>Report rule reference of the cracking torsion test.</summary>
    public required string CrackingRow { get; init; }

    /// <summary>Report rule reference of the concrete crushing torsion test.</summary>
    public required string CrushingRow { get; init; }

    /// <summary>Reference of the clause introducing the torsion split across the subsections.</summary>
    public required string SubSectionSplit { get; init; }

    /// <summary>Report rule reference of the combined design and capacity check.</summary>
    public required string CheckRow { get; init; }

    /// <summary>Report rule reference of the transverse reinforcement tests.</summary>
    public required string LinksRow { get; init; }

    /// <summary>Report rule reference of the shear and torsion interaction.</summary>
    public required string InteractionRow { get; init; }

    /// <summary>Reference of the clause carrying the torsion share onto the chords.</summary>
    public required string ChordShare { get; init; }

    /// <summary>Reference of the clause reducing a chord's steel to the available compressive force.</summary>
    public required string CompressionChord { get; init; }

    /// <summary>
    /// The source the available force of the compression chord comes from, described in the chord-share
    /// row; <see langword="null"/> where the edition defines no such source.
    /// </summary>
    public required string? AvailableChordForceSource { get; init; }
}
