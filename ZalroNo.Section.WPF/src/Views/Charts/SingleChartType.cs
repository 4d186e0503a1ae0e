/*
 * Selects one of three single charts; MxN is the zero default.
 */
namespace ZalroNo.Section.WPF.Views.Charts
{
    public enum SingleChartType
    {
        MxN,
        MyN,
        MxMy
    }
}
