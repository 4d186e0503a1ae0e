/*
 * Keeps a UI-bound list of result view models in step with the model service's load case
 * combinations, reports whether more than one combination exists, and offers a command that copies
 * chart content to the clipboard. Each new combinations list is diffed into a cache keyed by Id.
 * That cache is then mapped to view models and bound on the main thread. A second connection to
 * the same cache derives HasMultipleResults.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

using BeamEC2.Core.Domain;
using BeamEC2.Model.Service;
using BeamEC2.WPF.Services;

using DynamicData;

using MaterialDesignThemes.Wpf;

using Microsoft.Win32;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using Serilog;

using Splat;

namespace BeamEC2.WPF.ViewModels.Charts;

public class ChartControlBarViewModel : ViewModelBase
{
    private readonly ModelService _modelService;

    /// <summary>
    /// Assigned through Bind's out parameter during construction, and afterwards changed only by
    /// the bound cache pipeline.
    /// </summary>
    private readonly ReadOnlyObservableCollection<LoadCaseResultViewModel> _availableResults;
    /// <summary>
    /// Filled by ToPropertyEx from the cache count, so it is false for zero or one combination and
    /// true for two or more.
    /// </summary>
    [ObservableAsProperty]
    public bool HasMultipleResults { get; }

    public ChartControlBarViewModel(
        ResultService resultService = null,
        ChartsViewModel chartsViewModel = null,
        ModelService modelService = null
    ) : base("")
    {
        // Each dependency falls back to the Splat locator when none is passed, so callers can
        // inject instances while normal use takes the registered services.
        this.ResultService = resultService ?? Splat.Locator.Current.GetService<ResultService>();
        this.ChartsViewModel = chartsViewModel ?? Splat.Locator.Current.GetService<ChartsViewModel>();
        this._modelService = modelService ?? Splat.Locator.Current.GetService<ModelService>();

        this.CopyToClipboardCommand = this.CreateObservableCommand<FrameworkElement>(canvas =>
        {
            // A null element only shows a toast; nothing is copied.
            if (canvas == null)
            {
                MainViewModel.ShowInformationToast("No chart content to copy.");
                return;
            }

            // Try to get the charts inside the uniform grid,
            // otherwise fall back to the container itself.
            if (FindUniformGridChild(canvas) is not FrameworkElement target)
            {
                // When no UniformGrid exists anywhere under the element, the whole element is
                // copied instead.
                target = canvas;
            }

            ClipboardService.CopyElementToClipboard(target);
            MainViewModel.ShowInformationToast("Copied to clipboard.");
        }, nameof(this.CopyToClipboardCommand));


        // On each change of BeamModel.LoadCaseCombinations, EditDiff compares the new list with
        // the cache by Id. It adds new Ids, removes missing ones, and updates Ids whose item
        // differs under the default comparer. For an updated Id the existing
        // LoadCaseResultViewModel is kept and only its Source is swapped, so bindings to it
        // survive.
        var sourceCache = ObservableChangeSet.Create<ILoadCaseCombination, Guid>(
                cache => this._modelService.WhenAnyValue(x => x.BeamModel.LoadCaseCombinations)
                    .Subscribe(loadCases => cache.EditDiff(loadCases, EqualityComparer<ILoadCaseCombination>.Default)),
                x => x.Id)
            .TransformWithInlineUpdate(
                lc => new LoadCaseResultViewModel(lc),
                (vm, lc) => vm.Source = lc)
            .AsObservableCache();

        // Changes are moved to the main thread before binding because the bound collection feeds
        // WPF. DisposeMany disposes view models as they leave the cache, and an error is only
        // logged.
        sourceCache.Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out this._availableResults)
            .DisposeMany()
            .Subscribe(_ => { }, ex => { Log.Error(ex.Message); });

        // ToCollection emits the full item list after every change, so one combination gives false
        // and two give true.
        sourceCache.Connect()
            .ToCollection()
            .Select(collection => collection.Count > 1)
            .ToPropertyEx(this, x => x.HasMultipleResults);
    }

    /// <summary>
    /// Depth-first search that checks the element itself, then each panel child in order, and
    /// returns the first UniformGrid found or null. Only Panels are descended into, so a grid
    /// wrapped in a non-panel element such as a Border is not found.
    /// </summary>
    private static UniformGrid FindUniformGridChild(FrameworkElement element)
    {
        // Direct match
        if (element is UniformGrid grid)
            return grid;

        // If this element is a panel, look through its children
        if (element is Panel panel)
        {
            foreach (UIElement child in panel.Children)
            {
                if (child is UniformGrid childGrid)
                    return childGrid;

                if (child is FrameworkElement fe)
                {
                    // Recursive search for nested panels
                    var found = FindUniformGridChild(fe);
                    if (found != null)
                        return found;
                }
            }
        }

        // Not found
        return null;
    }

    public ResultService ResultService { get; }

    public ChartsViewModel ChartsViewModel { get; }


    public ReactiveCommand<FrameworkElement, System.Reactive.Unit> CopyToClipboardCommand { get; }


    /// <summary>
    /// Read-only view for binding; its contents come only from the cache pipeline.
    /// </summary>
    public ReadOnlyObservableCollection<LoadCaseResultViewModel> AvailableResults => this._availableResults;
}
