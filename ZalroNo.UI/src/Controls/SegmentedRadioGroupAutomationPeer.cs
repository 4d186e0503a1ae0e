using System;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalroNo.UI.Controls;

// The Automation peer for SegmentedRadioGroup. The group reports itself as a selection container whose
// selection is the checked segment, if any.
public sealed class SegmentedRadioGroupAutomationPeer : FrameworkElementAutomationPeer, ISelectionProvider
{
    public SegmentedRadioGroupAutomationPeer(SegmentedRadioGroup owner) : base(owner) { }

    private SegmentedRadioGroup Group => (SegmentedRadioGroup)Owner;

    protected override string GetClassNameCore() => nameof(SegmentedRadioGroup);
    protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

    public override object? GetPattern(PatternInterface patternInterface) =>
        patternInterface == PatternInterface.Selection ? this : base.GetPattern(patternInterface);

    // ISelectionProvider — a segmented choice selects exactly one value.
    bool ISelectionProvider.CanSelectMultiple => false;
    /// <summary>
    /// Selection is not required, so with no segment checked GetSelection returns an empty array.
    /// </summary>
    bool ISelectionProvider.IsSelectionRequired => false;

    /// <summary>
    /// Only checked segments whose peer can be created are reported. Segments are found in the
    /// visual tree, so nothing is reported before the template has been applied.
    /// </summary>
    IRawElementProviderSimple[] ISelectionProvider.GetSelection() =>
        SegmentedRadioGroupTree.Segments(Group)
            .Where(r => r.IsChecked == true)
            .Select(r => UIElementAutomationPeer.CreatePeerForElement(r))
            .Where(peer => peer is not null)
            .Select(peer => ProviderFromPeer(peer!))
            .ToArray();
}

// The Automation peer for one segment: the standard RadioButton peer plus a stable identity, availability
// as a first-class property, and group-scoped selection semantics.
public sealed class SegmentAutomationPeer : RadioButtonAutomationPeer, ISelectionItemProvider
{
    private readonly SegmentedRadioGroup _group;

    public SegmentAutomationPeer(RadioButton owner, SegmentedRadioGroup group) : base(owner) =>
        _group = group;

    private RadioButton Radio => (RadioButton)Owner;

    // An explicit AutomationId wins; else a group-scoped id derives from the group's AutomationId and the
    // segment's value. Without a value there is no derived id and the framework's own default applies.
    public static string? SegmentId(string? groupId, string? value) =>
        string.IsNullOrEmpty(value)
            ? null
            : string.IsNullOrEmpty(groupId) ? value : $"{groupId}.{value}";

    protected override string GetClassNameCore() => "SegmentedItem";

    protected override string GetAutomationIdCore()
    {
        var explicitId = AutomationProperties.GetAutomationId(Radio);
        if (!string.IsNullOrEmpty(explicitId))
            return explicitId;
        // The group id is read through the group's peer, so any override on that peer applies. For
        // example, group id "Units" and Tag "SI" give "Units.SI"; with no group id the result is
        // "SI".
        var derived = SegmentId(UIElementAutomationPeer.CreatePeerForElement(_group)?.GetAutomationId(),
                                Radio.Tag?.ToString());
        return derived ?? base.GetAutomationIdCore();
    }

    // An unavailable segment reports itself as disabled, so a screen reader knows the control exists but
    // is not actionable.
    protected override bool IsEnabledCore() => base.IsEnabledCore() && SegmentedRadioGroup.GetIsItemAvailable(Radio);

    // ISelectionItemProvider — a segment is selected when it holds the group's value.
    bool ISelectionItemProvider.IsSelected => Radio.IsChecked == true;

    IRawElementProviderSimple? ISelectionItemProvider.SelectionContainer
    {
        get
        {
            var peer = UIElementAutomationPeer.CreatePeerForElement(_group);
            return peer is null ? null : ProviderFromPeer(peer);
        }
    }

    void ISelectionItemProvider.Select()
    {
        // IsEnabled folds in availability through IsEnabledCore, so selecting an unavailable
        // segment throws, just as selecting a disabled one does.
        if (!IsEnabled())
            throw new ElementNotEnabledException();
        // SetCurrentValue changes the value without replacing a binding or style setter on
        // IsChecked.
        Radio.SetCurrentValue(ToggleButton.IsCheckedProperty, true);
    }

    void ISelectionItemProvider.AddToSelection()
    {
        // Adding the segment that is already checked does nothing; any other segment throws.
        if (Radio.IsChecked != true)
            throw new InvalidOperationException("A segmented choice holds one selection; use Select.");
    }

    void ISelectionItemProvider.RemoveFromSelection()
    {
        // Removing an unchecked segment does nothing; only the checked segment throws.
        if (Radio.IsChecked == true)
            throw new InvalidOperationException("A segmented choice cannot be left without a selection.");
    }
}
