/*
 * Hosts two stacked child views, the section visualization in the top grid row and the analysis
 * charts in the bottom row, binds their view models once the view activates, and puts a maximize
 * button in each child's strip. A click on either button goes through MaximizePanel or Restore.
 * These share the _maximized state and the saved row weights, and both end in UpdateIcons so
 * glyphs and tooltips match the current state.
 */
using System.CodeDom.Compiler;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using ReactiveUI;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.WPF.Views.Visualization;

public partial class RightPanelView : ReactiveUserControl<RightPanelViewModel>
{
  /// <summary>
  /// Tracks which panel, if any, fills the whole area, and decides whether a button click maximizes
  /// or restores.
  /// </summary>
  private MaximizedPanel _maximized = MaximizedPanel.None;
  private readonly Button _topMaximizeButton;
  private readonly Button _bottomMaximizeButton;
  private readonly Icon _topMaximizeIcon;
  private readonly Icon _bottomMaximizeIcon;
  /// <summary>
  /// Star weights the rows return to on Restore; MaximizePanel sets them before Restore can be
  /// reached.
  /// </summary>
  private double _savedTopRatio = 1;
  private double _savedBottomRatio = 1;

  public RightPanelView()
  {
    InitializeComponent();

    (_topMaximizeButton, _topMaximizeIcon) = BuildMaximizeButton(OnTopMaximizeClick);
    (_bottomMaximizeButton, _bottomMaximizeIcon) = BuildMaximizeButton(OnBottomMaximizeClick);

    SectionVisualizationView.StripTrailingContent = _topMaximizeButton;
    AnalysisChartsView.StripTrailingContent = _bottomMaximizeButton;

    this.WhenActivated(d =>
    {
      // The bindings live only while the view is active and are disposed with the activation
      // scope.
      this.OneWayBind(ViewModel, vm => vm.SectionVisualization, v => v.SectionVisualizationView.ViewModel)
        .DisposeWith(d);

      this.OneWayBind(ViewModel, vm => vm.AnalysisCharts, v => v.AnalysisChartsView.ViewModel)
        .DisposeWith(d);

      // Shares the top visualization's picker with the inspection control.
      this.OneWayBind(ViewModel, vm => vm.SectionVisualization.Picker, v => v.Inspection.Picker)
        .DisposeWith(d);
    });
  }

  /// <summary>
  /// Both buttons are built the same way; the returned icon is kept so UpdateIcons can swap its
  /// glyph later.
  /// </summary>
  private (Button button, Icon icon) BuildMaximizeButton(RoutedEventHandler onClick)
  {
    var icon = new Icon { Glyph = Icons.Maximize };
    icon.SetResourceReference(Icon.ForegroundProperty, "TextFillColorTertiaryBrush");

    var button = new Button
    {
      Content = icon,
      Style = (Style)FindResource("PanelMaximizeButtonStyle"),
      ToolTip = "Maximize",
    };
    AutomationProperties.SetName(button, "Maximize this panel");
    button.Click += onClick;
    return (button, icon);
  }

  private void OnTopMaximizeClick(object sender, RoutedEventArgs e)
  {
    // A click on the button of the panel already maximized restores; otherwise that panel is
    // maximized, even if the other one currently is.
    if (_maximized == MaximizedPanel.Top) Restore();
    else MaximizePanel(MaximizedPanel.Top);
  }

  private void OnBottomMaximizeClick(object sender, RoutedEventArgs e)
  {
    if (_maximized == MaximizedPanel.Bottom) Restore();
    else MaximizePanel(MaximizedPanel.Bottom);
  }

  private void MaximizePanel(MaximizedPanel panel)
  {
    // Saves the weights only from the normal layout, so switching straight from Top to Bottom
    // keeps them: with rows at 2* and 1*, maximize Top, then Bottom, then Restore gives 2* and 1*
    // again, not 0 and 1*.
    if (_maximized == MaximizedPanel.None)
    {
      _savedTopRatio = TopPanelRow.Height.Value;
      _savedBottomRatio = BottomPanelRow.Height.Value;
    }

    _maximized = panel;

    if (panel == MaximizedPanel.Top)
    {
      TopPanelRow.Height = new GridLength(1, GridUnitType.Star);
      BottomPanelRow.Height = new GridLength(0);
      SectionVisualizationView.Visibility = Visibility.Visible;
      AnalysisChartsView.Visibility = Visibility.Collapsed;
    }
    else
    {
      TopPanelRow.Height = new GridLength(0);
      BottomPanelRow.Height = new GridLength(1, GridUnitType.Star);
      SectionVisualizationView.Visibility = Visibility.Collapsed;
      AnalysisChartsView.Visibility = Visibility.Visible;
    }

    // With one row at zero height the splitter has nothing to resize, so it is hidden until
    // Restore.
    PanelSplitter.Visibility = Visibility.Collapsed;
    UpdateIcons();
  }

  private void Restore()
  {
    _maximized = MaximizedPanel.None;
    TopPanelRow.Height = new GridLength(_savedTopRatio, GridUnitType.Star);
    BottomPanelRow.Height = new GridLength(_savedBottomRatio, GridUnitType.Star);
    SectionVisualizationView.Visibility = Visibility.Visible;
    AnalysisChartsView.Visibility = Visibility.Visible;
    PanelSplitter.Visibility = Visibility.Visible;
    UpdateIcons();
  }

  private void UpdateIcons()
  {
    // Only the maximized panel's button shows the minimize glyph and the "Restore" tooltip; in the
    // normal state both show "Maximize".
    _topMaximizeIcon.Glyph = _maximized == MaximizedPanel.Top ? Icons.ArrowMinimize : Icons.Maximize;
    _bottomMaximizeIcon.Glyph = _maximized == MaximizedPanel.Bottom ? Icons.ArrowMinimize : Icons.Maximize;
    _topMaximizeButton.ToolTip = _maximized == MaximizedPanel.Top ? "Restore" : "Maximize";
    _bottomMaximizeButton.ToolTip = _maximized == MaximizedPanel.Bottom ? "Restore" : "Maximize";
  }

  private enum MaximizedPanel { None, Top, Bottom }
}
