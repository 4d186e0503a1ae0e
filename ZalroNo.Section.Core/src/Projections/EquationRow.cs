using System.Linq;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// A combination-equation row: its key, its disclosure, its selection
/// state and its force range, identified by its <see cref="EquationKey"/>.
/// </summary>
public sealed record EquationRow
{
    /// <summary>
    /// Id, DeclarationOrder and IsSwitchable are all derived from this key, so changing it changes
    /// the row's GUID and its position.
    /// </summary>
    public required CombinationEquationKey EquationKey { get; init; }

    public required string Name { get; init; }

    /// <summary>
    /// The row's limit state.
    /// </summary>
    public required LimitState LimitState { get; init; }

    public required EquationDisclosure Disclosure { get; init; }

    /// <summary>
    /// For fire equations IsSwitchable is false, so this value is not meant to be switched for
    /// them.
    /// </summary>
    public required bool IsSelected { get; init; }

    /// <summary>
    /// Whether <see cref="IsSelected"/> may be changed. <c>false</c> for fire
    /// equations.
    /// </summary>
    public bool IsSwitchable => !State.CombinationEquations.IsFire(this.EquationKey);

    public required int CombinationCount { get; init; }

    public required NothingToCombine NothingToCombine { get; init; }

    /// <summary>
    /// Not required, and null when no constituent combination carries a range, since
    /// EquationForceRange.Over returns null then.
    /// </summary>
    public EquationForceRange Range { get; init; }

    /// <summary>
    /// The row's position in the declaration order of
    /// <see cref="State.CombinationEquations.All"/>.
    /// </summary>
    public int DeclarationOrder => State.CombinationEquations.All.IndexOf(this.EquationKey);

    /// <summary>
    /// The row's deterministic identifier: a GUID derived from the rendered
    /// identity string of the <see cref="EquationKey"/>.
    /// </summary>
    public System.Guid Id =>
        State.IdentityKeys.ToGuid("equation|" + State.IdentityKeys.Render(this.EquationKey));
}
