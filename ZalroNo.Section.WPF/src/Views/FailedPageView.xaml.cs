using System.Windows.Controls;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views;

/// <summary>
/// A stand-in rendered when a shell page fails to construct. Replacing a dead page with a
/// plain explanation keeps the failure from cascading, and keeps the other pages usable.
/// </summary>
public partial class FailedPageView : UserControl, IViewFor
{
    /// <summary>
    /// Shows the page name and the innermost exception's type and message, so a failed page
    /// explains itself instead of staying blank.
    /// </summary>
    public FailedPageView(string pageName, Exception error)
    {
        InitializeComponent();
        PageNameText.Text = string.IsNullOrWhiteSpace(pageName)
            ? "The page failed while loading."
            : $"The '{pageName}' page failed while loading.";

        // Walk to the innermost exception so the line shows the root cause rather than a wrapper
        // around it.
        var root = error;
        while (root.InnerException is { } inner) root = inner;
        Failure = $"{root.GetType().Name}: {root.Message}";
        DetailText.Text = Failure;
    }

    /// <summary>The exception type and message, in one line, for display and diagnostics.</summary>
    internal string Failure { get; }

    public object? ViewModel { get; set; }
}
