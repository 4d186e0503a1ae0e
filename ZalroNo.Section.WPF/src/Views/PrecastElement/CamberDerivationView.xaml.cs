/*
 * A user control whose constructor only loads its markup; it holds no logic.
 */
using System.Windows.Controls;
using ZalroNo.Section.Core.ViewModels.PrecastElement;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

public partial class CamberDerivationView : UserControl
{
    public CamberDerivationView() => InitializeComponent();
}
