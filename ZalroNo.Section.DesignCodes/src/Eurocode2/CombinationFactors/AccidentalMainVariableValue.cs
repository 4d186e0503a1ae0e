namespace ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;

/// <summary>The value the national annex takes for the main accompanying variable action in an accidental combination (EN 1990 6.11b).</summary>
public enum AccidentalMainVariableValue
{
    Frequent,
    QuasiPermanent,
    QuasiPermanentExceptWind
}
