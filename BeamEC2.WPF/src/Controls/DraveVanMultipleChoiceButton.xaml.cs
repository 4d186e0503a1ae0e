/*
 * MahApps drop-down button whose constructor only loads its XAML.
 */
using MahApps.Metro.Controls;

namespace BeamEC2.WPF.Controls;

public partial class DraveVanMultipleChoiceButton : DropDownButton
{
    public DraveVanMultipleChoiceButton() => InitializeComponent();
}
