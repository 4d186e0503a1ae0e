using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DomainObjects.Materials;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels
{
        /// <summary>
        /// The web–flange shear assumptions editor: one row's settings content.
        /// <para/>
        /// The page edits the angle of the compression strut in the flange (cot θf) and the
        /// transverse bars through the flange.
        /// <para/>
        /// <see cref="CotThetaF"/> is dispatched immediately. The flange bar diameter and spacing
        /// are dispatched throttled as they are typed; the grade is dispatched immediately.
        /// </summary>
    public sealed class WebFlangeShearAssumptionsEditorViewModel : ReactiveObject, IDisposable
    {
        private readonly IEditableState _stateStore;
        private readonly ScalarSliceBinder<DesignCheckSettingsState> _settingsBinder;
        private readonly ScalarSliceBinder<StirrupState> _stirrupBinder;
        private readonly ScalarField<double> _cotThetaF;
        private readonly ScalarSliceBinder<DesignCodeState> _designCodeBinder;
        private readonly ReadOnlyScalarField<double> _cotThetaFMaximum;
        private readonly ReadOnlyScalarField<string> _cotThetaFRanges;

        private double? _diameterEntry;
        private double? _spacingEntry;
        private ReinforcementGrade? _gradeEntry;

        private readonly CompositeDisposable _subscriptions = new();

        /// <summary>
        /// Tells where the bar grade is picked.
        /// </summary>
        public string FlangeGradeToolTip { get; init; } = "The bar grade is picked on the Shear Reinforcement page.";

        public WebFlangeShearAssumptionsEditorViewModel(IEditableState stateStore)
        {
            _stateStore = stateStore;

            _settingsBinder = ScalarSliceBinder.For(
                stateStore,
                static s => s.DesignCheckSettings,
                static (s, d) => s with { DesignCheckSettings = d },
                this);

            _stirrupBinder = ScalarSliceBinder.For(
                stateStore,
                static s => s.Stirrups,
                static (s, st) => s.WithStirrups(st),
                this);

            _designCodeBinder = ScalarSliceBinder.For(
                stateStore,
                static s => s.DesignCode,
                static (s, dc) => s.WithDesignCode(dc),
                this);

            // The maximum is the compression flange limit from the national annex of the current
            // design code.
            _cotThetaFMaximum = _designCodeBinder.ReadOnly(
                "CotThetaFMaximum",
                static dc => dc.CreateDesignCode().NationalAnnex.CotThetaFCompressionFlange.Max);

            _cotThetaFRanges = _designCodeBinder.ReadOnly(
                "CotThetaFRanges",
                static dc =>
                {
                    var annex = dc.CreateDesignCode().NationalAnnex;

                    return WebFlangeShearCheckCopy.CotThetaFRanges(
                        annex.CotThetaFCompressionFlange,
                        annex.CotThetaFTensionFlange);
                });

            // A tolerance of 1e-9 keeps floating-point noise from counting as an edit.
            _cotThetaF = _settingsBinder.Double(
                "CotThetaF",
                EditDescriptors.EditShearCotThetaF,
                DispatchMode.Immediate,
                static d => d.CotThetaF,
                static (d, v) => d with { CotThetaF = v },
                tolerance: 1e-9);

            // The entries are seeded from the held set so the fields show it when the page opens.
            // With no set held, all three stay null.
            FlangeTransverseReinforcementState? held = StirrupState.FlangeBarsOf(_stirrupBinder.Current);
            _diameterEntry = held?.Diameter;
            _spacingEntry = held?.Spacing;
            _gradeEntry = held?.Grade;

            _stirrupBinder.Slice
                .Select(StirrupState.FlangeBarsOf)
                .DistinctUntilChanged()
                .Where(static r => r is not null)
                .Subscribe(ShowEntriesOf)
                .DisposeWith(_subscriptions);

            // The shown grade is the stirrup grade while the entry has none of its own, so a
            // stirrup grade change must refresh it then.
            _stirrupBinder.Slice
                .Select(static st => st.Grade)
                .DistinctUntilChanged()
                .Where(_ => _gradeEntry is null)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(FlangeTransverseGrade)))
                .DisposeWith(_subscriptions);
        }

        public double CotThetaF
        {
            get => _cotThetaF.Value;
            set => _cotThetaF.Edit(value);
        }

        public double CotThetaFMaximum => _cotThetaFMaximum.Value;

        /// <summary>The permitted cot θf ranges for compression and tension flanges.</summary>
        public string CotThetaFRanges => _cotThetaFRanges.Value;

        /// <summary>
        /// Null until the diameter is typed; the bar set is written only once diameter and
        /// spacing are both positive.
        /// </summary>
        public double? FlangeTransverseDiameter
        {
            get => _diameterEntry;
            set => SetEntry(ref _diameterEntry, value, nameof(FlangeTransverseDiameter), EditDescriptors.EditFlangeTransverseDiameter(value));
        }

        public double? FlangeTransverseSpacing
        {
            get => _spacingEntry;
            set => SetEntry(ref _spacingEntry, value, nameof(FlangeTransverseSpacing), EditDescriptors.EditFlangeTransverseSpacing(value));
        }

        /// <summary>The stirrup grade unless the entry carries one of its own.</summary>
        public ReinforcementGrade FlangeTransverseGrade
        {
            get => _gradeEntry ?? _stirrupBinder.Current.Grade;
            set
            {
                // Compared with the shown grade, so picking the grade already shown, inherited or
                // not, neither stores a grade of its own nor dispatches.
                if (value == FlangeTransverseGrade)
                    return;

                _gradeEntry = value;
                this.RaisePropertyChanged();
                Write(EditDescriptors.EditFlangeTransverseGrade(value.Name), DispatchMode.Immediate);
            }
        }

        /// <summary>The held bar set's label, or a prompt to enter the bars when none is held.</summary>
        public string FlangeTransverseLabel =>
            StirrupState.FlangeBarsOf(_stirrupBinder.Current)?.Label
            ?? "The longitudinal shear between flange and web exceeds the limit that needs no " +
               "transverse reinforcement. Enter the flange transverse bars in this row's settings " +
               "to verify them.";

        public void Dispose()
        {
            _settingsBinder.Dispose();
            _stirrupBinder.Dispose();
            _designCodeBinder.Dispose();
            _subscriptions.Dispose();
        }

        private void SetEntry(ref double? entry, double? value, string propertyName, EditDescriptor edit)
        {
            // An unchanged value, including null to null, raises nothing and dispatches nothing.
            if (Nullable.Equals(entry, value))
                return;

            entry = value;
            this.RaisePropertyChanged(propertyName);

            Write(edit, DispatchMode.Throttled);
        }

        private void Write(EditDescriptor edit, DispatchMode mode)
        {
            // A null, zero or negative entry makes the lifted comparison false, so the stated set
            // is null and dispatching it clears any held flange bars. For example, a diameter of
            // 12 with spacing still null states no set.
            FlangeTransverseReinforcementState? stated =
                _diameterEntry > 0.0 && _spacingEntry > 0.0
                    ? new FlangeTransverseReinforcementState
                      {
                          Diameter = _diameterEntry.Value,
                          Spacing = _spacingEntry.Value,
                          Grade = FlangeTransverseGrade,
                      }
                    : null;

            // Nothing to dispatch when the stated set equals the one already held.
            if (stated == StirrupState.FlangeBarsOf(_stirrupBinder.Current))
                return;

            // Only closed-link stirrups carry flange bars. For any other stirrup type the state is
            // returned unchanged, so the store holds no set to match the stated one.
            _stirrupBinder.Dispatch(edit, mode, s => s.Stirrups is StirrupState.ClosedLink link
                ? s.WithStirrups(link with { FlangeTransverseReinforcement = stated })
                : s);

            // When the applied set is not the one that was stated, the entries show the applied
            // one; otherwise only the label is refreshed.
            FlangeTransverseReinforcementState? applied = StirrupState.FlangeBarsOf(_stateStore.CurrentState.Stirrups);
            if (applied != stated)
                ShowEntriesOf(applied);
            else
                this.RaisePropertyChanged(nameof(FlangeTransverseLabel));
        }

        /// <summary>
        /// A null set clears all three entries, so the grade falls back to the stirrup grade.
        /// </summary>
        private void ShowEntriesOf(FlangeTransverseReinforcementState? held)
        {
            _diameterEntry = held?.Diameter;
            _spacingEntry = held?.Spacing;
            _gradeEntry = held?.Grade;

            this.RaisePropertyChanged(nameof(FlangeTransverseDiameter));
            this.RaisePropertyChanged(nameof(FlangeTransverseSpacing));
            this.RaisePropertyChanged(nameof(FlangeTransverseGrade));
            this.RaisePropertyChanged(nameof(FlangeTransverseLabel));
        }
    }
}
