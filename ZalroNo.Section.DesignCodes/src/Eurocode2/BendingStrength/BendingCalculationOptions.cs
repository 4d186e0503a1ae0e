/*
 * Groups the settings that a Eurocode 2 bending calculation reads into a sealed record, set only
 * at construction or through with-expressions.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

public sealed record BendingCalculationOptions(double WarningThreshold = 0.85, double FailureThreshold = 1)
{
    /// <summary>
    /// Redeclaring both parameters as init properties keeps their defaults of 0.85 and 1 and lets
    /// initialisers override them.
    /// </summary>
    public double WarningThreshold { get; init; } = WarningThreshold;
    public double FailureThreshold { get; init; } = FailureThreshold;
    public UlsLoadPath LoadPath { get; init; }
    public PerMetreUnits Units { get; init; } = PerMetreUnits.Total;
    /// <summary>
    /// Starts empty, so no bar ids are listed unless supplied.
    /// </summary>
    public IReadOnlySet<Guid> BarsInTheLinksBend { get; init; } = new HashSet<Guid>();
    public IEurocode2Version Version { get; init; }
    public SectionAxisLetters AxisLetters { get; init; } = new SectionAxisLetters("y", "z");
    public FinalPrestressLosses? PrestressLosses { get; init; }
    public bool StrandsAtTheirAnchorageCap { get; init; }
}
