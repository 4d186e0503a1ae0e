using UnitsNet;

namespace BeamEC2.Core.Domain.Loads;

public partial class PointLoad
{
    /// <summary>
    /// Full constructor behind the public one and UpdateWith; a null created time becomes now.
    /// </summary>
    private PointLoad(Guid id, Force amplitude, Length xGlobal, LoadCoordinates loadCoordinates, bool isInactivated, DateTime? created)
        : base(id, xGlobal, loadCoordinates, isInactivated, created ?? DateTime.Now)
    {
        Amplitude = amplitude;
    }
}
