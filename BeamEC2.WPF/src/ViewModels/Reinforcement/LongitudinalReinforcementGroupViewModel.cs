/*
 * Edits one longitudinal reinforcement group of the current beam and keeps a cover warning up to
 * date for it. The incoming group stream fills local copies of each input, and the UI binds to
 * those copies. Each setter stores the new value, runs validation and, only when it passes, builds
 * a replacement reinforcement option from the current beam model and hands it to the reinforcement
 * service. The cover warning is recomputed from the group, the beam, the Z input mode and the
 * dismissed flag. A separate display Z converts between bar-centre Z and free cover, depending on
 * the input mode in the settings service.
 */
using System;
using System.Linq;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Model;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Helpers;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using UnitsNet;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Serilog;

namespace BeamEC2.WPF.ViewModels.Reinforcement
{
    public class LongitudinalReinforcementGroupViewModel : ReinforcementGroupViewModelBase, IDisposable
    {
        private readonly ModelService _modelService;
        private readonly ReinforcementService _reinforcementService;
        private readonly SettingsService _settingsService;

        /// <summary>
        /// Holds the latest group from the stream passed to the constructor; every setter builds
        /// its replacement from this value, not from the local fields.
        /// </summary>
        private readonly ObservableAsPropertyHelper<LongitudinalReinforcementGroup> _longitudinalReinforcementGroup;

        // Cover warning: recomputed live as cover / diameter / anchorage inputs change.
        private readonly ObservableAsPropertyHelper<string?> _coverWarning;
        /// <summary>
        /// Derived from the same warning stream as the text, so it is true exactly when a warning
        /// string exists.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _hasCoverWarning;
        public string? CoverWarning => _coverWarning.Value;
        public bool HasCoverWarning => _hasCoverWarning.Value;

        /// <summary>
        /// Collects the cover-warning helpers and the input-mode subscription so that Dispose
        /// releases them together.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();

        public LongitudinalReinforcementGroupViewModel(
            IObservable<LongitudinalReinforcementGroup> longitudinalReinforcementGroup,
            ModelService modelService,
            ReinforcementService reinforcementService,
            SettingsService? settingsService = null)
            : base(new LongitudinalReinforcementValidator(), string.Empty)
        {
            _modelService = modelService;
            _reinforcementService = reinforcementService;
            // When no settings service is passed in, it is resolved from the service locator, so
            // one must be registered there before this view model is built.
            _settingsService = settingsService ?? Splat.Locator.Current.GetService<SettingsService>()!;
            _longitudinalReinforcementGroup = longitudinalReinforcementGroup
                .ToProperty(this, x => x.LongitudinalReinforcementGroup);

            // Produces a value only after the group and the beam model are both non-null and each
            // of the four sources has emitted at least once; after that, a change in any source
            // recomputes the warning.
            var coverWarnings = this.WhenAnyValue(x => x.LongitudinalReinforcementGroup)
                .Where(group => group != null)
                .CombineLatest(
                    _modelService.WhenAnyValue(x => x.BeamModel).Where(beam => beam != null),
                    _settingsService.WhenAnyValue(x => x.ReinforcementZInputMode),
                    _reinforcementService.WhenAnyValue(x => x.IsCoverFixDismissed),
                    (group, beam, inputMode, dismissed) => dismissed ? null
                        : CoverFixText.Warning(beam, group, inputMode == ReinforcementZInputMode.FreeCover))
                .Catch<string?, Exception>(ex =>
                {
                    // Any exception from the warning computation is logged, and the stream is
                    // replaced by a single null, so the property shows no warning instead of
                    // failing.
                    Log.Error(ex, "Cover warning for a longitudinal reinforcement group could not be computed.");
                    return Observable.Return(null as string);
                });

            // The warning stream is turned into a property twice, so each helper subscribes to it
            // and computes the warning on its own.
            _coverWarning = coverWarnings.ToProperty(this, x => x.CoverWarning);
            _hasCoverWarning = coverWarnings.Select(warning => warning != null).ToProperty(this, x => x.HasCoverWarning);

            _disposables.Add(_coverWarning);
            _disposables.Add(_hasCoverWarning);

            // Re-raise in reaction to the Z-input mode being switched.
            _disposables.Add(_settingsService
                .WhenAnyValue(x => x.ReinforcementZInputMode)
                .Skip(1)
                .Subscribe(_ =>
                {
                    // The stored distance to edge does not change when the mode switches; only its
                    // displayed form and the validation that depends on the mode do.
                    this.RaisePropertyChanged(nameof(DisplayedZ));
                    this.RaisePropertyChanged(nameof(IsFreeCoverInputMode));
                    RaiseValidation(nameof(DisplayedZ));
                    RaiseValidation(nameof(Diameter));
                }));

            FlipCommand = CreateObservableCommand(() =>
            {
                // Flip swaps the two end anchorages in a single replacement, and the updated
                // option goes to the reinforcement service like any other edit.
                var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                    LongitudinalReinforcementGroup.UpdateWith(
                        rightAnchorage: LeftAnchorage,
                        leftAnchorage: RightAnchorage));
                _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
            }, nameof(FlipCommand));

