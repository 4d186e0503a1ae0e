using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Text.RegularExpressions;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Core;
using ZalroNo.Section.Core.Projections;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

public partial class BasicLoadsViewModel
{
    /// <summary>A duplicate-load group: the keeper and the loads that consolidate into it.</summary>
    internal record DuplicateGroup(BasicLoadState Keeper, ImmutableList<BasicLoadState> Duplicates);

    public record LoadActionKindOption(LoadActionKind Kind, string Description);

    public record ImposedCategoryOption(ImposedCategory Category, string ShortName, string Description);

    public record LoadingConditionOption(LoadingCondition Condition, string Label);

    public record SnowClassOption(SnowClass Class, string ShortName, string Description);

    /// <summary>Snow-class picker options for the given classes.</summary>
    public static IReadOnlyList<SnowClassOption> BuildSnowClassOptions(IReadOnlyList<SnowClass> classes) =>
        [.. classes.Select(c => new SnowClassOption(
            c,
            LoadActionDisplay.SnowClassShortName(c),
            LoadActionDisplay.SnowClassDescription(c)))];

    /// <summary>Edits route through <see cref="Load(Guid)"/> — the current state — rather than
    /// capturing a row VM, so they apply to the state as it is now.</summary>
    internal void UpdateRow(EditDescriptor edit, Guid rowId, Func<BasicLoadState, BasicLoadState> transform) =>
        _binder.UpdateRow(edit, rowId, transform);

    internal void EditName(Guid rowId, string newName)
    {
        if (Load(rowId) is not { } load) return;
        // An unchanged name returns the load as it is.
        UpdateRow(EditDescriptors.RenameLoadCase(load.Name, newName), rowId, s => s.Name == newName ? s : s with { Name = newName });
    }

    /// <summary>Re-defaults the action on kind change; a same-kind write is a no-op.</summary>
    internal void EditKind(Guid rowId, LoadActionKind newKind)
    {
        if (Load(rowId) is not { } load) return;
        // A new kind replaces the whole action with the annex default, discarding any category,
        // class or custom factors of the old action.
        UpdateRow(EditDescriptors.EditLoadType(load.Name), rowId, s =>
            LoadActionDefaults.KindOf(s.Action) != newKind
                ? s with { Action = LoadActionDefaults.DefaultFor(newKind, CurrentNaCode) }
                : s);
    }

    internal void EditN_kN(Guid rowId, double value)
    {
        if (Load(rowId) is not { } load) return;
        // A value within 1e-9 of the current one leaves the load unchanged. The same tolerance
        // applies to every magnitude and ψ edit.
        UpdateRow(EditDescriptors.EditLoadN(load.Name, load.N_kN, value), rowId, s =>
            Math.Abs(s.N_kN - value) < 1e-9 ? s : s with { N_kN = value });
    }

    /// <summary>Moment and shear descriptors carry the current coordinate convention.</summary>
    internal void EditMx_kNm(Guid rowId, double value)
    {
        if (Load(rowId) is not { } load) return;
        UpdateRow(EditDescriptors.EditLoadMx(_conventions.Current, load.Name, load.Mx_kNm, value), rowId, s =>
            Math.Abs(s.Mx_kNm - value) < 1e-9 ? s : s with { Mx_kNm = value });
    }

    internal void EditMy_kNm(Guid rowId, double value)
    {
        if (Load(rowId) is not { } load) return;
        UpdateRow(EditDescriptors.EditLoadMy(_conventions.Current, load.Name, load.My_kNm, value), rowId, s =>
            Math.Abs(s.My_kNm - value) < 1e-9 ? s : s with { My_kNm = value });
    }

    internal void EditVx_kN(Guid rowId, double value)
    {
        if (Load(rowId) is not { } load) return;
        UpdateRow(EditDescriptors.EditLoadVx(_conventions.Current, load.Name, load.Vx_kN, value), rowId, s =>
            Math.Abs(s.Vx_kN - value) < 1e-9 ? s : s with { Vx_kN = value });
    }

