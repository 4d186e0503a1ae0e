namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// Wording for which sign of an action effect is unfavourable against which ultimate
/// limit state load combination, shared between the envelope combination grid's own
/// caption and the load case's editable axis-convention caption.
/// </summary>
public static class SignConventionCopy
{
    /// <summary>
    /// <paramref name="horizontalMoment"/> and <paramref name="verticalMoment"/> name the two
    /// bending moments; each shear is paired with the moment about the other axis.
    /// </summary>
    public static string Caption(
        string horizontalMoment,
        string verticalMoment,
        string horizontalShear,
        string verticalShear) =>
        $"Tension positive. +{horizontalMoment}: bottom face in tension (sagging). +{verticalMoment}: left face in tension. {verticalShear} acts with {horizontalMoment}, {horizontalShear} with {verticalMoment}.";
}