            // Copies the incoming group into the backing fields directly rather than through the
            // setters, so loading a group does not push the same values back to the service.
            this.WhenAnyValue(x => x.LongitudinalReinforcementGroup)
                .Where(x => x != null)
                .Do(longGroup =>
                {
                    _x0 = longGroup.X0;
                    _x1 = longGroup.X1;
                    _distanceToEdge = longGroup.DistanceToEdge;
                    _steelGrade = longGroup.ReinforcementQuality;
                    _reinforcementType = longGroup.ReinforcementType;
                    _a = longGroup.a;
                    _b = longGroup.b;
                    _R = longGroup.R;
                    _diameter = longGroup.Diameter;
                    _numberOfBars = longGroup.NumberOfBars;
                    _spacing = longGroup.Spacing;
                    _leftAnchorage = longGroup.LeftAnchorage;
                    _rightAnchorage = longGroup.RightAnchorage;

                    // A slab strip cross-section shows the group's slab tag, and any other
                    // cross-section shows its beam tag.
                    Tag = _modelService.BeamModel.CrossSection is SlabStripSection ? longGroup.SlabTag : longGroup.BeamTag;

                    this.RaisePropertyChanged(nameof(Tag));
                    this.RaisePropertyChanged(nameof(X0));
                    this.RaisePropertyChanged(nameof(X1));
                    this.RaisePropertyChanged(nameof(DistanceToEdge));
                    // DisplayedZ is raised as well, because it is derived from both the distance
                    // to edge and the diameter that were just loaded.
                    this.RaisePropertyChanged(nameof(DisplayedZ));
                    this.RaisePropertyChanged(nameof(SteelGrade));
                    this.RaisePropertyChanged(nameof(ReinforcementType));
                    this.RaisePropertyChanged(nameof(a));
                    this.RaisePropertyChanged(nameof(b));
                    this.RaisePropertyChanged(nameof(R));
                    this.RaisePropertyChanged(nameof(Diameter));
                    this.RaisePropertyChanged(nameof(NumberOfBars));
                    this.RaisePropertyChanged(nameof(Spacing));
                    this.RaisePropertyChanged(nameof(LeftAnchorage));
                    this.RaisePropertyChanged(nameof(RightAnchorage));
                })
                .Subscribe(_ =>
                {

                }, ex => Log.Error(ex.Message));
        }

        public LongitudinalReinforcementGroup LongitudinalReinforcementGroup => _longitudinalReinforcementGroup.Value;

        /// <summary>
        /// Set only when a group is loaded; the new modifier hides a member of the same name in the
        /// base class.
        /// </summary>
        public new string? Tag { get; private set; }

        public ReactiveCommand<Unit, Unit> FlipCommand { get; }

        private Length _x0;

        public Length X0
        {
            // The X0, X1 and a setters keep a equal to X1 minus X0, so changing any one of them
            // also updates the stored partner value.
            get => _x0;
            set
            {
                _x0 = value;
                // For example, with X1 at 4 m and X0 set to 1 m, a becomes 3 m; both X0 and a are
                // sent in the same update.
                _a = _x1 - _x0;
                // An invalid value stays in the field, so the UI keeps showing what the user
                // typed, but the model keeps its previous group.
                if (RaiseValidation(nameof(X0)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(x0: value, a: _a));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }
            }
        }

        private Length _x1;

        public Length X1
        {
            get => _x1;
            set
            {
                _x1 = value;
                // Setting X1 to 5 m while X0 is 1 m gives a = 4 m.
                _a = _x1 - _x0;
                if (RaiseValidation(nameof(X1)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(x1: value, a: _a));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }
            }
        }

        private double _numberOfBars;

        public double NumberOfBars
        {
            get => _numberOfBars;
            set
            {
                // Stored as a double, so a count that is not whole reaches the validator
                // unchanged.
                _numberOfBars = value;
                if (RaiseValidation(nameof(NumberOfBars)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(numberOfBars: value));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }
            }
        }

        private Length _distanceToEdge;

        public Length DistanceToEdge
        {
            get => _distanceToEdge;
            set
            {
                // Reached from the DisplayedZ setter with the value already converted to
                // bar-centre Z, so the validation below checks the displayed form of that same
                // value.
                _distanceToEdge = value;
                // Keep the displayed Z in step with a change made through the model (e.g. the
                // cover-fix applied after a diameter or stack change) while in free-cover mode.
                this.RaisePropertyChanged(nameof(DisplayedZ));
                if (RaiseValidation(nameof(DisplayedZ)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(distanceToEdge: value));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }

                // Diameter is validated again afterwards, so its error state is recomputed with
                // the new edge distance.
                RaiseValidation(nameof(Diameter));
            }
        }

        private Length _diameter;