    internal void EditVy_kN(Guid rowId, double value)
    {
        if (Load(rowId) is not { } load) return;
        UpdateRow(EditDescriptors.EditLoadVy(_conventions.Current, load.Name, load.Vy_kN, value), rowId, s =>
            Math.Abs(s.Vy_kN - value) < 1e-9 ? s : s with { Vy_kN = value });
    }

    internal void EditT_kNm(Guid rowId, double value)
    {
        if (Load(rowId) is not { } load) return;
        UpdateRow(EditDescriptors.EditLoadT(load.Name, load.T_kNm, value), rowId, s =>
            Math.Abs(s.T_kNm - value) < 1e-9 ? s : s with { T_kNm = value });
    }

    internal void EditImposedCategory(Guid rowId, ImposedCategory newCategory)
    {
        if (Load(rowId) is not { } load) return;
        UpdateRow(
            EditDescriptors.SetImposedCategory(load.Name, LoadActionDisplay.ImposedCategoryShortName(newCategory)), rowId,
            s => s.Action is LoadAction.Imposed imposed && imposed.Category != newCategory
                ? s with { Action = new LoadAction.Imposed(newCategory) }
                : s);
    }

    // The current state's load with the given id.
    private BasicLoadState? Load(Guid rowId) =>
        _stateStore.CurrentState.BasicLoads.Items.FirstOrDefault(bl => bl.Id == rowId);

    /// <summary>Sets the load's loading-condition overlay.</summary>
    internal void EditLoadingCondition(Guid rowId, LoadingCondition condition)
    {
        if (Load(rowId) is not { } load) return;
        UpdateRow(
            EditDescriptors.SetLoadingCondition(load.Name, LoadingConditionCopy.Of(condition)), rowId,
            s => s.LoadingCondition == condition ? s : s with { LoadingCondition = condition });
    }

    internal void EditSnowClass(Guid rowId, SnowClass newClass)
    {
        if (Load(rowId) is not { } load) return;
        UpdateRow(
            EditDescriptors.SetSnowClass(load.Name, LoadActionDisplay.SnowClassShortName(newClass)),
            rowId,
            s => s.Action is LoadAction.Snow snow && snow.Class != newClass
                ? s with { Action = new LoadAction.Snow(newClass) }
                : s);
    }

    /// <summary>The override tracker's message as the receipt strip reads it.</summary>
    public string PsiOverrideReceiptLabel => _psiOverrides.ReceiptLabel;

    /// <summary>The origin action the override panel's revert restores — null once the row has
    /// left the view-local tracker.</summary>
    internal LoadAction? PsiOverrideOriginFor(Guid rowId) => _psiOverrides.OriginFor(rowId);

    // Shared route for every ψ edit: the descriptor reads the factors resolved for the current
    // load, and the override tracker converts the row.
    private void EditPsi(
        Guid rowId,
        Func<BasicLoadState, (double Psi0, double Psi1, double Psi2), EditDescriptor> describe,
        Func<LoadAction.Custom, LoadAction.Custom> component)
    {
        if (Load(rowId) is not { } load) return;
        var annex = CurrentNationalAnnex;
        // Only variable actions carry ψ factors; any other action passes (0, 0, 0) to the
        // descriptor as the prior values.
        var psi = load.Action.IsVariable() ? LoadActionPsiResolver.Resolve(load.Action, annex) : default;
        // The annex is read once, so the descriptor and the conversion resolve against the same
        // national annex.
        UpdateRow(describe(load, psi), rowId, s => _psiOverrides.Convert(rowId, s, annex, component));
        // Republished after every ψ edit so the count, label and row badges reflect the tracker's
        // conversion.
        RepublishPsiOverrides();
    }

    internal void EditPsi0(Guid rowId, double value) => EditPsi(rowId,
        (load, psi) => EditDescriptors.EditLoadPsi0(load.Name, psi.Psi0, value),
        c => Math.Abs(c.Psi0 - value) < 1e-9 ? c : c with { Psi0 = value });

    internal void EditPsi1(Guid rowId, double value) => EditPsi(rowId,
        (load, psi) => EditDescriptors.EditLoadPsi1(load.Name, psi.Psi1, value),
        c => Math.Abs(c.Psi1 - value) < 1e-9 ? c : c with { Psi1 = value });

