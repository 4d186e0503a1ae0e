using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.UI.Controls;

using ReactiveMarbles.ObservableEvents;

using WpfMath.Controls;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Keeps one grade-property row in sync with its view model: the stated value in the number box,
/// the box's own style, which of the derived and stated cells shows, the worked formula, and its
/// clause badge.
/// </summary>
/// <remarks>
/// The derived cell carries the worked formula whenever the row has one. The number box's style is
/// set by resource key, so each host's own dimension and derived styles apply.
/// </remarks>
public static class GradePropertyRowBinding
{
    /// <summary>Returns one disposable holding every subscription.</summary>
    public static IDisposable Bind(
        GradePropertyRow row, NumberField box, UIElement derivedCell,
        FormulaControl formula, Badge clause, UIElement statedCell, ButtonBase useCode)
    {
        // Assigned directly rather than subscribed, so it stays set after the returned disposable
        // is disposed.
        useCode.Command = row.UseCodeValueCommand;

        // Only a focus loss after the author actually typed or deleted something claims the value
        // as stated; tabbing through the box leaves the row as it was.
        var typedInto = false;

        return new CompositeDisposable(
            row.WhenAnyValue(x => x.Value).Subscribe(value => box.Value = value),
            box.Events().ValueChanged.Subscribe(e =>
            {
                // A cleared box (null) restores the row's value instead of editing the row.
                if (e.NewValue is { } value) row.Edit(value);
                else box.Value = row.Value;
            }),
            box.Events().GotKeyboardFocus.Subscribe(_ => typedInto = false),
            box.Events().PreviewTextInput.Subscribe(_ => typedInto = true),
            box.Events().PreviewKeyDown.Where(IsEdit).Subscribe(_ => typedInto = true),
            box.Events().LostKeyboardFocus.Where(_ => typedInto).Subscribe(_ =>
            {
                // Cleared before claiming, so a further focus loss without typing does not claim
                // again.
                typedInto = false;
                row.Claim();
            }),
            row.WhenAnyValue(x => x.IsStated).Subscribe(stated =>
            {
                derivedCell.Visibility = (!stated).ToVisibility();
                statedCell.Visibility = stated.ToVisibility();
                box.SetResourceReference(FrameworkElement.StyleProperty,
                    stated ? "DimensionNumberBoxStyle" : "DerivedNumberBoxStyle");
            }),
            row.WhenAnyValue(x => x.Formula).Subscribe(latex =>
            {
                // A host without a formula control may pass null; formula updates are then
                // ignored.
                if (formula is null) return;
                formula.Visibility = (!string.IsNullOrEmpty(latex)).ToVisibility();
                // An empty formula only hides the control; its previous text is kept, never
                // replaced by an empty string.
                if (!string.IsNullOrEmpty(latex)) formula.Formula = latex;
            }),
            row.WhenAnyValue(x => x.Clause).Subscribe(cited => clause.Text = cited ?? ""),
            box.SubscribeMouseWheel());
    }

    private static bool IsEdit(KeyEventArgs e) => e.Key is Key.Back or Key.Delete;
}
