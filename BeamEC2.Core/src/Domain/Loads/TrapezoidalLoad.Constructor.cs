using UnitsNet;

namespace BeamEC2.Core.Domain.Loads;

public partial class TrapezoidalLoad
{
    /// <summary>
    /// Full constructor behind the public one and UpdateWith; a null created time becomes now.
    /// </summary>
    private TrapezoidalLoad(Guid id, ForcePerLength amplitudeQ0, ForcePerLength amplitudeQ1, Length x0Global, Length x1Global,
        LoadCoordinates loadCoordinates, bool isInactivated, DateTime? created)
        : base(id, x0Global, x1Global, loadCoordinates, isInactivated, created ?? DateTime.Now)
    {
        AmplitudeQ0 = amplitudeQ0;
        AmplitudeQ1 = amplitudeQ1;
    }
}