    internal void EditPsi2(Guid rowId, double value) => EditPsi(rowId,
        (load, psi) => EditDescriptors.EditLoadPsi2(load.Name, psi.Psi2, value),
        c => Math.Abs(c.Psi2 - value) < 1e-9 ? c : c with { Psi2 = value });

    /// <summary>Restores the recorded origin action through the ordinary edit route, then
    /// republishes via <see cref="RepublishPsiOverrides"/>.</summary>
    internal void RevertPsiOverride(Guid rowId)
    {
        if (Load(rowId) is not { } load) return;
        // TakeOrigin removes the record as it returns it; a row that was never tracked has nothing
        // to revert.
        if (_psiOverrides.TakeOrigin(rowId) is not { } origin) return;
        UpdateRow(
            EditDescriptors.RevertPsiFactors(load.Name, LoadActionDisplay.ShortName(origin)), rowId, s => s with { Action = origin });
        RepublishPsiOverrides();
    }

    /// <summary>Every tracked override returns to its origin action, each through
    /// RevertPsiOverride.</summary>
    [ReactiveCommand]
    private void RevertAllPsiOverrides()
    {
        foreach (var rowId in _psiOverrides.RowIds)
            RevertPsiOverride(rowId);
    }

    /// <summary>Prunes the tracker against the custom rows, publishes the count and label, and
    /// lets every row re-read its override badge.</summary>
    private void RepublishPsiOverrides()
    {
        // The predicate holds only for rows that are still present and still custom.
        _psiOverrides.Prune(rowId => BasicLoads.FirstOrDefault(r => r.Id == rowId)?.IsCustom == true);
        PsiOverrideCount = _psiOverrides.Count;
        this.RaisePropertyChanged(nameof(PsiOverrideReceiptLabel));
        foreach (var row in BasicLoads)
            row.RaisePsiOverrideChanged();
    }

    /// <summary>
    /// Generates a unique duplicate name by appending " (2)", " (3)", etc.
    /// If the name already has a number suffix, increments it instead.
    /// </summary>
    private string GenerateDuplicateName(string originalName)
    {
        // Names come from the row view models, and the set compares them case-sensitively.
        var existingNames = BasicLoads.Select(bl => bl.Name).ToHashSet();

        // Check if name already has a number suffix pattern: "Name (N)" or "Name N"
        var match = Regex.Match(originalName, @"^(.+?)\s+(\d+)$");
        // A trailing bare number counts up from itself: "Load 3" becomes "Load 4", or "Load 5" if
        // "Load 4" is taken. "Load (2)" fails this pattern because of the closing parenthesis and
        // falls to the next one.
        if (match.Success)
        {
            var baseName = match.Groups[1].Value;
            var startNumber = int.Parse(match.Groups[2].Value) + 1;
            while (true)
            {
                var candidateName = $"{baseName} {startNumber}";
                if (!existingNames.Contains(candidateName))
                    return candidateName;
                startNumber++;
            }
        }

        // "Load (2)" becomes "Load (3)", skipping any number already taken.
        var parenMatch = Regex.Match(originalName, @"^(.+?)\s+\((\d+)\)$");
        if (parenMatch.Success)
        {
            var baseName = parenMatch.Groups[1].Value;
            var startNumber = int.Parse(parenMatch.Groups[2].Value) + 1;
            while (true)
            {
                var candidateName = $"{baseName} ({startNumber})";
                if (!existingNames.Contains(candidateName))
                    return candidateName;
                startNumber++;
            }
        }

        // No existing suffix - append " (2)"
        var suffixNumber = 2;
        // A name with no suffix starts at 2: "Load" becomes "Load (2)".
        while (true)
        {
            var candidateName = $"{originalName} ({suffixNumber})";
            if (!existingNames.Contains(candidateName))
                return candidateName;
            suffixNumber++;
        }
    }

