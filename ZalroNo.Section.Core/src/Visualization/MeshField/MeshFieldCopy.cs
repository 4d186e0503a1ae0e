using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Visualization.MeshField;

/// <summary>
/// The words the mesh field shows, in one place so the shell and any other
/// surface say the same thing about the same state. Each is true of a different
/// condition, which is why they are separate rather than one sentence with the
/// pieces that apply switched in.
/// </summary>
public static class MeshFieldCopy
{
    /// <summary>
    /// Shown when no load case is selected to shade the mesh against.
    /// </summary>
    public const string SelectALoadCase =
        "Select a serviceability load case to shade the mesh by stress or strain";

    /// <summary>
    /// Shown when the selected serviceability load case carries no axial force
    /// or bending moment, so there is nothing for stress or strain to measure.
    /// </summary>
    public const string EnterForces =
        "Enter forces on the selected load case to shade the mesh by stress or strain";

    /// <summary>
    /// Shown when the selected case is an ultimate limit state case, for which
    /// the field is not drawn.
    /// </summary>
    public const string UltimateFieldNotBuilt =
        "Stress and strain contours are not yet available for ultimate limit state "
        + "cases. Select a serviceability case to show them at the service load.";

    /// <summary>
    /// Shown against a cracked section whose load puts no concrete in
    /// compression, so the panel can say the absence is real rather than missing.
    /// </summary>
    public const string NoConcreteInCompression =
        "The whole concrete section is cracked under this load case, so there is no "
        + "concrete stress field to show. The reinforcement carries the full action.";

    /// <summary>
    /// The line that says where the drawn values were taken and what is absent
    /// from them, worded for whether the section is cracked and for whether the
    /// field leaves cracked grout unshaded.
    /// </summary>
    /// <remarks>
    /// A cracked section always gets its own line; the grout flag only changes
    /// the wording of an uncracked one.
    /// </remarks>
    public static string BasisNote(bool isCracked, bool leavesCrackedGroutUnshaded)
        => (isCracked, leavesCrackedGroutUnshaded) switch
        {
            (true, _) =>
                "Cracked section (Stadium II) at the service load. Concrete in tension is "
                + "excluded from the analysis, so it is left unshaded rather than shown at zero.",
            (_, true) =>
                "Uncracked section (Stadium I) at the service load. Duct grout, bonded after "
                + "prestressing, carries only the strain added since, so it can be in tension "
                + "inside compressed concrete; cracked grout carries nothing and is left "
                + "unshaded.",
            _ => "Uncracked section (Stadium I) at the service load.",
        };

    /// <summary>
    /// Why a mesh cannot be shaded against the current load case, for the panel
    /// to show in its place, or <c>null</c> when it can. The cases are distinct
    /// and each is reachable: with nothing selected the first holds, an ultimate
    /// case makes the second hold, and a service case with no demand meets the third.
    /// </summary>
    public static string? WhyNotDrawable(LoadCombinationState? loadCase) => loadCase switch
    {
        null => SelectALoadCase,
        _ when !loadCase.LimitState.IsSls() => UltimateFieldNotBuilt,
        { HasNoAxialOrMomentDemand: true } => EnterForces,
        _ => null,
    };

    /// <summary>
    /// Whether the mesh can be shaded against the current load case, so the
    /// shell's gate and its message cannot drift apart: both ask
    /// <see cref="WhyNotDrawable"/> rather than asking separate questions.
    /// </summary>
    public static bool SupportsShading(LoadCombinationState? loadCase)
        => WhyNotDrawable(loadCase) is null;
}
