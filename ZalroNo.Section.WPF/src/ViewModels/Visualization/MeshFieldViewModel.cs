/*
 * Drives the mesh figure's stress or strain overlay. A redraw is queued on any change of load
 * case, field kind, section, stress results or app settings, or when the Mesh tab becomes
 * selected. Each redraw takes a snapshot of the current kind, section and results, pairs it with
 * the latest load case, and runs Draw, which does the heavy projection and contour build on the
 * task pool. Switch keeps only the newest redraw. Apply then, on the UI thread, either ghosts the
 * last frame, clears it or replaces it. The chosen field and the edge toggle are restored from
 * settings and saved back whenever they change.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization.MeshField;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// The mesh figure's field overlay: popover toggles and legend, plus the FEM contour band geometry,
/// message and legend title/labels, computed off-thread from <see cref="MeshFieldProjection"/> and
/// <see cref="MeshFieldGeometry"/> (timed by <see cref="PerformanceLogger.Time"/>) and applied back on the UI thread.
/// </summary>
public partial class MeshFieldViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Holds every subscription made in the constructor so that Dispose can release them together.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = [];

    /// <summary>
    /// None hides the overlay. Each toggle command switches between None and its own field, so
    /// pressing Stress twice returns to None.
    /// </summary>
    [Reactive] private MeshFieldKind _kind = MeshFieldKind.None;
    [Reactive] private bool _showMeshEdges;

    // ------------------------------------------------ computed/applied
    [Reactive] private IReadOnlyList<MeshFieldBandVisual> _bands = [];
    [Reactive] private IReadOnlyList<MeshFieldLegendRow> _legendRows = [];
    [Reactive] private string _title = string.Empty;
    [Reactive] private string _maximumLabel = string.Empty;
    [Reactive] private string _minimumLabel = string.Empty;
    [Reactive] private string _basisNote = string.Empty;
    [Reactive] private string _message = string.Empty;
    [Reactive] private bool _supportsShading;
    [Reactive] private bool _isGhosted;

    /// <summary>True when <see cref="Kind"/> is Stress.</summary>
    public bool IsShadingStress => Kind == MeshFieldKind.Stress;

    /// <summary>True when <see cref="Kind"/> is Strain.</summary>
    public bool IsShadingStrain => Kind == MeshFieldKind.Strain;

    public ReactiveCommand<Unit, Unit> ToggleStress { get; }

    public ReactiveCommand<Unit, Unit> ToggleStrain { get; }

    /// <summary>
    /// Each queued redraw calls Scheduled on this, and Applied is called with the same ticket once
    /// that redraw's result reaches the UI thread.
    /// </summary>
    internal OwedDraw Owed { get; } = new();

    public MeshFieldViewModel(
        IConcreteSectionProvider sectionProvider,
        IStressResultsProvider stressResults,
        IObservable<LoadCombinationState?> selectedLoadCase,
        IObservable<bool> meshTabSelected,
        IAppSettingsService appSettings)
    {
        // Showing the Mesh tab again redraws the field for what is current now.
        var loadCaseChanged = selectedLoadCase
            .Select(_ => Unit.Default)
            .Merge(meshTabSelected.Where(selected => selected).Select(_ => Unit.Default));
        // WhenAnyValue also emits when it is subscribed, so a redraw is queued as soon as the
        // pipeline attaches.
        var kindChanged = this.WhenAnyValue(x => x.Kind)
            .Select(_ => Unit.Default);
        var sectionChanged = sectionProvider.Section
            .Select(_ => Unit.Default);
        var computedResultsChanged = stressResults.StressResults
            .Select(_ => Unit.Default);
        // Any settings change, not just one particular setting, queues a redraw.
        var compressionOnlyChanged = appSettings.Changed
            .Select(s => Unit.Default);

        ToggleStress = ReactiveCommand.Create(() => { Kind = Kind == MeshFieldKind.Stress ? MeshFieldKind.None : MeshFieldKind.Stress; });
        ToggleStrain = ReactiveCommand.Create(() => { Kind = Kind == MeshFieldKind.Strain ? MeshFieldKind.None : MeshFieldKind.Strain; });

        // IsShadingStress and IsShadingStrain are computed from Kind, so their change
        // notifications have to be raised by hand whenever Kind changes.
        this.WhenAnyValue(x => x.Kind)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(IsShadingStress));
                this.RaisePropertyChanged(nameof(IsShadingStrain));
            })
            .DisposeWith(_subscriptions);

        // Kind, section and results are captured when the trigger fires, so Draw works from one
        // consistent set. WithLatestFrom drops triggers until selectedLoadCase has emitted at
        // least once. Defer runs Draw only when Switch subscribes to it. Switch discards a draw
        // still in progress when a newer trigger arrives, so a slow contour build never overwrites
        // a newer frame.
        loadCaseChanged.Merge(kindChanged).Merge(sectionChanged).Merge(computedResultsChanged).Merge(compressionOnlyChanged)
            .Select(_ => (
                ticket: Owed.Scheduled(!sectionProvider.CurrentSection.InFlight && !stressResults.CurrentResults.InFlight),
                kind: Kind,
                section: sectionProvider.CurrentSection.Ghost,
                sectionInFlight: sectionProvider.CurrentSection.InFlight,
                results: stressResults.CurrentResults.Ghost))
            .WithLatestFrom(selectedLoadCase, (x, loadCase) => (x.ticket, x.kind, loadCase, x.section, x.sectionInFlight, x.results))
            .Select(x => Observable.Defer(() => Draw(x.kind, x.loadCase, x.section, x.sectionInFlight, x.results)).Select(t => (t.Drawing, t.Message, t.Hold, x.ticket)))
            .Switch()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(t =>
            {
                // Apply runs before Applied, so the ticket is settled only after the properties
                // hold the new frame.
                Apply(t.Drawing, t.Message, t.Hold);
                Owed.Applied(t.ticket);
            })
            .DisposeWith(_subscriptions);

        // Persisted view state: restore once, before the save subscription below attaches.
        var restored = appSettings.MeshFieldView;
        // Kind is set after the redraw pipeline is attached, so restoring it queues a draw for the
        // restored field through kindChanged.
        Kind = restored.Field;
        ShowMeshEdges = restored.ShowMeshEdges;

        // Saves both values together whenever either one changes, and also once on attaching, with
        // the restored values.
        this.WhenAnyValue(x => x.Kind, x => x.ShowMeshEdges)
            .Subscribe(_ => appSettings.SetMeshFieldView(new MeshFieldViewSettings
            {
                Field = Kind,
                ShowMeshEdges = ShowMeshEdges,
            }))
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Checks the snapshot in this order: no field chosen, section not ready (hold), load case not
    /// drawable, case withheld, case not evaluated yet (hold), no Concrete material. The projection
    /// runs off-thread only when every check passes. A null drawing that carries a message clears
    /// the bands and shows that text.
    /// </summary>
    private static IObservable<(MeshFieldDrawing? Drawing, string? Message, bool Hold)> Draw(MeshFieldKind kind, LoadCombinationState loadCase, ConcreteSection? section, bool sectionInFlight, SlsStressResults? results)
    {
        if (kind == MeshFieldKind.None)
        {
            return Just(null, false);
        }

        // Never report "not computed" while the section compute is mid-flight:
        // hold the last frame faintly until the real answer arrives instead.
        if (sectionInFlight || section is null)
        {
            return Just(null, true);
        }

        string? whyNotDrawable = MeshFieldCopy.WhyNotDrawable(loadCase);
        if (whyNotDrawable is not null)
        {
            return Just(whyNotDrawable, false);
        }

        // Both the outcomes and the evaluated fields are keyed by the load case's Id.
        Guid demandVectorId = loadCase.Id;
        if (results?.Outcomes.TryGetValue(demandVectorId, out var outcome) == true && outcome is SlsCaseOutcome.Withheld withheld)
        {
            return Just(withheld.DisclosureReason, false);
        }

        // Missing results, or no evaluated field for this case, are treated as still computing, so
        // the last frame is held rather than cleared.
        if (results is null || !results.Evaluated.TryGetValue(demandVectorId, out var field))
        {
            return Just(null, true);
        }

        // Only the first Concrete material found among the concrete geometries is passed to the
        // projection.
        var concrete = section.ConcreteGeometries.Select(g => g.Material).OfType<Concrete>().FirstOrDefault();
        if (concrete is null)
        {
            return Just("The whole concrete section is cracked under this load case, so there is no concrete stress field to show. The reinforcement carries the full action.", false);
        }

        // Bounds are taken on the calling thread, before the build moves to the task pool.
        var bounds = MeshFigureGeometry.BoundsOf(section);
        return Observable
            .Start(() =>
            {
                using (PerformanceLogger.Time("SectionVis.ComputeMeshField"))
                {
                    // A null render model produces the same message as a missing concrete
                    // material.
                    var renderModel = MeshFieldProjection.Compute(field, kind, concrete);
                    return renderModel is null
                        ? (null as MeshFieldDrawing, "The whole concrete section is cracked under this load case, so there is no concrete stress field to show. The reinforcement carries the full action.", false)
                        : (MeshFieldGeometry.Build(renderModel, bounds), null, false);
                }
            }, RxSchedulers.TaskpoolScheduler)
            .Catch<(MeshFieldDrawing?, string, bool), Exception>(ex =>
            {
                // A failed build clears the overlay and shows no message. Catching the error here
                // keeps it from ending the outer redraw stream.
                Log.Warning(ex, "Mesh field contour build failed");
                return Just(null, false);
            });
    }

    /// <summary>
    /// Wraps an immediate result that has no drawing. A hold of true ghosts the last frame; false
    /// clears the frame and shows the message.
    /// </summary>
    internal static IObservable<(MeshFieldDrawing?, string?, bool)> Just(string? message, bool hold = false) => Observable.Return<(MeshFieldDrawing?, string?, bool)>((null, message, hold));

    private void Apply(MeshFieldDrawing? drawing, string? message, bool hold)
    {
        // A hold leaves Message, the bands and the legend all untouched.
        if (hold)
        {
            // Ghost the last frame; bands and legend stay as last computed.
            IsGhosted = true;
            return;
        }

        IsGhosted = false;
        Message = message;
        // With no drawing, the bands, legend and labels are cleared, and only the message remains
        // to explain why.
        if (drawing is null)
        {
            Bands = null!;
            LegendRows = null!;
            Title = string.Empty;
            MaximumLabel = string.Empty;
            MinimumLabel = string.Empty;
            BasisNote = string.Empty;
            return;
        }

        Bands = drawing.Bands;
        LegendRows = drawing.LegendRows;
        Title = drawing.Title;
        MaximumLabel = drawing.MaximumLabel;
        MinimumLabel = drawing.MinimumLabel;
        BasisNote = drawing.BasisNote;
    }

    /// <summary>
    /// Ends every pipeline, including the settings save.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
