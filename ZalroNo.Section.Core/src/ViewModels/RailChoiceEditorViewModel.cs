/*
 * Binds one enum setting in the design-check settings slice to a radio group addressed by string
 * keys. The copy object supplies the options, the key-to-enum mapping and the display text. The
 * subclass supplies a getter, a with-setter and an edit-descriptor factory for its own enum.
 * Selection edits flow from SelectedKey through the binder into the store, and the selection note
 * is re-derived from the same slice.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Materials;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// Radio editor for one choice enumeration in the design-check settings.
/// </summary>
/// <remarks>
/// The options, wording, and canonical key order live on
/// <see cref="RailChoiceCopy{TEnum}"/>.
/// </remarks>
public abstract class RailChoiceEditorViewModel<TEnum> : ReactiveObject, IRailChoiceEditor, IDisposable
    where TEnum : struct, System.Enum
{
    private readonly RailChoiceCopy<TEnum> _copy;
    private readonly ScalarSliceBinder<DesignCheckSettingsState> _binder;
    private readonly ScalarField<TEnum> _field;
    private readonly ReadOnlyScalarField<string> _selectionNote;
    private readonly string _scopeNote;

    protected RailChoiceEditorViewModel(
        IEditableState stateStore,
        RailChoiceCopy<TEnum> copy,
        Func<DesignCheckSettingsState, TEnum> get,
        Func<DesignCheckSettingsState, TEnum, DesignCheckSettingsState> set,
        Func<TEnum, EditDescriptor> describeEdit)
    {
        _copy = copy;
        // Read once at construction, so later scope changes on the store are not reflected here.
        _scopeNote = stateStore.SettingScope;
        _binder = ScalarSliceBinder.For(
            stateStore,
            static s => s.DesignCheckSettings,
            static (s, d) => s with { DesignCheckSettings = d },
            this,
            null);
        // The field is registered under the name "SelectedKey" because SelectedKey is the property
        // that exposes it.
        _field = _binder.Value<TEnum>(
            "SelectedKey",
            (_, to) => describeEdit(to),
            DispatchMode.Immediate,
            get,
            set);
        // The note beneath the radios follows the selected value, so it is
        // read through the same binder.
        _selectionNote = _binder.ReadOnly(
            "SelectionNote", d => copy.SelectionNote(get(d)));
    }

    public IReadOnlyList<RailChoiceOption> Options => _copy.Options;
    public string SectionHeader => _copy.SettingTitle;
    public string SelectionNote => _selectionNote.Value;
    public string SourceNote => _copy.SourceNote;
    public string ScopeNote => _scopeNote;
    public IReadOnlyList<Services.StandardTableFigure> SourceFigures => _copy.SourceFigures;
    public RailChoiceRationale Rationale => _copy.Rationale;

    public string? SelectedKey
    {
        // Maps the stored enum back to the key the radio group uses.
        get => _copy.Key(_field.Value);
        set
        {
            // FromKey yields null for a key it does not recognise, including a null key, so that
            // selection leaves the stored value unchanged.
            var parsed = _copy.FromKey(value);
            if (parsed is { } v) _field.Edit(v);
        }
    }

    /// <summary>
    /// The binder is the only disposable this editor holds, and the field and note were both
    /// created from it.
    /// </summary>
    public void Dispose() => _binder.Dispose();
}

/// <summary>The editor for the profiled-bar bond source.</summary>
public sealed class ProfiledBondSourceEditorViewModel
    : RailChoiceEditorViewModel<ProfiledBarBondSource>
{
    /// <summary>
    /// Points the generic editor at the ProfiledBarBondSource member of the settings and its
    /// matching edit descriptor.
    /// </summary>
    public ProfiledBondSourceEditorViewModel(StateStore stateStore)
        : base(
            stateStore,
            ProfiledBondSourceCopy.Rail,
            static d => d.ProfiledBarBondSource,
            static (d, v) => d with { ProfiledBarBondSource = v },
            EditDescriptors.SetProfiledBarBondSource)
    {
    }
}