    [ReactiveCommand]
    private void AddBasicLoad()
    {
        // Numbered from the row count: three rows give "Load 4", whatever names those rows hold.
        var newBasicLoadNumber = BasicLoads.Count + 1;
        var newState = BasicLoadState.Create(
            $"Load {newBasicLoadNumber}",
            new LoadAction.Permanent(),
            0, 0, 0, 0, 0, 0);
        _stateStore.DispatchImmediate(EditDescriptors.AddLoadCase(), s => s with
        {
            BasicLoads = s.BasicLoads.AddBasicLoad(newState),
        });
    }

    [ReactiveCommand]
    private void RemoveBasicLoad(BasicLoadRowViewModel? basicLoad)
    {
        if (basicLoad != null)
            RemoveBasicLoadById(basicLoad.Id);
    }

    /// <summary>Removes a load by its <see cref="BasicLoadState.Id"/>. The edit is resolved
    /// against current state before removal.</summary>
    internal void RemoveBasicLoadById(Guid id)
    {
        if (Load(id) is not { } load) return;
        _stateStore.DispatchImmediate(
            EditDescriptors.RemoveLoadCase(load.Name),
            s => s.RemoveBasicLoads([id]));
    }

    /// <summary>One edit for the whole selection.</summary>
    [ReactiveCommand]
    private void DeleteSelectedBasicLoads(IReadOnlyList<object?>? items)
    {
        var basicLoads = items?.OfType<BasicLoadRowViewModel>().ToList() ?? [];
        if (basicLoads.Count == 0) return;
        var toRemoveIds = basicLoads.Select(bl => bl.Id).ToHashSet();
        _stateStore.DispatchImmediate(
            EditDescriptors.RemoveSelectedLoadCases(),
            s => s.RemoveBasicLoads(toRemoveIds));
    }

    [ReactiveCommand]
    private void DuplicateBasicLoad(BasicLoadRowViewModel? basicLoad)
    {
        if (basicLoad == null)
            return;

        var sourceBasicLoad = _stateStore.CurrentState.BasicLoads.Items.FirstOrDefault(bl => bl.Id == basicLoad.Id);
        if (sourceBasicLoad == null)
            return;

        var newName = GenerateDuplicateName(sourceBasicLoad.Name);
        // The copy keeps every field of the source except a fresh id and the new name.
        var duplicateState = sourceBasicLoad with
        {
            Id = Guid.NewGuid(),
            Name = newName
        };

        // Select the duplicate once it is delivered.
        _selectionBinder.SelectOnDelivery(duplicateState.Id);

        var currentItems = _stateStore.CurrentState.BasicLoads.Items;
        var sourceIndex = currentItems.FindIndex(bl => bl.Id == basicLoad.Id);
        // Inserts directly after the source; if the source is no longer in the current list,
        // appends instead.
        var insertIndex = sourceIndex >= 0 ? sourceIndex + 1 : currentItems.Count;

        // Dispatched after SelectOnDelivery, so the pending selection is already registered when
        // the new row is delivered.
        _stateStore.DispatchImmediate(
            EditDescriptors.DuplicateLoadCase(sourceBasicLoad.Name),
            s => s with
            {
                BasicLoads = s.BasicLoads with
                {
                    Items = s.BasicLoads.Items.Insert(insertIndex, duplicateState)
                }
            });
    }

    [ReactiveCommand]
    private void DismissDuplicateLoadsBanner() => _duplicateBanner.Dismiss();

    // Every group in one edit, one Undo.
    [ReactiveCommand]
    private void ConsolidateDuplicateLoads()
    {
        if (_duplicateGroups.Count == 0) return;
        // Captures the groups held now. The keeper sums come from the load values stored in these
        // groups, not re-read from the state the transform receives.
        var groups = _duplicateGroups;
        _stateStore.DispatchImmediate(
            EditDescriptors.ConsolidateDuplicateLoadCases(),
            s => ApplyConsolidation(s, groups));
    }


