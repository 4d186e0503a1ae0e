/*
 * Hosts the legend card of the MxMyN 3D chart and lets callers show or hide its SLS row.
 */
using System.Windows.Controls;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Views.Charts;

public partial class MxMyN3DLegendCard : UserControl
{
    public MxMyN3DLegendCard()
    {
        InitializeComponent();
    }

    /// <summary>Toggles the SLS row on/off.</summary>
    public void SetSlsRowVisible(bool visible)
    {
        SlsRow.Visibility = visible.ToVisibility();
    }
}
