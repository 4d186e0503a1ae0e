using ReactiveUI;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.DomainObjects.Insights;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>One insight of the latest run, as its detail card shows it: the headline, the message,
/// the severity and the derivation of the headline value.</summary>
public sealed class InsightRowViewModel : ReactiveObject, IDisposable
{
    public InsightRowViewModel(DesignInsight insight)
    {
        Insight = insight;
        Content = PopupBuilder.BuildContent(insight.Root, insight.Title, insight.HeadlineDisplay,
            insight.Ec2Reference, description: insight.Summary);
    }

    public DesignInsight Insight { get; }

    public string Message => Insight.Message;

    public string HeadlineDisplay => Insight.HeadlineDisplay;

    public bool HeadlineIsFormula => Insight.HeadlineIsFormula;

    public InsightSeverity Severity => Insight.Severity;

    public PopupContent Content { get; }

    public void Dispose()
    {
    }
}
