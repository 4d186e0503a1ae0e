/*
 * Shows the details of one insight row by wiring the view model's message, headline, content and
 * severity to named XAML elements while the view is active. Every subscription is registered
 * inside WhenActivated and disposed with its disposable, so all of them stop when the view
 * deactivates. Severity sets a badge's text and status through two static switch maps. Whether
 * calculation steps exist decides if the derivation section and the verdict band's bottom border
 * appear. After layout, the enclosing popup container is sized from the steps and an
 * available-space budget.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Desktop.Markup;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.DomainObjects.Insights;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;
using ZalroNo.UI.Helpers;
using ReactiveUI;
using VisibilityExtensions = ZalroNo.Section.WPF.Helpers.VisibilityExtensions;

namespace ZalroNo.Section.WPF.Views.Results;

public partial class InsightDetailsView : ReactiveUserControl<InsightRowViewModel>
{
    public InsightDetailsView()
    {
        // Creates the named elements, such as MessageText and HeadlineText, that the activation
        // callbacks below use.
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // The message may contain inline math, so its text is set through
            // the InlineMath attached property.
            this.WhenAnyValue(x => x.ViewModel.Message)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(m => InlineMath.SetText(MessageText, m))
                .DisposeWith(d);

            // The headline value goes to both the plain text and the formula element; the
            // HeadlineIsFormula subscription below decides which one is shown.
            this.OneWayBind(ViewModel, vm => vm.HeadlineDisplay,
                v => v.HeadlineText.Text)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.HeadlineDisplay,
                v => v.HeadlineFormula.Formula)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Content,
                v => v.Body.ContentSnapshot)
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.HeadlineIsFormula)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(isFormula =>
                {
                    // The two elements always get opposite flags, so one shows and the other does
                    // not.
                    HeadlineFormula.Visibility = isFormula.ToVisibility();
                    HeadlineText.Visibility = (!isFormula).ToVisibility();
                })
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.Severity)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(severity =>
                {
                    // The label and status come from LabelFor and StatusFor. For example, Advisory
                    // gives the text "ADVISORY" with BadgeStatus.Information.
                    SeverityBadge.Text = LabelFor(severity);
                    SeverityBadge.Status = StatusFor(severity);
                    // Neutral headline colour: the verdict is carried by the badge,
                    // not by tinting the headline.
                    HeadlineText.SetResourceReference(Control.ForegroundProperty,
                        "TextFillColorPrimaryBrush");
                    HeadlineFormula.SetResourceReference(Control.ForegroundProperty,
                        "TextFillColorPrimaryBrush");
                })
                .DisposeWith(d);

            // The derivation section is shown only when there are calculation steps.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(vm => vm is not null)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(vm =>
                {
                    // The Where above guarantees vm is non-null here. With zero steps, the section
                    // is hidden and the band's bottom border is 0.
                    bool hasSteps = vm.Content.Steps.Length > 0;
                    DerivationSection.Visibility = hasSteps.ToVisibility();

                    // The hairline below the verdict band is drawn only when the
                    // derivation section follows it.
                    VerdictBand.BorderThickness =
                        new Thickness(0, 0, 0, hasSteps ? 1 : 0);
                })
                .DisposeWith(d);

            // Attaches a fresh sizing handler each time a non-null view model arrives.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(vm => vm is not null)
                .Select(vm => vm!)
                .Subscribe(vm =>
                {
                    // Size the enclosing popup container on the first layout pass in
                    // which it is found; the handler then detaches itself.
                    void SizePopup(object? sender, EventArgs e)
                    {
                        InfoPopupContainer? owner = this.FindAncestor<InfoPopupContainer>();
                        // While no InfoPopupContainer ancestor is found, the handler stays
                        // attached and tries again on the next layout pass.
                        if (owner is null) return;

                        // Width fits the calculation steps within the available space;
                        // height is capped by the available space.
                        Size budget = PopupSizeBudget.Available(owner);
                        double ideal = CalcPopupWidthCalculator.ComputeIdealWidth(
                            vm.Content.Steps, budget.Width,
                            CalcStepCaptionMetrics.MeasurerFor(this));
                        // Setting MinWidth and MaxWidth to the same value pins the popup's width
                        // to the ideal.
                        owner.MinWidth = ideal;
                        owner.MaxWidth = ideal;
                        owner.MaxHeight = budget.Height;

                        // Detaches once sizing succeeds, so later layout passes don't recompute
                        // and reapply the size.
                        LayoutUpdated -= SizePopup;
                    }

                    LayoutUpdated += SizePopup;
                    // Removes the handler on deactivation when no owner was ever found and the
                    // handler never detached itself.
                    Disposable.Create(() => LayoutUpdated -= SizePopup).DisposeWith(d);
                })
                .DisposeWith(d);
        });
    }

    /// <summary>
    /// The switch has no default arm, so a severity outside these four throws
    /// SwitchExpressionException.
    /// </summary>
    private static string LabelFor(InsightSeverity severity) => severity switch
    {
        InsightSeverity.Fail => "FAIL",
        InsightSeverity.Warning => "WARNING",
        InsightSeverity.Advisory => "ADVISORY",
        InsightSeverity.Healthy => "HEALTHY"
    };

    /// <summary>
    /// Healthy maps to BadgeStatus.Neutral, and there is no default arm, so any other severity
    /// throws.
    /// </summary>
    private static BadgeStatus StatusFor(InsightSeverity severity) => severity switch
    {
        InsightSeverity.Fail => BadgeStatus.Fail,
        InsightSeverity.Warning => BadgeStatus.Warning,
        InsightSeverity.Advisory => BadgeStatus.Information,
        InsightSeverity.Healthy => BadgeStatus.Neutral
    };
}
