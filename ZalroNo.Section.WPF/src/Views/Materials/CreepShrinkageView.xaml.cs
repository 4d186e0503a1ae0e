/*
 * Connects a creep-and-shrinkage materials panel to its view model with ReactiveUI, creating every
 * binding and subscription inside WhenActivated so they are all disposed together when the view
 * deactivates. The creep and shrinkage panels each have an auto/manual flag. That flag drives the
 * mode toggle, which controls are visible, which info popup is attached, and whether the row shows
 * a computed result or the number box holds a manual value. User edits flow back through two-way
 * binds, toggle and number-box events, a segmented choice binding and the drying-exposure editor's
 * event. Charts, popups, effective moduli and time labels flow one way, from view model to view.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.WPF.Charts;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.Desktop.Notifications;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Splat;

namespace ZalroNo.Section.WPF.Views.Materials;

public partial class CreepShrinkageView
{
    public CreepShrinkageView()
    {
        InitializeComponent();
        // Everything below reads ViewModel and the named controls, so it runs only after
        // InitializeComponent. The disposables bag is emptied on each deactivation, which keeps
        // reactivation from stacking duplicate subscriptions.
        this.WhenActivated(disposables =>
        {
            // Mirror the view model into DataContext so bindings resolve without depending on a
            // parent DataContext chain.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
            // Null clauses are skipped, so the headers keep their previous references until a
            // clause set arrives. BandFigures.Match picks between two cases: the first attaches
            // both figure popups to the headers, and the second clears both.
            this.WhenAnyValue(x => x.ViewModel.PanelClauses)
                .WhereNotNull()
                .Subscribe(clauses =>
                {
                    CreepHeader.Reference = clauses.CreepBand;
                    ShrinkageHeader.Reference = clauses.ShrinkageBand;
                    H0Row.Formula = clauses.NotionalSize.SymbolLaTeX;
                    (CreepHeader.InfoContent, ShrinkageHeader.InfoContent) = clauses.BandFigures.Match<(object, object)>(
                        () => (CreepFigurePopup, ShrinkageFigurePopup), () => (null, null));
                })
                .DisposeWith(disposables);
            // The old-default notice, shown as a banner only while there is one.
            this.WhenAnyValue(x => x.ViewModel.OldDefaultNotice)
                .Subscribe(notice =>
                {
                    // The banner is hidden only for null, so an empty-string notice would still
                    // show an empty banner.
                    OldDefaultBanner.Message = notice;
                    OldDefaultBanner.Visibility = (notice != null).ToVisibility();
                })
                .DisposeWith(disposables);
            // "Calculate by Annex B" runs the view model's command.
            this.OneWayBind(ViewModel, vm => vm.CalculateByAnnexB, v => v.CalculateByAnnexBButton.Command)
                .DisposeWith(disposables);

            // Each mode toggle mirrors its panel's auto/manual flag in both directions.
            this.WhenAnyValue(x => x.ViewModel.IsCreepAutoCalculation)
                .Subscribe(isAuto => CreepModeToggle.SelectedValue = isAuto ? "Auto" : "Manual")
                .DisposeWith(disposables);
            // A null selection, such as a cleared toggle, is ignored rather than read as manual.
            // Any selected value other than "Auto" sets the flag to manual.
            this.WhenAnyValue(x => x.CreepModeToggle.SelectedValue)
                .Where(v => v != null)
                .Subscribe(val => ViewModel.IsCreepAutoCalculation = val == "Auto")
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.IsShrinkageAutoCalculation)
                .Subscribe(isAuto => ShrinkageModeToggle.SelectedValue = isAuto ? "Auto" : "Manual")
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ShrinkageModeToggle.SelectedValue)
                .Where(v => v != null)
                .Subscribe(val => ViewModel.IsShrinkageAutoCalculation = val == "Auto")
                .DisposeWith(disposables);
            // Auto shows the parameter panel, hides the number box and attaches the info popup.
            // Manual does the reverse and detaches the popup.
            this.WhenAnyValue(x => x.ViewModel.IsCreepAutoCalculation)
                .Subscribe(isAuto =>
                {
                    CreepAutoParametersPanel.Visibility = isAuto.ToVisibility();
                    CreepNumberBox.Visibility = (!isAuto).ToVisibility();
                    CreepRow.InfoContent = isAuto ? CreepInfoPopupContent : null;
                })
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.IsShrinkageAutoCalculation)
                .Subscribe(isAuto =>
                {
                    ShrinkageAutoParametersPanel.Visibility = isAuto.ToVisibility();
                    ShrinkageNumberBox.Visibility = (!isAuto).ToVisibility();
                    ShrinkageRow.InfoContent = isAuto ? ShrinkageInfoPopupContent : null;
                })
                .DisposeWith(disposables);
            // The chart shows only in auto mode and only when the curve has points. An auto panel
            // with an empty series keeps the chart hidden.
            this.WhenAnyValue(x => x.ViewModel.IsCreepAutoCalculation,
                    x => x.ViewModel.Development.Creep,
                    (isAuto, curve) => isAuto && !curve.Series.IsEmpty)
                .Subscribe(drawn => CreepDevelopmentChart.Visibility = drawn.ToVisibility())
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.IsShrinkageAutoCalculation,
                    x => x.ViewModel.Development.Shrinkage,
                    (isAuto, curve) => isAuto && !curve.Series.IsEmpty)
                .Subscribe(drawn => ShrinkageDevelopmentChart.Visibility = drawn.ToVisibility())
                .DisposeWith(disposables);
            // The shared environment panel hides only when both panels are manual.
            this.WhenAnyValue(x => x.ViewModel.IsCreepAutoCalculation,
                    x => x.ViewModel.IsShrinkageAutoCalculation,
                    (creepAuto, shrinkageAuto) => creepAuto || shrinkageAuto)
                .Subscribe(anyAuto =>
                {
                    // Shared environment params are needed by either panel.
                    SharedEnvironmentPanel.Visibility = anyAuto.ToVisibility();
                })
                .DisposeWith(disposables);

            // Creep coefficient auto vs manual: manual fills the box, auto shows the computed value in the row.
            this.WhenAnyValue(x => x.ViewModel.IsCreepAutoCalculation,
                    x => x.ViewModel.ManualCreepCoefficient,
                    x => x.ViewModel.CreepCoefficient)
                .Subscribe(x =>
                {
                    // Re-runs whenever the mode, the manual value or the computed result changes,
                    // so the box and row always reflect the latest of the three.
                    var (isAuto, manualValue, autoResult) = x;
                    if (!isAuto)
                    {
                        // Manual values are shown rounded to two decimals, e.g. 2.456 becomes
                        // 2.46, and a null manual value leaves the box empty. The row is cleared
                        // so no stale computed value remains.
                        CreepNumberBox.Value = manualValue is { } m ? Math.Round(m, 2) : null;
                        CreepRow.Value = null;
                        return;
                    }
                    // On success the rounded value is also written into the hidden box. The
                    // ValueChanged filter below checks the flag at event time, so this write is
                    // not stored as a manual coefficient. On failure the row shows "Not
                    // computable".
                    CreepRow.Value = autoResult.Match(
                        phi =>
                        {
                            var v = Math.Round(phi.Value, 2);
                            CreepNumberBox.Value = v;
                            return DisplayFormat.AsCoefficient(v);
                        },
                        _ => "Not computable");
                })
                .DisposeWith(disposables);
            // Shrinkage auto vs manual — same split as creep.
            this.WhenAnyValue(x => x.ViewModel.IsShrinkageAutoCalculation,
                    x => x.ViewModel.ManualShrinkageStrainPermille,
                    x => x.ViewModel.ShrinkageStrain)
                .Subscribe(x =>
                {
                    var (isAuto, manualValue, autoResult) = x;
                    if (!isAuto)
                    {
                        // Shrinkage uses three decimals, e.g. 0.3456 becomes 0.346, and the manual
                        // unit is always per mille.
                        ShrinkageNumberBox.Value = manualValue is { } m ? Math.Round(m, 3) : null;
                        ShrinkageRow.Value = null;
                        ShrinkageRow.Unit = "‰";
                        return;
                    }
                    // The unit is set separately from the value so that a failed result shows "Not
                    // computable" with no ‰ after it.
                    ShrinkageRow.Unit = autoResult.Match(_ => "‰", _ => string.Empty);
                    ShrinkageRow.Value = autoResult.Match(
                        epsCs =>
                        {
                            var v = Math.Round(epsCs.Value, 3);
                            ShrinkageNumberBox.Value = v;
                            return DisplayFormat.AsDecimals(v, 3, 0);
                        },
                        _ => "Not computable");
                })
                .DisposeWith(disposables);

            // Push user edits back in, only while manual — auto drives the fields itself.
            CreepNumberBox.Events().ValueChanged
                .Where(_ => !ViewModel.IsCreepAutoCalculation)
                .Subscribe(e => ViewModel.ManualCreepCoefficient = e.NewValue)
                .DisposeWith(disposables);
            // Shrinkage edits are stored directly as per-mille values, and only while the panel is
            // manual.
            ShrinkageNumberBox.Events().ValueChanged
                .Where(_ => !ViewModel.IsShrinkageAutoCalculation)
                .Subscribe(e => ViewModel.ManualShrinkageStrainPermille = e.NewValue)
                .DisposeWith(disposables);

            // The relative-humidity box is bound two-way. The disposable returned for its
            // mouse-wheel handling goes into the bag so it is released on deactivation.
            this.Bind(ViewModel, vm => vm.RhPercent, v => v.RHNumberBox.Value).DisposeWith(disposables);
            disposables.Add(RHNumberBox.SubscribeMouseWheel());

            // Receives the current cement class as a stream to select a segment, and writes the
            // user's segment choice back through the callback.
            SegmentedChoiceBinding.Bind(CementClassSegment, this.WhenAnyValue(x => x.ViewModel.SelectedCementClass),
                cementClass => ViewModel.SelectedCementClass = cementClass).DisposeWith(disposables);

            // The three ages in days are bound two-way, so typing in a box updates the view model
            // and computed changes update the box.
            this.Bind(ViewModel, vm => vm.T0Days, v => v.t0NumberBox.Value).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.TsDays, v => v.tsNumberBox.Value).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.TDays, v => v.tNumberBox.Value).DisposeWith(disposables);

            // Year labels pass through YearsInBrackets, so a label "x" shows as "(x)" and a
            // missing label shows nothing.
            this.OneWayBind(ViewModel, vm => vm.TYearsLabel, v => v.tYearsText.Text, YearsInBrackets)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.FollowDesignWorkingLife, v => v.FollowDesignLifeButton)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.FollowDesignLifeLabel, v => v.FollowDesignLifeText.Text)
                .DisposeWith(disposables);
            // The follow-design-life button is hidden while the evaluation age already follows it
            // automatically.
            this.WhenAnyValue(x => x.ViewModel.IsEvaluationAgeAutomatic)
                .Subscribe(isFollowing => FollowDesignLifeButton.Visibility = (!isFollowing).ToVisibility())
                .DisposeWith(disposables);

            // Provenance tooltips: the why-this-value text rides on the value and its unit/years label.
            this.OneWayBind(ViewModel, vm => vm.TProvenance, v => v.tLabel.ToolTip).DisposeWith(disposables);
            // The same provenance text is attached to the label, the box and the years text, so
            // hovering any of them explains the value.
            this.OneWayBind(ViewModel, vm => vm.TProvenance, v => v.tNumberBox.ToolTip).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.TProvenance, v => v.tYearsText.ToolTip).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.T0YearsLabel, v => v.t0YearsText.Text, YearsInBrackets)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.TsYearsLabel, v => v.tsYearsText.Text, YearsInBrackets)
                .DisposeWith(disposables);

            // The effective notional size is formatted for display each time it changes.
            this.WhenAnyValue(x => x.ViewModel.EffectiveH0Mm)
                        .Subscribe(h0 => H0Row.Value = DisplayFormat.AsCheckLength(h0))
                        .DisposeWith(disposables);

            // Feed the drying-exposure editor the current geometry and settings, and push its edits
            // back to the view model.
            this.WhenAnyValue(x => x.ViewModel.CurrentGeometry)
                .Subscribe(g => DryingExposurePopupBody.Sides = g)
                .DisposeWith(disposables);
            // Geometry and settings are pushed into the editor separately. Its edits return only
            // through the SettingsChanged handler below.
            this.WhenAnyValue(x => x.ViewModel.DryingExposure)
                .Subscribe(s => DryingExposurePopupBody.Settings = s)
                .DisposeWith(disposables);
            // A named handler is used so the paired disposable can unsubscribe exactly this
            // delegate on deactivation. Otherwise each activation would add another handler.
            DryingExposurePopupBody.SettingsChanged += OnDryingExposureChanged;
            disposables.Add(System.Reactive.Disposables.Disposable.Create(
                () => DryingExposurePopupBody.SettingsChanged -= OnDryingExposureChanged));

            this.OneWayBind(ViewModel, vm => vm.CreepPopup.Content, v => v.CreepInfoPopupContent.ContentSnapshot)
                .DisposeWith(disposables);
            // A missing theme registration throws here, during activation, instead of failing
            // later inside chart rendering.
            var theme = Locator.Current.GetService<ISectionChartTheme>()
                        ?? throw new InvalidOperationException("The Section chart theme is not registered.");
            // Each chart gets its own HuedChartTheme instance, although both use the same curve
            // and area brush keys.
            var creepDevelopmentTheme = new HuedChartTheme(theme, "ConcreteStressCurveBrush", "ConcreteStressAreaBrush");
            var shrinkageDevelopmentTheme = new HuedChartTheme(theme, "ConcreteStressCurveBrush", "ConcreteStressAreaBrush");
            // Each presenter redraws its chart from the development curve stream. Visibility is
            // handled separately by the auto-and-non-empty rule above.
            ChartSpecPresenter.Bind(CreepDevelopmentChart, this.WhenAnyValue(x => x.ViewModel.Development.Creep), creepDevelopmentTheme).DisposeWith(disposables);
            ChartSpecPresenter.Bind(ShrinkageDevelopmentChart, this.WhenAnyValue(x => x.ViewModel.Development.Shrinkage), shrinkageDevelopmentTheme).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ShrinkagePopup.Content, v => v.ShrinkageInfoPopupContent.ContentSnapshot)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.H0PopupContent, v => v.H0InfoPopupContent.ContentSnapshot)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.EcEffPopup.Content, v => v.EcEffInfoPopupContent.ContentSnapshot)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.NEffPopup.Content, v => v.NEffInfoPopupContent.ContentSnapshot)
                .DisposeWith(disposables);
            // Each popup content gets its own copy-toast subscription, all released with the bag.
            disposables.Add(H0InfoPopupContent.SubscribeCopyToast());
            disposables.Add(CreepInfoPopupContent.SubscribeCopyToast());
            disposables.Add(ShrinkageInfoPopupContent.SubscribeCopyToast());
            disposables.Add(EcEffInfoPopupContent.SubscribeCopyToast());
            disposables.Add(NEffInfoPopupContent.SubscribeCopyToast());

            // Mouse-wheel handling for the remaining number boxes, released on deactivation like
            // the humidity box.
            disposables.Add(CreepNumberBox.SubscribeMouseWheel());
            disposables.Add(ShrinkageNumberBox.SubscribeMouseWheel());
            disposables.Add(t0NumberBox.SubscribeMouseWheel());
            disposables.Add(tsNumberBox.SubscribeMouseWheel());
            disposables.Add(tNumberBox.SubscribeMouseWheel());

            this.WhenAnyValue(x => x.ViewModel.EffectiveModuli)
                .Subscribe(moduli =>
                {
                    // The first Match case means the moduli are available. That single flag drives
                    // the unit and both "no figure" markers, so they change together.
                    var hasModuli = moduli.Match(_ => true, _ => false);
                    EcEffRow.Unit = hasModuli ? "GPa" : null;
                    // Values are formatted with the current culture, e.g. 31.456 GPa shows as
                    // "31.46" and an alpha of 6.66 shows as "6.7". When the moduli are
                    // unavailable, both values are cleared.
                    EcEffRow.Value = moduli.Match(
                        m => $"{m.EcEff.Value.Gigapascals:F2}",
                        _ => null);
                    NEffRow.Value = moduli.Match(
                        m => $"{m.AlphaEff.Value:F1}",
                        _ => null);
                    EcEffNoFigure.Visibility = (!hasModuli).ToVisibility();
                    NEffNoFigure.Visibility = (!hasModuli).ToVisibility();
                    // Not-computable footnote carries the reason; cleared while the moduli are available.
                    ModuliNotComputableNote.Text = moduli.Match(
                        _ => null,
                        CreepShrinkageCopy.Footnoted);
                })
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// The handler reads the settings from the editor itself, not from the event args, and does
    /// nothing if no view model is set.
    /// </summary>
    private void OnDryingExposureChanged(object sender, RoutedEventArgs e)
    {
        ViewModel?.UpdateDryingExposure(DryingExposurePopupBody.Settings);
    }

    /// <summary>
    /// Guards against showing bare "()" when the view model has no label to display.
    /// </summary>
    private static string YearsInBrackets(string label) =>
        string.IsNullOrEmpty(label) ? string.Empty : "(" + label + ")";
}
