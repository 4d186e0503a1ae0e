/*
 * Turns a DesignCheckStatus into UI terms: a badge variant, brush resource keys for three
 * contexts, and a palette colour. Each method is a separate switch expression, and they group the
 * statuses differently. For example, Warning uses the secondary text brush in the status bar but
 * "WarningBrush" in StatusBrushKey.
 */
using System.Windows;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Theming;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Maps a design-check status to badge variants, theme brush resource keys and traffic-light colours.
/// </summary>
public static class DesignCheckBrushHelper
{
    /// <summary>
    /// This switch has no default arm, so a status value not listed here throws
    /// SwitchExpressionException. NotChecked and Incomplete both show as NotRun.
    /// </summary>
    public static BadgeStatus VerdictBadgeStatus(DesignCheckStatus tone) => tone switch
    {
        DesignCheckStatus.Pass => BadgeStatus.Pass,
        DesignCheckStatus.Fail => BadgeStatus.Fail,
        DesignCheckStatus.Warning => BadgeStatus.Warning,
        DesignCheckStatus.NotChecked or DesignCheckStatus.Incomplete => BadgeStatus.NotRun,
        DesignCheckStatus.Informational or DesignCheckStatus.NotApplicable => BadgeStatus.Neutral
    };
    
    /// <summary>
    /// Only Pass and Fail get a coloured key; every other listed status shares the secondary text
    /// brush.
    /// </summary>
    public static string StatusBarUtilizationBrushKey(DesignCheckStatus overall) => overall switch
    {
        DesignCheckStatus.Pass => "SuccessBrush",
        DesignCheckStatus.Fail => "ErrorBrush",
        DesignCheckStatus.Warning or DesignCheckStatus.NotChecked or DesignCheckStatus.Informational
            or DesignCheckStatus.NotApplicable or DesignCheckStatus.Incomplete => "TextFillColorSecondaryBrush"
    };

	/// <summary>
	/// Pass keeps the primary text colour, so only failures stand out.
	/// </summary>
	public static string UtilizationTextBrushKey(DesignCheckStatus status)
	 => status switch
	        {
	            DesignCheckStatus.Pass => "TextFillColorPrimaryBrush",
	            DesignCheckStatus.Fail => "UtilizationFailureBrush",
	            _ => "UtilizationNeutralBrush"
	        };

	    /// <summary>
	    /// Incomplete is coloured like Warning here, but NotRun as a badge.
	    /// </summary>
	    public static string StatusBrushKey(DesignCheckStatus status)
	        => status switch
	        {
	            DesignCheckStatus.Pass => "SuccessBrush",
	            DesignCheckStatus.Fail => "ErrorBrush",
	            DesignCheckStatus.Warning or DesignCheckStatus.Incomplete => "WarningBrush",
	            _ => "UtilizationNeutralBrush"
	        };

	    /// <summary>
	    /// The colour is chosen by status, so the same ratio can come out in different colours.
	    /// </summary>
	    public static System.Windows.Media.Color GetTrafficLightColor(double ratio, DesignCheckStatus status) => status switch
	    {
	        DesignCheckStatus.Pass => UtilizationPalette.Safe,
	        DesignCheckStatus.Fail => UtilizationPalette.Failure,
	        DesignCheckStatus.Warning => UtilizationPalette.Warning,
	        _ => UtilizationPalette.Neutral
	    };
}
