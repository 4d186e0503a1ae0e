namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// Fixed wording of the §5.2 axis-distance notes.
/// </summary>
public static class FireAxisDistanceCopy
{
    /// <summary>Shared lead for the mean axis distance.</summary>
    public const string MeanAxisDistance = "Axis distance of the strands";

    /// <summary>Lead when only the outermost strand governs.</summary>
    public const string LowestStrand = "Axis distance of the lowest strand";

    /// <summary>Shared lead for the mean axis distance of the bars, single layer or several.</summary>
    public const string MeanOfBars = "Axis distance of the bars";

    /// <summary>Lead when only the outermost bar layer governs.</summary>
    public const string LowestBar = "Axis distance of the lowest bar layer";

    /// <summary>Lead when the lowest strand owes an axis distance.</summary>
    public const string LowestStrandOwes = "Axis distance owed by the lowest strand";

    /// <summary>Lead when the lowest bar layer owes an axis distance.</summary>
    public const string LowestBarOwes = "Axis distance owed by the lowest bar layer";

    /// <summary>EN 1992-1-2 §5.2(8): no sagging moment in the fire combination.</summary>
    public const string NoSaggingMoment = "No sagging moment in the fire combination: taken as 700 °C, the top of the range of §5.2(8).";

    /// <summary>§5.2(6): wires and strands take Curve 3.</summary>
    public const string CurveThree = "Curve 3 of Figure 5.1, for wires and strands.";

    /// <summary>§5.2(6): prestressing bars take Curve 2.</summary>
    public const string CurveTwo = "Curve 2 of Figure 5.1, for prestressing bars.";

    /// <summary>§5.2(6): reinforcing bars take Curve 1.</summary>
    public const string CurveOne = "Curve 1 of Figure 5.1, for reinforcing bars.";

    /// <summary>Reading of the two values Curve 1 prints at 500 °C.</summary>
    public const string CurveOneStepAt500 = "Curve 1 prints 0.60 and 0.61 at 500 °C; the lower of the two temperatures is taken.";

    /// <summary>§5.2(7) adjusts only a simply supported member; otherwise the increase of §5.2(5) applies.</summary>
    public const string PrestressIncrementPremise = "§5.2(7) adjusts only a simply supported member, so the fixed increase of §5.2(5) applies.";
}
