using System.Windows.Input;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// The owner of a table of strand rows: a <see cref="StrandRowViewModel"/> hands each typed edit of its
/// strand to it, by the strand's id, and shows its cover-violation commands.
/// </summary>
public interface IStrandRowEdits
{
    void EditStrandX(Guid id, double value);

    void EditStrandY(Guid id, double value);

    void EditStrandCount(Guid id, int value);

    void EditStrandArea(Guid id, double value);

    void EditStrandInitialStress(Guid id, double value);

    void EditStrandDesiredCover(Guid id, double targetCoverMm);

    void EditStrandDebondedLeft(Guid id, double value);

    void EditStrandDebondedRight(Guid id, double value);

    ICommand FixStrandCoverViolationCommand { get; }

    ICommand IgnoreStrandCoverViolationCommand { get; }
}
