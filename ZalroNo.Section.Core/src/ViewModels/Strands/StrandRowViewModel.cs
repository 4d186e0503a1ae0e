/*
 * Holds one strand row for a grid. Getters read the latest StrandState held in a RowSource, but
 * setters never change that state: they pass the edit and the row's Id to the owner. The owner
 * later pushes the accepted state back through UpdateFrom, and debonding through UpdateDebonding.
 * The constructor builds reactive pipelines over X, Y, Footprint, CoverResolver, CoverMinimum,
 * FaceJudgement and Kind that derive cover, violation, movability and tooltips. When a
 * StrandFaceJudgement is present, its provided cover, required cover and movability take the place
 * of the resolver's. Dispose ends every pipeline.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Member;
using ZalroNo.Section.DomainObjects.Formatting;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Strands
{
    /// <summary>
    /// One strand in the Strands grid. Edits to X, Y, count, area, stress and
    /// debonding are passed to the owner by Id.
    ///
    /// Cover and its violation state are derived from the row's own fields,
    /// so edits elsewhere in the section do not recompute this row's cover.
    /// </summary>
    public sealed partial class StrandRowViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// UpdateFrom stays silent for a change of 0.0001 or less, yet still stores it. For
        /// example, X moving from 100.0 to 100.00005 replaces the state but raises no change for X.
        /// </summary>
        private const double ValueTolerance = 0.0001;

        /// <summary>
        /// Holds the current StrandState. The getters read Value, and UpdateFrom replaces it with
        /// Emit.
        /// </summary>
        private readonly RowSource<StrandState> _source;
        /// <summary>
        /// Receives every edit, keyed by Id, and supplies the shared fix and ignore commands.
        /// </summary>
        private readonly IStrandRowEdits _owner;
        // Plain field, not RowSource's: UpdateDebonding raises the change for each
        // side itself.
        private DebondedLengths _debonded;

        /// <summary>
        /// A footprint of zero or less makes Cover 0. Without a face judgement, it also makes
        /// CoverMovability null.
        /// </summary>
        [Reactive] private double _footprint;
        [Reactive] private ElementKind _kind = ElementKind.Strand;
        [Reactive] private CoverMinimum _coverMinimum;
        [Reactive] private StrandFaceJudgement? _faceJudgement;
        [Reactive] private IBarCoverResolver _coverResolver;
        /// <summary>
        /// Hides the violation chip without changing IsCoverViolating.
        /// </summary>
        [Reactive] private bool _isSessionIgnored;
        /// <summary>
        /// Cover is 0 whenever CoverResolver is null or Footprint is zero or less.
        /// </summary>
        [ObservableAsProperty] private double _cover;

        public const string CoverSymbol = @"c_{\mathrm{p,near}}";
        public const string CoverColumnHeader = @"c_{\mathrm{p,near}} \; \mathrm{(mm)}";

        [ObservableAsProperty] private BarCoverMovability _coverMovability;
        [ObservableAsProperty] private bool _isCoverViolating;
        [ObservableAsProperty] private bool _showCoverViolationChip;
        [ObservableAsProperty] private string _coverViolationDetail = string.Empty;
        [ObservableAsProperty] private bool _canBeFixed;
        [ObservableAsProperty] private bool _coverIsEditable;
        [ObservableAsProperty] private string _coverColumnTooltip =
            "Clear cover to the nearest concrete face. Editing moves the strand.";
        [ObservableAsProperty] private string _fixCoverViolationTooltip = "Fix cover";
        [Reactive] private bool _hasValidationError;
        [Reactive] private string _validationError = string.Empty;

        public Guid Id { get; }

        internal DebondedLengths Debonded => _debonded;

        public double DebondedLeft_m
        {
            get => _debonded.Left_m;
            // The setter stores nothing, so the getter keeps returning the old length until the
            // owner calls UpdateDebonding.
            set => _owner.EditStrandDebondedLeft(Id, value);
        }

        public double DebondedRight_m
        {
            get => _debonded.Right_m;
            set => _owner.EditStrandDebondedRight(Id, value);
        }

        internal void UpdateDebonding(DebondedLengths lengths)
        {
            var previous = _debonded;
            _debonded = lengths;
            // Compares exactly, unlike UpdateFrom, so any difference raises the change.
            if (previous.Left_m != lengths.Left_m) this.RaisePropertyChanged(nameof(DebondedLeft_m));
            if (previous.Right_m != lengths.Right_m) this.RaisePropertyChanged(nameof(DebondedRight_m));
        }

        public double X
        {
            get => _source.Value.X;
            set => _owner.EditStrandX(Id, value);
        }

        public double Y
        {
            get => _source.Value.Y;
            set => _owner.EditStrandY(Id, value);
        }

        public int StrandCount
        {
            get => _source.Value.StrandCount;
            set => _owner.EditStrandCount(Id, value);
        }

        public double StrandArea
        {
            get => _source.Value.A_p_strand_mm2;
            set => _owner.EditStrandArea(Id, value);
        }

        public double InitialStress
        {
            get => _source.Value.InitialStress_MPa;
            set => _owner.EditStrandInitialStress(Id, value);
        }

        /// <summary>
        /// A null CoverMinimum counts as 0. Without a face judgement, that leaves CoverMovability
        /// null.
        /// </summary>
        private double MinimumCover_mm => CoverMinimum?.Mm ?? 0.0;

        public double DesiredCover
        {
            get => Cover;
            // Edits the strand through a target cover, leaving the owner to work out the new
            // position. The getter has no change notice of its own, so the constructor raises one
            // for every Cover change.
            set => _owner.EditStrandDesiredCover(Id, value);
        }

        public ICommand FixCoverViolationCommand => _owner.FixStrandCoverViolationCommand;
        public ICommand IgnoreCoverViolationCommand => _owner.IgnoreStrandCoverViolationCommand;
        /// <summary>
        /// Passes the row itself, because the owner's commands are shared by all rows and need to
        /// know which strand to act on.
        /// </summary>
        public object CoverViolationCommandParameter => this;
        public string CoverViolationChipName => "Show the cover violation for this strand";
        public string CoverViolationAutomationPrefix => "Strand";
        private readonly CompositeDisposable _subscriptions = new();

        public StrandRowViewModel(StrandState initial, IStrandRowEdits owner)
        {
            Id = initial.Id;
            _source = new RowSource<StrandState>(initial);
            _owner = owner;

            // X and Y raise changes only from UpdateFrom, so Cover is recomputed only after the
            // owner's accepted state arrives, not when the user types.
            _coverHelper = this
                .WhenAnyValue(x => x.X, x => x.Y, x => x.Footprint, x => x.CoverResolver)
                .Select(_ => CoverResolver == null || Footprint <= 0.0
                    ? 0.0
                    : CoverResolver.GetMinClearCover(X, Y, Footprint))
                .ToProperty(this, x => x.Cover)
                .DisposeWith(_subscriptions);

            // A face judgement's movability wins. Otherwise the resolver is asked only when it
            // exists and both the minimum cover and the footprint are positive. In every other
            // case the result is null.
            _coverMovabilityHelper = this
                .WhenAnyValue(x => x.X, x => x.Y, x => x.Footprint, x => x.CoverResolver, x => x.CoverMinimum, x => x.FaceJudgement)
                .Select(_ => FaceJudgement is StrandFaceJudgement judgement
                    ? judgement.Movability
                    : CoverResolver == null || MinimumCover_mm <= 0.0 || Footprint <= 0.0
                        ? null
                        : CoverResolver.MovabilityAt(X, Y, Footprint, MinimumCover_mm))
                .ToProperty(this, x => x.CoverMovability)
                .DisposeWith(_subscriptions);

            // DesiredCover only mirrors Cover, so without this line a control bound to it would
            // show a stale value.
            this.WhenAnyValue(x => x.Cover)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(DesiredCover)))
                .DisposeWith(_subscriptions);

            // Requires a resolver even when a face judgement supplies both covers. A null
            // JudgedMinimum counts as no violation.
            _isCoverViolatingHelper = this
                .WhenAnyValue(x => x.Cover, x => x.CoverMinimum, x => x.CoverResolver, x => x.FaceJudgement)
                .Select(_ => CoverResolver != null && (JudgedMinimum?.IsShortAt(ProvidedCover_mm) ?? false))
                .ToProperty(this, x => x.IsCoverViolating)
                .DisposeWith(_subscriptions);

            _showCoverViolationChipHelper = this
                .WhenAnyValue(x => x.IsCoverViolating, x => x.IsSessionIgnored, (violating, ignored) =>
                    violating && !ignored)
                .ToProperty(this, x => x.ShowCoverViolationChip)
                .DisposeWith(_subscriptions);

            // Watches Kind as well, because the shared formatter names the element kind in its
            // text.
            _coverViolationDetailHelper = this
                .WhenAnyValue(x => x.Cover, x => x.CoverMinimum, x => x.CoverResolver, x => x.FaceJudgement, x => x.Kind)
                .Select(_ => ReinforcementBarViewModel.FormatViolationDetail(
                    ProvidedCover_mm, JudgedMinimum, CoverResolver, Kind))
                .ToProperty(this, x => x.CoverViolationDetail)
                .DisposeWith(_subscriptions);

            // A null movability, such as when there is no resolver, means the violation cannot be
            // fixed.
            _canBeFixedHelper = this
                .WhenAnyValue(x => x.CoverMovability)
                .Select(movability => movability?.CanMove ?? false)
                .ToProperty(this, x => x.CanBeFixed)
                .DisposeWith(_subscriptions);

            // A face judgement blocks editing the cover directly, since the strand must then be
            // moved with X and Y instead.
            _coverIsEditableHelper = this
                .WhenAnyValue(x => x.CanBeFixed, x => x.FaceJudgement)
                .Select(_ => CanBeFixed && FaceJudgement == null)
                .ToProperty(this, x => x.CoverIsEditable)
                .DisposeWith(_subscriptions);

            // Lists CoverMovability, CoverMinimum and Footprint among its triggers because Tooltip
            // and RefusalCover read them.
            _coverColumnTooltipHelper = this
                .WhenAnyValue(x => x.CoverMovability, x => x.CoverMinimum, x => x.Footprint, x => x.Kind, x => x.FaceJudgement)
                .Select(_ => FaceJudgement == null
                    ? Tooltip(Localization.ReinforcementCoverStrings.CoverColumnTooltipFor(Kind))
                    : "Clear cover to the nearest concrete face. A hollow core slab's faces owe different covers, so move the strand with X and Y.")
                .ToProperty(this, x => x.CoverColumnTooltip)
                .DisposeWith(_subscriptions);

            // When moving the strand would give up the producer's test evidence, the movable-case
            // text warns about it instead of saying "Fix cover".
            _fixCoverViolationTooltipHelper = this
                .WhenAnyValue(x => x.CoverMovability, x => x.CoverMinimum, x => x.Footprint, x => x.Kind, x => x.FaceJudgement)
                .Select(_ => Tooltip(FaceJudgement is StrandFaceJudgement { MoveGivesUpTestEvidence: true }
                    ? "Moving a strand makes the pattern Modified: the producer's tests then no longer cover its spacing (EC2 8.10.1.2(1)) or splitting cover (EN 1168 §4.3.1.2.2)."
                    : "Fix cover"))
                .ToProperty(this, x => x.FixCoverViolationTooltip)
                .DisposeWith(_subscriptions);
        }

        /// <summary>
        /// The judged cover wins over the resolver's Cover, so violation checks and detail text use
        /// the face-specific value.
        /// </summary>
        private double ProvidedCover_mm => FaceJudgement is StrandFaceJudgement judgement
            ? judgement.Provided_mm
            : Cover;

        /// <summary>
        /// Wraps the judgement's required cover as an Owed minimum, so it is tested the same way as
        /// a section-wide minimum.
        /// </summary>
        private CoverMinimum JudgedMinimum => FaceJudgement is StrandFaceJudgement judgement
            ? new CoverMinimum.Owed(judgement.Required_mm)
            : CoverMinimum;

        /// <summary>
        /// With a judgement, the refusal text names both placed covers (exposed and every face).
        /// Otherwise it names the single minimum.
        /// </summary>
        internal string RefusalCover => FaceJudgement is StrandFaceJudgement judgement
            ? Localization.ReinforcementCoverStrings.HollowCoreStrandCover(
                judgement.PlacedExposed_mm, judgement.PlacedEveryFace_mm)
            : Localization.ReinforcementCoverStrings.Cover(MinimumCover_mm);

        /// <summary>
        /// A null movability falls back to the movable text. Each refusal case replaces that text
        /// with its own reason.
        /// </summary>
        private string Tooltip(string whenMovable) => CoverMovability?.Match(
            movable: () => whenMovable,
            noPositionInSection: () => Localization.ReinforcementCoverStrings.NoPositionInSection(Kind, RefusalCover, Footprint),
            noPositionNearThisBar: () => Localization.ReinforcementCoverStrings.NoPositionNearThisBar(Kind, RefusalCover),
            castAtSawnFace: () => "The saw left this strand short of splitting cover to the sawn face. It was cast before the slab was sawn, so Fix cover leaves it where it is.") ?? whenMovable;

        /// <summary>
        /// An empty string clears the error. Any other text sets both the message and the flag.
        /// </summary>
        public void SetPlacementFault(string tooltip)
        {
            ValidationError = tooltip;
            HasValidationError = tooltip.Length > 0;
        }

        public StrandState ToState() => _source.Value;

        /// <summary>
        /// Applies a new state and signals only the values that genuinely changed.
        /// Count is an integer, so it compares exactly.
        /// </summary>
        public void UpdateFrom(StrandState state)
        {
            var previous = _source.Value;
            // Emits before raising changes, so handlers and the cover pipelines read the new
            // state.
            _source.Emit(state);

            if (Math.Abs(previous.X - state.X) > ValueTolerance) this.RaisePropertyChanged(nameof(X));
            if (Math.Abs(previous.Y - state.Y) > ValueTolerance) this.RaisePropertyChanged(nameof(Y));
            if (previous.StrandCount != state.StrandCount) this.RaisePropertyChanged(nameof(StrandCount));
            if (Math.Abs(previous.A_p_strand_mm2 - state.A_p_strand_mm2) > ValueTolerance) this.RaisePropertyChanged(nameof(StrandArea));
            if (Math.Abs(previous.InitialStress_MPa - state.InitialStress_MPa) > ValueTolerance) this.RaisePropertyChanged(nameof(InitialStress));
        }

        /// <summary>
        /// Raised after the owner refuses an edit, so the bound control rereads its unchanged
        /// getter and drops the rejected input.
        /// </summary>
        public void NotifyEditRejected(string propertyName) => this.RaisePropertyChanged(propertyName);

        /// <summary>
        /// Formats both coordinates with one decimal in DisplayDecimals.TextCulture, printing X
        /// under the label Y and Y under the label Z.
        /// </summary>
        public override string ToString() =>
            $"Y {X.ToString("F1", DisplayDecimals.TextCulture)}, Z {Y.ToString("F1", DisplayDecimals.TextCulture)}";

        /// <summary>
        /// Ends all the derived-property pipelines, after which those properties stop updating.
        /// </summary>
        public void Dispose() => _subscriptions.Dispose();
    }
}
