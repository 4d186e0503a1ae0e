/*
 * User control with two dependency properties for bindings: IsInfoPopupOpen, a boolean that starts
 * false and binds two-way by default, and Actions, an untyped object that defaults to null.
 */
using System.Windows;
using System.Windows.Controls;

namespace BeamEC2.WPF.Controls;
/// <summary>
/// Interaction logic for CalculationView.xaml
/// </summary>
public partial class CalculationView : UserControl
{
	/// <summary>
	/// BindsTwoWayByDefault means a binding without an explicit Mode also writes changes made
	/// inside the control back to its source.
	/// </summary>
	public static readonly DependencyProperty IsInfoPopupOpenProperty =
		DependencyProperty.Register(nameof(IsInfoPopupOpen), typeof(bool), typeof(CalculationView),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

	public bool IsInfoPopupOpen
	{
		get => (bool)GetValue(IsInfoPopupOpenProperty);
		set => SetValue(IsInfoPopupOpenProperty, value);
	}

	public static readonly DependencyProperty ActionsProperty =
		DependencyProperty.Register(nameof(Actions), typeof(object), typeof(CalculationView), new PropertyMetadata(null));

	public object? Actions
	{
		get => GetValue(ActionsProperty);
		set => SetValue(ActionsProperty, value);
	}

	public CalculationView()
	{
		InitializeComponent();
	}
}