    /// <summary>Consolidates each duplicate group into its keeper: the keeper carries the sum of
    /// the magnitudes (force, Mx, My, Vx, Vy, T; everything else stays the keeper's), and every
    /// combination factor referencing a group member collapses onto the keeper as the sum of the
    /// present factors divided by the group size. <c>internal static</c> for unit-test access.</summary>
    internal static ApplicationState ApplyConsolidation(
        ApplicationState s,
        ImmutableList<DuplicateGroup> groups)
    {
        // An empty group list returns the same state instance.
        if (groups.Count == 0) return s;
        var keeperUpdates = new Dictionary<Guid, BasicLoadState>();
        var groupByKeeper = new Dictionary<Guid, ImmutableList<Guid>>();
        var duplicateIds = new HashSet<Guid>();
        foreach (var (keeper, duplicates) in groups)
        {
            keeperUpdates[keeper.Id] = keeper with
            {
                N_kN = keeper.N_kN + duplicates.Sum(d => d.N_kN),
                Mx_kNm = keeper.Mx_kNm + duplicates.Sum(d => d.Mx_kNm),
                My_kNm = keeper.My_kNm + duplicates.Sum(d => d.My_kNm),
                Vx_kN = keeper.Vx_kN + duplicates.Sum(d => d.Vx_kN),
                Vy_kN = keeper.Vy_kN + duplicates.Sum(d => d.Vy_kN),
                T_kNm = keeper.T_kNm + duplicates.Sum(d => d.T_kNm),
            };
            groupByKeeper[keeper.Id] = duplicates.Select(d => d.Id).ToImmutableList();
            foreach (var d in duplicates) duplicateIds.Add(d.Id);
        }
        // Duplicates drop out and each keeper is replaced in place, so the remaining loads keep
        // their order.
        var keptItems = s.BasicLoads.Items
            .Where(bl => !duplicateIds.Contains(bl.Id))
            .Select(bl => keeperUpdates.TryGetValue(bl.Id, out var updated) ? updated : bl)
            .ToImmutableList();
        var updatedCombos = s.LoadCombinations.Items.Select(combo =>
        {
            var factors = combo.Factors;
            foreach (var (keeperId, dupIds) in groupByKeeper)
            {
                // Worked example: keeper N 10 with duplicates N 5 and 5 becomes N 20. A
                // combination with factors keeper 1.35, first duplicate 1.35 and second absent
                // gets keeper (1.35 + 1.35) / 3 = 0.9, because an absent factor counts as zero
                // against the group size.
                var N = 1 + dupIds.Count;
                var sum = 0.0;
                var anyPresent = false;
                if (factors.TryGetValue(keeperId, out var kd)) { sum += kd; anyPresent = true; }
                foreach (var dupId in dupIds)
                {
                    if (factors.TryGetValue(dupId, out var d)) { sum += d; anyPresent = true; }
                    // Duplicate ids leave every combination, whether or not they had a factor in
                    // it.
                    factors = factors.Remove(dupId);
                }
                // If no group member appears in a combination, the keeper gets no factor there
                // rather than a zero entry.
                if (anyPresent) factors = factors.SetItem(keeperId, sum / N);
            }
            return combo with { Factors = factors };
        }).ToImmutableList();
        return s with
        {
            BasicLoads = s.BasicLoads with { Items = keptItems },
            LoadCombinations = s.LoadCombinations with { Items = updatedCombos },
        };
    }

    /// <summary>Groups the permanent loads by their force key.</summary>
    internal static ImmutableList<DuplicateGroup> PermanentDuplicateGroups(BasicLoadsState basicLoadsState) =>
        [.. DuplicateGroupsProjection.Group<BasicLoadState, DuplicateGroupsProjection.ForceKey>(
                basicLoadsState.Items.Where(l => l.Action is LoadAction.Permanent),
                DuplicateGroupsProjection.ForceKey.Of)
            .Select(g => new DuplicateGroup(g.Item1, g.Item2))];

    /// <summary>A single group names its loads; several report the group and load counts.
    /// Wording lives in Projections/DuplicateBannerCopy.</summary>
    private static string FormatDuplicateMessage(ImmutableList<DuplicateGroup> groups) =>
        groups.Count == 1
            ? DuplicateBannerCopy.CharacteristicLoads(
                groups[0].Duplicates.Select(d => d.Name).ToList(),
                groups[0].Keeper.Name)
            : DuplicateBannerCopy.CharacteristicLoadGroups(
                groups.Count,
                groups.Sum(g => 1 + g.Duplicates.Count));
}
