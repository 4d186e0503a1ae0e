using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

using ReactiveMarbles.ObservableEvents;

using ZalroNo.UI;
using ZalroNo.UI.Controls;
using ZalroNo.Section.Core.ViewModels;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Two-way bind between an enum shown in a view model and the
/// <see cref="SegmentedRadioGroup"/> that lets the user change it.
/// </summary>
internal static class SegmentedChoiceBinding
{
    /// <summary>
    /// Keeps <paramref name="group"/>'s selection showing <paramref name="shown"/>,
    /// and calls <paramref name="commit"/> with the segment the user picks.
    /// </summary>
    public static IDisposable Bind<TEnum>(
        this SegmentedRadioGroup group,
        IObservable<TEnum> shown,
        Action<TEnum> commit) where TEnum : struct, Enum =>
        Bind(group, shown.Select(value => (TEnum?)value), commit);

    /// <summary>
    /// Keeps <paramref name="group"/>'s selection showing <paramref name="shown"/>
    /// (null for none), and calls <paramref name="commit"/> with the segment the user picks.
    /// </summary>
    public static IDisposable Bind<TEnum>(
        this SegmentedRadioGroup group,
        IObservable<TEnum?> shown,
        Action<TEnum> commit) where TEnum : struct, Enum
    {
        // Validates before subscribing, so a group with no segments, or a segment naming no
        // member, throws here rather than on the first pick.
        var members = MembersBySegmentValue<TEnum>(group);

        // The shown value is matched to segment values by member name, so a null clears the
        // selection instead of picking a segment.
        var showing = shown.Subscribe(value =>
        {
            group.SelectedValue = value.HasValue ? value.Value.ToString() : null;
        });
        // Only segments checked at bind time are in the map, so a segment added later that names
        // no member throws KeyNotFoundException on pick.
        var picking = UserSelections(group)
            .Subscribe(segment => commit(members[segment]));

        // Disposing the result ends both directions together; the caller owns it.
        return new CompositeDisposable(showing, picking);
    }

    /// <summary>
    /// Like <see cref="Bind{TEnum}(SegmentedRadioGroup, IObservable{TEnum?}, Action{TEnum})"/>,
    /// but the segment valued <paramref name="noneValue"/> stands for no member.
    /// </summary>
    public static IDisposable BindWithNone<TEnum>(
        SegmentedRadioGroup group,
        string noneValue,
        IObservable<TEnum?> shown,
        Action<TEnum?> commit) where TEnum : struct, Enum
    {
        // The noneValue is left out of the unmatched check, so its segment need not name a member,
        // and it never becomes a map key.
        var members = MembersBySegmentValue<TEnum>(group, noneValue);

        // Unlike Bind, a null selects the none segment rather than leaving the group empty.
        var showing = shown.Subscribe(value => group.SelectedValue = value?.ToString() ?? noneValue);
        // The none test runs before the lookup, so a noneValue that equals a member name still
        // commits null.
        var picking = UserSelections(group)
            .Subscribe(segment => commit(segment == noneValue ? null : members[segment]));

        return new CompositeDisposable(showing, picking);
    }

