using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// What the compression zone tab says about itself. Everything the tab prints that differs by
/// stage is here, so the wording cannot drift from the behaviour.
/// </summary>
public static class CompressionZoneCopy
{
    /// <summary>
    /// The doubled backslash is a C# escape, so the printed caption carries a single backslash
    /// before varepsilon.
    /// </summary>
    public const string FailureStateCaption =
        "Compression zone shown at the failure state, with the concrete reaching its ultimate strain $\\varepsilon_{cu}$.";

    public const string ServiceLoadCaption = "Compression zone shown at the current service load.";

    /// <summary>
    /// Wording for the case where CompressionZoneProjection.FromUls returns null.
    /// </summary>
    public const string NoFailureStateInTheLoadsDirection =
        "With N held at the design value, the section has no moment resistance in the direction of the applied moment, so there is no failure state to draw.";

    /// <summary>
    /// Whether the stage is a failure state. Stage III is; Stage I and II are not.
    /// </summary>
    public static bool IsFailureState(AnalysisStage stage) => stage switch
    {
        AnalysisStage.I or AnalysisStage.II => false,
        AnalysisStage.III => true,
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(stage),
    };

    public static string StageLabel(AnalysisStage stage) => stage switch
    {
        AnalysisStage.I => "Stage I",
        AnalysisStage.II => "Stage II",
        AnalysisStage.III => "Stage III",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(stage),
    };

    /// <summary>
    /// The subscript that puts a figure in the stage the cell is in.
    /// </summary>
    public static string Subscript(AnalysisStage stage) => stage switch
    {
        AnalysisStage.I or AnalysisStage.II => string.Empty,
        AnalysisStage.III => "Rd",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(stage),
    };

    public static string StateCaption(AnalysisStage stage) => stage switch
    {
        AnalysisStage.I or AnalysisStage.II => ServiceLoadCaption,
        AnalysisStage.III => FailureStateCaption,
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(stage),
    };
}
