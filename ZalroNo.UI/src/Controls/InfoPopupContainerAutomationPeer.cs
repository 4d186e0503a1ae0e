using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ZalroNo.UI.Controls;

/// <summary>
/// Automation peer for <see cref="InfoPopupContainer"/> that surfaces the
/// container's title and subtitle as the control's name and help text,
/// respectively.
/// </summary>
/// <param name="owner">The owning <see cref="InfoPopupContainer"/>.</param>
public sealed class InfoPopupContainerAutomationPeer(InfoPopupContainer owner)
    : FrameworkElementAutomationPeer(owner)
{
    /// <summary>
    /// Owner is always the container passed to the constructor, so this cast cannot fail.
    /// </summary>
    private InfoPopupContainer Container => (InfoPopupContainer)Owner;

    protected override string GetClassNameCore() => "InfoPopupContainer";

    protected override AutomationControlType GetAutomationControlTypeCore()
        => AutomationControlType.Group;

    /// <example>GetName returns "Add Employee" when Title is "Add Employee" and
    /// no explicit Name was applied through AutomationProperties.Name.</example>
    protected override string GetNameCore()
    {
        // An explicit AutomationProperties.Name wins. Title is only the fallback, and a null Title
        // gives an empty name rather than null.
        var name = base.GetNameCore();

        return string.IsNullOrEmpty(name)
            ? Container.Title ?? string.Empty
            : name;
    }

    /// <example>GetHelpText returns "Fill in the employee fields, then save" when
    /// Subtitle is "Fill in the employee fields, then save" and no explicit help
    /// text was applied.</example>
    protected override string GetHelpTextCore()
    {
        // Same precedence as the name: explicit help text first, then Subtitle, then an empty
        // string.
        var helpText = base.GetHelpTextCore();

        return string.IsNullOrEmpty(helpText)
            ? Container.Subtitle ?? string.Empty
            : helpText;
    }
}