    /// <summary>
    /// Keeps <paramref name="group"/>'s segments equal to the choices
    /// <paramref name="options"/> emits for the current view model, and
    /// invokes <paramref name="command"/> on that view model with the
    /// designated option when the user picks one.
    /// </summary>
    /// <remarks>
    /// For single-choice groups whose vocabulary lives on the view model
    /// rather than in <see cref="SegmentedRadioGroup.Items"/>. Rebuild when
    /// the DataContext changes because the view is reused across different
    /// view models.
    /// </remarks>
    public static void BindOptions<TViewModel, TOption>(
        this SegmentedRadioGroup group,
        Func<TViewModel, IObservable<System.Collections.Immutable.ImmutableArray<TOption>>> options,
        Func<TOption, string> label,
        Func<TViewModel, ICommand?> command)
        where TViewModel : class
        where TOption : class, IChoiceOption
    {
        // No choices until a view model supplies them.
        var choices = System.Collections.Immutable.ImmutableArray<TOption>.Empty;
        // Each segment is valued with its label (the item itself), the string shown and picked below.
        group.SelectedValuePath = ".";

        // Switch drops the previous view model's stream, so a stale one cannot overwrite choices;
        // a DataContext of another type yields no choices.
        group.WhenAnyValue(view => view.DataContext)
            .Select(value => value is TViewModel view ? options(view) : Observable.Return(System.Collections.Immutable.ImmutableArray<TOption>.Empty))
            .Switch()
            .Subscribe(next =>
            {
                // A default array counts as no choices.
                choices = next.IsDefault ? System.Collections.Immutable.ImmutableArray<TOption>.Empty : next;

                // Reassigning equal labels would rebuild every segment, so
                // the source is replaced only when the labels have changed.
                var labels = choices.Select(label).ToArray();
                // A source that is not a string array is always replaced.
                if (group.ItemsSource is not string[] current
                    || !current.AsSpan().SequenceEqual(labels))
                {
                    group.ItemsSource = labels;
                }

                // The selection follows each option's IsSelected, not the last pick; no designated
                // option means none shown.
                group.SelectedValue = choices.FirstOrDefault(choice => choice.IsSelected) is { } designated
                    ? label(designated)
                    : null;
            });

        // Options are found by label, so when labels repeat only the first one can be picked.
        group.UserSelectionChanged += (_, value) =>
        {
            // No match, no command, or a refused CanExecute skips execution but still runs the
            // re-assert below.
            if (group.DataContext is TViewModel view
                && choices.FirstOrDefault(choice => label(choice) == value) is { } selected
                && command(view) is { } guarded
                && guarded.CanExecute(selected))
            {
                guarded.Execute(selected);
            }

            // Re-assert the designated option whatever the command did, so
            // the group never shows a pick the view model did not take.
            group.SelectedValue = choices.FirstOrDefault(choice => choice.IsSelected) is { } designated
                ? label(designated)
                : null;
        };
    }

    /// <summary>The non-null segment values the user picks.</summary>
    private static IObservable<string> UserSelections(SegmentedRadioGroup group)
    {
        return group.Events()
            .UserSelectionChanged
            .Where(segment => segment is not null)
            .Select(segment => segment!);
    }

    /// <summary>The enum member each of <paramref name="group"/>'s segments names.</summary>
    private static Dictionary<string, TEnum> MembersBySegmentValue<TEnum>(
        SegmentedRadioGroup group,
        string? noneValue = null) where TEnum : struct, Enum
    {
        // Distinct keeps aliased members from producing the same name twice, which would make
        // ToDictionary throw. A segment valued with an alias name that ToString does not return is
        // reported as unmatched.
        var members = Enum.GetValues<TEnum>()
            .Distinct()
            .ToDictionary(member => member.ToString());

        // An empty segment set usually means the inline Items markup never
        // reached the group. Say that, rather than letting the check below
        // report a misleading "no <TEnum> member" for an empty set.
        if (group.Items.Count == 0)
        {
            throw new InvalidOperationException(
                $"Segmented group '{group.Name}' declares no inline SegmentedItems, " +
                $"so it has no segment to map to {typeof(TEnum).Name}.");
        }

        // Keys compare ordinally and case-sensitively, so "steel" does not match a member named
        // Steel.
        var unmatched = group.Items.Select(item => item.Value)
            .Where(value => value != noneValue && !members.ContainsKey(value))
            .ToList();

        if (unmatched.Count > 0)
        {
            // Every unmatched value is listed at once, not just the first.
            throw new InvalidOperationException(
                $"Segmented group '{group.Name}' has segment values that name no {typeof(TEnum).Name} member: " +
                $"{string.Join(", ", unmatched)}.");
        }

        return members;
    }
}
