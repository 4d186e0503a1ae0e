using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
///     The one warning about every piece that sits wholly outside the outline, offered
///     together so the engineer does not repair them one at a time. Present only while a
///     piece is outside.
///
///     <para>
///         Both options may apply at once. Moving the pieces to their cover and removing them
///         are separate questions with separate answers.
///     </para>
/// </summary>
public partial class ReinforcementOutsidePiecesViewModel : ReactiveObject, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly IReinforcementValidityProvider _validityProvider;
    private readonly ICoverAdequacyService _coverAdequacyService;
    private readonly ICoordinateConventionSource _conventionSource;

    /// <summary>
    /// Zero whenever no piece is outside, so Remove stays disabled while there is nothing to
    /// remove.
    /// </summary>
    [Reactive] private int _count;
    [Reactive] private string _message = string.Empty;

    /// <summary>
    ///     The text of the strip's Move to cover button, or <c>null</c> when there is nothing
    ///     for it to move -- which hides the button rather than leaving it to do nothing when
    ///     pressed. <see cref="MoveToCoverCommand"/> is gated on this being non-null, so the
    ///     button cannot fire for a fix that could not be found.
    /// </summary>
    [Reactive] private string? _moveToCoverLabel;

    /// <summary>
    ///     The text of the strip's Remove button, or <c>null</c> when there is nothing to
    ///     remove. Every piece the warning lists goes.
    /// </summary>
    [Reactive] private string? _removeLabel;

    public ReactiveCommand<Unit, Unit> MoveToCoverCommand { get; }

    public ReactiveCommand<Unit, Unit> RemoveCommand { get; }

    private readonly CompositeDisposable _subscriptions = new();

    public ReinforcementOutsidePiecesViewModel(
        StateStore stateStore,
        IReinforcementValidityProvider validityProvider,
        ICoordinateConventionSource conventionSource,
        ICoverAdequacyService coverAdequacyService)
    {
        _stateStore = stateStore;
        _validityProvider = validityProvider;
        _conventionSource = conventionSource;
        _coverAdequacyService = coverAdequacyService;

        // The gate follows the label, and the label is null whenever TryAll finds no move, so the
        // command cannot run for a fix that does not exist.
        MoveToCoverCommand = ReactiveCommand.Create(MoveAllToCover,
            this.WhenAnyValue(x => x.MoveToCoverLabel).Select(label => label is not null));

        // Gated on Count rather than RemoveLabel. Publish sets both in the same pass, and
        // RemoveLabel is non-null exactly when Count is above zero, so the two agree.
        RemoveCommand = ReactiveCommand.Create(RemoveAll,
            this.WhenAnyValue(x => x.Count).Select(count => count > 0));

        // Restated on every verdict and every convention change, because the message labels pieces
        // in the current convention. Nothing is throttled here, so each emission runs Publish
        // once.
        _validityProvider.Problems
            .Select(_ => Unit.Default)
            .Merge(_conventionSource.ConventionChanged.Select(_ => Unit.Default))
            .Subscribe(_ => Publish())
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    ///     Restate the warning from the validator's last verdict: the count, the button
    ///     labels and the message text.
    /// </summary>
    private void Publish()
    {
        var outside = CurrentOutside();

        // Set before the early return, so an empty verdict drops Count to zero and disables
        // Remove.
        Count = outside.Count;

        if (outside.Count == 0)
        {
            Message = string.Empty;
            MoveToCoverLabel = null;
            RemoveLabel = null;
            return;
        }

        var state = _stateStore.CurrentState;
        Message = ReinforcementValidationStrings.OutsidePiecesLine(outside, LabelsFor(state));

        RemoveLabel = "Remove";
        // TryAll runs here only to decide whether the button shows. MoveAllToCover runs it again
        // against the state at the time of the press.
        MoveToCoverLabel = OutsidePieceCoverMove.TryAll(state, PieceIds(outside), _coverAdequacyService) is null
            ? null
            : "Move to cover";
    }

    /// <summary>
    ///     Move every piece this warning is about onto the cover. One stroke, so
    ///     <c>ApplyState</c> reads back once for the whole of it.
    /// </summary>
    private void MoveAllToCover()
    {
        var pieces = CurrentOutside();
        // Recomputed from the current verdict and state rather than reused from Publish, so the
        // move acts on what is there when the button is pressed.
        var moved = OutsidePieceCoverMove.TryAll(_stateStore.CurrentState, PieceIds(pieces), _coverAdequacyService);
        // The state may have changed since the label was shown. If no move is found now, nothing
        // is dispatched.
        if (moved is null)
        {
            return;
        }

        // One dispatch for every piece, so the whole move is one edit. Bars, strands and slab
        // layers are replaced together from the same computed result.
        _stateStore.DispatchImmediate(
            EditDescriptors.MoveReinforcementLeftOutsideSectionToCover(),
            s => s with
            {
                Reinforcement = moved.Reinforcement,
                Prestressing = moved.Prestressing,
                SlabReinforcement = moved.SlabReinforcement,
            });
    }

    /// <summary>Remove every piece this warning is about.</summary>
    private void RemoveAll()
    {
        var ids = PieceIds(CurrentOutside());
        // No outside pieces means no dispatch, rather than an edit that changes nothing.
        if (ids.Count == 0)
        {
            return;
        }

        // The same ids are checked against bars, strands and slab layers, because a piece can be
        // any of them. A collection that holds none of the ids keeps all its entries.
        _stateStore.DispatchImmediate(
            EditDescriptors.RemoveReinforcementLeftOutsideSection(),
            s => s with
            {
                Reinforcement = WithoutBars(s.Reinforcement, ids),
                Prestressing = WithoutStrands(s.Prestressing, ids),
                SlabReinforcement = s.SlabReinforcement with
                {
                    Layers = s.SlabReinforcement.Layers.RemoveAll(l => ids.Contains(l.Id)),
                },
            });
    }

    private PlacementPieceLabels LabelsFor(ApplicationState state) =>
        new(state.Reinforcement, state.SlabReinforcement, state.Prestressing,
            state.Geometry.OverallHeight, _conventionSource.Current);

    /// <summary>
    ///     The current section pieces wholly outside the outline, each taken once -- the
    ///     message names them all and Move to cover acts on all. Reads the validator's last
    ///     verdict.
    /// </summary>
    private IReadOnlyList<GeometryProblem> CurrentOutside()
    {
        var outside = _validityProvider.Current.OfType<GeometryProblem.Outside>();
        return GeometryProblem.DistinctPieces(outside);
    }

    // ----- naming the pieces one press covers -----

    /// <summary>
    ///     The guids of the pieces a fix is about; the set-based functions then load, check
    ///     and dispatch once no matter how many there are.
    /// </summary>
    private static IReadOnlyList<Guid> PieceIds(IReadOnlyList<GeometryProblem> pieces)
    {
        // Order and any repeats follow the pieces list. The removal helpers call Contains on this
        // list once per entry they test.
        List<Guid> ids = [];
        ids.AddRange(pieces.Select(p => p.PieceId));

        return ids;
    }

    /// <summary>
    ///     The model with these bars removed, across both ways a layout can be expressed:
    ///     an explicit list loses its entries, and a pattern loses whichever of its extras
    ///     are among them. A pattern's own rows are regenerated from its request, so there is
    ///     nothing to remove them from.
    /// </summary>
    private static ReinforcementState WithoutBars(ReinforcementState reinforcement, IReadOnlyList<Guid> ids) =>
        reinforcement with
        {
            Layout = reinforcement.Layout.Match<ReinforcementLayout>(
                e => e with { Bars = e.Bars.RemoveAll(b => ids.Contains(b.Id)) },
                p => p with { Extras = p.Extras.RemoveAll(b => ids.Contains(b.Id)) }),
        };

    /// <summary>
    ///     The model with these strands removed, from discrete strands or smeared slab layers.
    /// </summary>
    private static PrestressingState WithoutStrands(PrestressingState prestressing, IReadOnlyList<Guid> ids) =>
        prestressing.Layout switch
        {
            DiscreteStrands strands => prestressing with
            {
                Layout = strands with { Strands = strands.Strands.RemoveAll(s => ids.Contains(s.Id)) },
            },
            SmearedSlabStrands slab => prestressing with
            {
                Layout = slab with { Layers = slab.Layers.RemoveAll(l => ids.Contains(l.Id)) },
            },

            _ => throw new UnreachableException(
                prestressing.Layout.GetType().Name + " is a prestress layout with no removal arm. " +
                "Add one here, or Remove will report a removal it does not perform."),
        };

    public void Dispose()
    {
        // After this, verdicts and convention changes no longer reach Publish.
        _subscriptions.Dispose();
    }
}
