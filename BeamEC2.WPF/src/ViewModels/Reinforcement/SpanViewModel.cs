/*
 * Edits the settings of one beam span and keeps them in step with the span the services publish.
 * SpanValidator checks each edited value. Every setter stores the input, validates it, and asks
 * SpanService for an updated span only when the input is valid. The returned span flows back
 * through the constructor's subscriptions, which write the backing fields directly and raise
 * change notices, so what is shown comes from the service's span. End rigidity is kept on the span
 * as the ratio kL/(EI + kL), and the view model converts between that ratio and a rotational
 * stiffness using the model's concrete modulus, the section's second moment of area and the span
 * length.
 */
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using FluentValidation;
using FluentValidation.Results;
using MathNet.Numerics;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.WPF.ViewModels.Reinforcement
{
    /// <summary>
    /// Rigidities must be zero or more, and ratios must lie in the closed range 0 to 1, where 1 is
    /// the value the setters use for a fully rigid end.
    /// </summary>
    public class SpanValidator : AbstractValidator<SpanViewModel>
    {
        public SpanValidator()
        {
            RuleFor(x => x.Length)
                .GreaterThanOrEqualTo(100.Millimeters())
                .WithMessage("Span Length must be 100 millimeters or longer");

            RuleFor(x => x.EffectiveHeight)
                .GreaterThanOrEqualTo(50.Millimeters())
                .WithMessage("Height must be at least 50 mm.");

            RuleFor(sup => sup.LeftEndConnectionRigidity)
                .GreaterThanOrEqualTo(RotationalStiffness.Zero)
                .WithMessage("Connection Rigidity must be greater than 0.");

            RuleFor(sup => sup.RightEndConnectionRigidity)
                .GreaterThanOrEqualTo(RotationalStiffness.Zero)
                .WithMessage("Connection Rigidity must be greater than 0.");

            RuleFor(sup => sup.LeftEndConnectionRigidityRatio)
                .GreaterThanOrEqualTo(0)
                .LessThanOrEqualTo(1)
                .WithMessage("Connection Rigidity Ratio must be between 0 and 100%.");

            RuleFor(sup => sup.RightEndConnectionRigidityRatio)
                .GreaterThanOrEqualTo(0)
                .LessThanOrEqualTo(1)
                .WithMessage("Connection Rigidity Ratio must be between 0 and 100%.");
        }
    }

    public partial class SpanViewModel : ValidatableViewModelBase, IDisposable
    {
        /// <summary>
        /// Holds the constructor's subscriptions so that Dispose can end them together.
        /// </summary>
        private CompositeDisposable _disposables = new CompositeDisposable();

        #region Span
        private readonly SpanService _spanService;
        private readonly SettingsService _settingsService;
        private readonly ModelService _modelService;
        private Length _length;
        private Length _effectiveHeight;
        /// <summary>
        /// Null means the span uses the cross-section height; a value means the span has its own
        /// height.
        /// </summary>
        private Length? _heightOverride;
        private RotationalStiffness _leftEndConnectionRigidity;
        private RotationalStiffness _rightEndConnectionRigidity;
        private double _leftEndConnectionRigidityRatio;
        private double _rightEndConnectionRigidityRatio;

        [ObservableAsProperty]
        public Span Span { get; }

        private double L => Span.Length.Meters;
        private double E => _modelService.BeamModel.ConcreteMaterial.ConcreteQuality.Ecm.NewtonsPerSquareMeter;
        private double I => _modelService.BeamModel.CrossSection.SecondMomentOfArea.MetersToTheFourth;
        #endregion

        #region Settings

        public Length Length
        {
            get => _length;
            set
            {
                // The value is stored before validation so that an invalid entry stays on screen
                // with its error. The service is called only for valid input, which is first
                // converted to the user's length unit.
                _length = value;
                if (RaiseValidation(nameof(Length)).IsValid)
                {
                    _spanService.ChangeSpanLength(Span, value.ToUnit(_settingsService.LengthUnit));
                }
            }
        }

        public Length EffectiveHeight
        {
            get => _effectiveHeight;
            set
            {
                _effectiveHeight = value;

                if (RaiseValidation(nameof(EffectiveHeight)).IsValid)
                {
                    // Equality uses zero tolerance, so only an exact match with the section height
                    // clears the override; any other value is kept as the span's own height.
                    _heightOverride = value.Equals(_modelService.BeamModel.CrossSection.Height, Length.Zero) ? null : value;

                    this.RaisePropertyChanged(nameof(IsHeightOverridden));

                    _spanService.UpdateSpan(Span.UpdateWith(heightOverride: _heightOverride));
                }
            }
        }

        public RotationalStiffness LeftEndConnectionRigidity
        {
            get => _leftEndConnectionRigidity;
            set
            {
                _leftEndConnectionRigidity = value;

                if (RaiseValidation(nameof(LeftEndConnectionRigidity)).IsValid)
                {
                    var rigidity = value.NewtonMetersPerRadian;

                    // Converts stiffness to the fixity ratio kL/(EI + kL). Example: k = 2e6
                    // N·m/rad, L = 5 m and EI = 1e7 N·m² give kL = 1e7 and a ratio of 0.5. If kL
                    // is not finite, the ratio is taken as 1, a fully rigid end.
                    var EILRatio = Precision.IsFinite(rigidity * L) ?
                         rigidity * L / (E * I + rigidity * L) : 1;

                    _spanService.UpdateSpan(Span.UpdateWith(leftEndConnectionRigidityRatio: EILRatio));
                }
            }
        }

        public RotationalStiffness RightEndConnectionRigidity
        {
            get => _rightEndConnectionRigidity;
            set
            {
                _rightEndConnectionRigidity = value;

                if (RaiseValidation(nameof(RightEndConnectionRigidity)).IsValid)
                {
                    var rigidity = value.NewtonMetersPerRadian;

                    // Same conversion as for the left end, stored on the right end of the span.
                    var EILRatio = Precision.IsFinite(rigidity * L) ?
                        rigidity * L / (E * I + rigidity * L) : 1;

                    _spanService.UpdateSpan(Span.UpdateWith(rightEndConnectionRigidityRatio: EILRatio));
                }
            }
        }

        public double LeftEndConnectionRigidityRatio
        {
            get => _leftEndConnectionRigidityRatio;
            set
            {
                _leftEndConnectionRigidityRatio = value;
                if (RaiseValidation(nameof(LeftEndConnectionRigidityRatio)).IsValid)
                {
                    // The ratio goes to the span as entered; the matching stiffness is recomputed
                    // when the updated span comes back.
                    _spanService.UpdateSpan(Span.UpdateWith(leftEndConnectionRigidityRatio: value));
                }
            }
        }

        public double RightEndConnectionRigidityRatio
        {
            get => _rightEndConnectionRigidityRatio;
            set
            {
                _rightEndConnectionRigidityRatio = value;
                if (RaiseValidation(nameof(RightEndConnectionRigidityRatio)).IsValid)
                {
                    _spanService.UpdateSpan(Span.UpdateWith(rightEndConnectionRigidityRatio: value));
                }
            }
        }

        /// <summary>
        /// kL/EI for each end, set by UpdateConnectionRigidity; the visibility flags are true only
        /// for ratios strictly between 0 and 1.
        /// </summary>
        public double LeftEndConnectionRigidityEILRatio { get; private set; }
        public double RightEndConnectionRigidityEILRatio { get; private set; }
        public bool IsLeftEndConnectionRigidityEILRatioVisible { get; private set; }
        public bool IsRightEndConnectionRigidityEILRatioVisible { get; private set; }
        #endregion
        public SpanViewModel(IObservable<Span> span,
                             SpanService spanService, SettingsService settingsService, ModelService modelService) : base(new SpanValidator(), "")
        {
            _spanService = spanService;
            _settingsService = settingsService;
            _modelService = modelService;

            // Span is exposed as a property that follows the supplied observable.
            span.ToPropertyEx(this, x => x.Span);

            _disposables.Add(this.WhenAnyValue(x => x._modelService.BeamModel.ConcreteMaterial.ConcreteQuality.Ecm,
                                    x => x._modelService.BeamModel.CrossSection.SecondMomentOfArea)
            .Where(_ => Span != null)
            .Do(_ => UpdateConnectionRigidity(Span))
            .Subscribe(
                _ => { },
                ex =>
                {
                    Log.Error(ex.Message);
                }
            ));

            _disposables.Add(this.WhenAnyValue(x => x.Span)
                                .Where(s => s != null)
                                .Do(s =>
                                {
                                    // Fields are written directly, not through the setters, so a
                                    // span arriving from the service is not validated and sent
                                    // back to it as another update.
                                    _length = s.Length;
                                    _heightOverride = s.HeightOverride;
                                    // With no override, the effective height shows the section
                                    // height.
                                    _effectiveHeight = s.HeightOverride ?? _modelService.BeamModel.CrossSection.Height;

                                    this.RaisePropertyChanged(nameof(Length));
                                    this.RaisePropertyChanged(nameof(EffectiveHeight));
                                    this.RaisePropertyChanged(nameof(IsHeightOverridden));

                                    UpdateConnectionRigidity(s);
                                })
                                .Subscribe(
                                    _ => { },
                                    ex =>
                                    {
                                        Log.Error(ex.Message);
                                    }
                                ));

            // Keeps the effective height following the section height while no override is set; an
            // overridden height is left alone.
            _disposables.Add(_modelService.WhenAnyValue(x => x.BeamModel.CrossSection.Height)
                    .Do(_ =>
                    {
                        if (_heightOverride is null)
                        {
                            _effectiveHeight = _modelService.BeamModel.CrossSection.Height;
                            this.RaisePropertyChanged(nameof(EffectiveHeight));
                        }
                    })
                    .Subscribe(
                        _ => { },
                        ex => Log.Error(ex.Message)
                    ));
        }

        /// <summary>
        /// Inverse of the setters' conversion: k = r / (1 - r) * EI / L. With r = 0.5, EI = 1e7 and
        /// L = 5, this gives 2e6 N·m/rad. A ratio almost equal to 1 would divide by nearly zero, so
        /// the largest double in newton-metres per degree is returned instead.
        /// </summary>
        private RotationalStiffness GetStiffness(double stiffnessRatio)
        {
            if (!Precision.AlmostEqual(stiffnessRatio, 1))
            {
                return RotationalStiffness.FromNewtonMetersPerRadian(stiffnessRatio / (1 - stiffnessRatio) * E * I / L);
            }
            return RotationalStiffness.FromNewtonMetersPerDegree(double.MaxValue);
        }

        /// <summary>
        /// Rebuilds every rigidity-related display value from the span's two ratios and raises a
        /// change notice for each, so bindings refresh without running the setters.
        /// </summary>
        private void UpdateConnectionRigidity(Span s)
        {
            var leftRatio = s.LeftEndConnectionRigidityRatio;
            var rightRatio = s.RightEndConnectionRigidityRatio;

            _leftEndConnectionRigidity = GetStiffness(leftRatio);
            _rightEndConnectionRigidity = GetStiffness(rightRatio);

            _leftEndConnectionRigidityRatio = leftRatio;
            _rightEndConnectionRigidityRatio = rightRatio;

            // r / (1 - r) equals kL/EI. For example, r = 0.5 gives 1, while r = 1 divides by zero,
            // which is why the flags below hide the value at the ends of the range.
            LeftEndConnectionRigidityEILRatio = leftRatio / (1 - leftRatio);
            RightEndConnectionRigidityEILRatio = rightRatio / (1 - rightRatio);

            IsLeftEndConnectionRigidityEILRatioVisible = leftRatio > 0 && leftRatio < 1;
            IsRightEndConnectionRigidityEILRatioVisible = rightRatio > 0 && rightRatio < 1;

            this.RaisePropertyChanged(nameof(LeftEndConnectionRigidity));
            this.RaisePropertyChanged(nameof(RightEndConnectionRigidity));
            this.RaisePropertyChanged(nameof(LeftEndConnectionRigidityRatio));
            this.RaisePropertyChanged(nameof(RightEndConnectionRigidityRatio));
            this.RaisePropertyChanged(nameof(LeftEndConnectionRigidityEILRatio));
            this.RaisePropertyChanged(nameof(RightEndConnectionRigidityEILRatio));
            this.RaisePropertyChanged(nameof(IsLeftEndConnectionRigidityEILRatioVisible));
            this.RaisePropertyChanged(nameof(IsRightEndConnectionRigidityEILRatioVisible));
        }
        /// <summary>
        /// Ends the subscriptions collected in _disposables.
        /// </summary>
        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
}