        public Length Diameter
        {
            get => _diameter;
            set
            {
                // In free-cover mode a new diameter changes the displayed cover even though the
                // distance to edge stays the same.
                _diameter = value;

                // Changing the diameter shifts the displayed Z (free mode subtracts the diameter radius).
                this.RaisePropertyChanged(nameof(DisplayedZ));

                if (RaiseValidation(nameof(Diameter)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(diameter: value));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }

                // DisplayedZ is validated again after the diameter update, so its error state is
                // recomputed with the new diameter.
                RaiseValidation(nameof(DisplayedZ));
            }
        }

        private Length _spacing;

        public Length Spacing
        {
            get => _spacing;
            set
            {
                _spacing = value;
                if (RaiseValidation(nameof(Spacing)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(spacing: value));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }
            }
        }

        /// <summary>Whether the Z inputs represent a free cover (bar-surface offset) rather than a bar-centre Z.</summary>
        public bool IsFreeCoverInputMode => _settingsService.ReinforcementZInputMode == ReinforcementZInputMode.FreeCover;

        /// <summary>
        /// The Z value shown/edited in the group editor: the raw z-from-bottom in center mode, the free cover in free mode.
        /// The model's <see cref="DistanceToEdge"/> (bar-centre z) is unchanged either way.
        /// </summary>
        public Length DisplayedZ
        {
            // In free-cover mode the displayed value is the bar-centre Z minus half the diameter;
            // for example, 40 mm with a 16 mm bar shows 32 mm. In centre mode it shows 40 mm.
            get => IsFreeCoverInputMode ? _distanceToEdge - _diameter / 2 : _distanceToEdge;
            // Goes through the DistanceToEdge setter, so validation and the model update happen
            // there; for example, entering 30 mm free cover with a 16 mm bar stores 38 mm.
            set => DistanceToEdge = IsFreeCoverInputMode ? value + _diameter / 2 : value;
        }

        private ReinforcementType _reinforcementType;

        public ReinforcementType ReinforcementType
        {
            get => _reinforcementType;
            set
            {
                // Changing the type also resets both anchorages in the same update: type B gets a
                // bent left end, and every other type gets a straight left end. The right end is
                // straight in both cases.
                _reinforcementType = value;
                if (RaiseValidation(nameof(ReinforcementType)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(
                            reinforcementType: value,
                            leftAnchorage: value == ReinforcementType.B
                                ? EndAnchorageType.Bent
                                : EndAnchorageType.Straight,
                        rightAnchorage: EndAnchorageType.Straight));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }
            }
        }

        private IReinforcementQuality _steelGrade;

        public IReinforcementQuality SteelGrade
        {
            get => _steelGrade;
            set
            {
                _steelGrade = value;
                if (RaiseValidation(nameof(SteelGrade)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(reinforcementQuality: new Optional<IReinforcementQuality>(value)));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }
            }
        }

        private Length _a;

        public Length a
        {
            get => _a;
            set
            {
                _a = value;
                // Setting a moves X1 and keeps X0 fixed; with X0 at 1 m and a set to 2.5 m, X1
                // becomes 3.5 m.
                _x1 = _x0 + value;
                // The update is sent only when both a and the new X1 pass validation.
                if (RaiseValidation(nameof(a)).IsValid && RaiseValidation(nameof(X1)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(a: value, x1: _x1));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }
            }
        }

        private Length _b;

        public Length b
        {
            get => _b;
            set
            {
                _b = value;
                if (RaiseValidation(nameof(b)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(b: value));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }
            }
        }

        private Length _R;

        public Length R
        {
            get => _R;
            set
            {
                _R = value;
                if (RaiseValidation(nameof(R)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(R: value));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }
            }
        }

        private EndAnchorageType _leftAnchorage;

        public EndAnchorageType LeftAnchorage
        {
            get => _leftAnchorage;
            set
            {
                _leftAnchorage = value;
                if (RaiseValidation(nameof(LeftAnchorage)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(leftAnchorage: value));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }
            }
        }

        private EndAnchorageType _rightAnchorage;

        public EndAnchorageType RightAnchorage
        {
            get => _rightAnchorage;
            set
            {
                _rightAnchorage = value;
                if (RaiseValidation(nameof(RightAnchorage)).IsValid)
                {
                    var updatedReinforcementOption = _modelService.BeamModel.LongitudinalReinforcementOption.ReplaceReinforcementGroup(
                        LongitudinalReinforcementGroup.UpdateWith(rightAnchorage: value));
                    _reinforcementService.UpdateReinforcementOption(updatedReinforcementOption);
                }
            }
        }

        /// <summary>
        /// Uses the absolute value, so the length is the same whichever end is larger; X0 = 5 m and
        /// X1 = 2 m give 3 m.
        /// </summary>
        public Length Length => MathHelper.Abs(X1 - X0);

        public override string ToString()
        {
            // Returns an empty string before any group has arrived.
            return LongitudinalReinforcementGroup?.ToString() ?? "";
        }

        public void Dispose()
        {
            // Releases the cover-warning helpers and the mode subscription, and then the helper
            // for the group stream.
            _disposables.Dispose();
            _longitudinalReinforcementGroup.Dispose();
        }
    }
}
