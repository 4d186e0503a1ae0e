/*
 * Code-behind for a concrete settings panel. It binds three segmented option groups to a
 * MemberTabViewModel's option lists, labels and choose commands, and draws its transfer strength
 * growth as a chart. The chart's subscriptions are rebuilt whenever the data context changes or
 * the control loads, and dropped on unload or when the context is not that view model.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Charts;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Controls.StatusPatterns;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.UI.Controls;
using LiveChartsCore.SkiaSharpView.WPF;
using ReactiveUI;
using Splat;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

public partial class MemberConcreteMenu : UserControl
{
   /// <summary>
   /// Assigning a new Disposable disposes the previous one, so rebinding never leaves two live
   /// chart subscriptions.
   /// </summary>
   private readonly SerialDisposable _chart = new();

   public MemberConcreteMenu()
   {
      InitializeComponent();

      SegmentedChoiceBinding.BindOptions<MemberTabViewModel, CementClassOption>(
         CementClassOptions,
         vm => vm.WhenAnyValue(x => x.CementClasses),
         choice => choice.Label,
         vm => vm.ChooseCementClassCommand);
      SegmentedChoiceBinding.BindOptions<MemberTabViewModel, TransferBasisOption>(
         TransferBasisOptions,
         vm => vm.WhenAnyValue(x => x.TransferBases),
         choice => choice.Label,
         vm => vm.ChooseTransferBasisCommand);
      SegmentedChoiceBinding.BindOptions<MemberTabViewModel, CreepCountedFromOption>(
         CreepCountedFromOptions,
         vm => vm.WhenAnyValue(x => x.CreepCountedFromOptions),
         choice => choice.Label,
         vm => vm.ChooseCreepCountedFromCommand);

      DataContextChanged += OnDataContextChanged;
      // Rebinding on load restores what Unloaded dropped.
      Loaded += (_, _) => BindChart();
      Unloaded += (_, _) => _chart.Disposable = null;
   }

   private void BindChart()
   {
      // Subscribing only while loaded keeps an off-screen panel from holding subscriptions.
      if (DataContext is not MemberTabViewModel model || !IsLoaded) {
         _chart.Disposable = null;
         return;
      }

      var theme = Locator.Current.GetService<ISectionChartTheme>()
                  ?? throw new InvalidOperationException("The Section chart theme is not registered.");
      // Both subscriptions below share this one observable of the chart spec.
      var spec = model.WhenAnyValue(x => x.TransferStrengthGrowth);

      _chart.Disposable = new CompositeDisposable
      {
         spec.ObserveOn(RxSchedulers.MainThreadScheduler)
             .Subscribe(spec =>
             {
                // An empty series collapses the chart instead of showing bare axes.
                TransferStrengthGrowthChart.Visibility = spec.Series.IsEmpty ? Visibility.Collapsed : Visibility.Visible;
             }),
         ChartSpecPresenter.Bind(TransferStrengthGrowthChart, spec,
            new HuedChartTheme(theme, "ConcreteStressCurveBrush", "ConcreteStressAreaBrush"))
      };
   }

   private void OnDataContextChanged(object _, DependencyPropertyChangedEventArgs _1)
   {
      // A context that is not a MemberTabViewModel gives null, which clears the picker.
      GradePicker.ViewModel = (DataContext as MemberTabViewModel)?.ConcreteGradePicker;
      BindChart();
   }
}
