/*
 * Chooses whether reports show numeric expressions: Default shows them, Minimal omits them, and
 * each returns a new instance.
 */
namespace BeamEC2.Core.Reporting;
public class ReportSettings(bool showNumericExpressions)
{
    public bool ShowNumericExpression { get; } = showNumericExpressions;
    public static ReportSettings Default => new(true);
    public static ReportSettings Minimal => new(false);
}
