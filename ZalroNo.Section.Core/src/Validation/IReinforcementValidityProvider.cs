namespace ZalroNo.Section.Core.Validation;

/// <summary>
/// The placement problems of the current project's reinforcement, and the disks the pieces occupy.
/// </summary>
public interface IReinforcementValidityProvider
{
    /// <summary>The problems each time the project changes.</summary>
    IObservable<IReadOnlyList<GeometryProblem>> Problems { get; }

    /// <summary>The problems of the project as it stands.</summary>
    IReadOnlyList<GeometryProblem> Current { get; }

    /// <summary>The disks the placed pieces occupy.</summary>
    IReadOnlyList<OccupancyDisk> Disks { get; }
}
