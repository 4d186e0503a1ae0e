using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;
using ZalroNo.Section.DomainObjects.LoadCases;
using FluentValidation.Results;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// Per-row view-model of the Basic Loads grid. Bridges one immutable
/// <see cref="BasicLoadState"/> snapshot into ReactiveUI's observable property graph (every
/// <c>[Reactive]</c>-style property reads from the embedded <see cref="RowSource{TState}"/>),
/// and exposes the two imperative commands the row needs: <see cref="RemoveCommand"/>
/// (reachable via "Remove" on the row's context menu) and the ψ-override revert.
///
/// Property setters forward edits back through
/// <see cref="BasicLoadsViewModel.EditName(Guid, string)"/> /
/// <see cref="BasicLoadsViewModel.EditN_kN(Guid, double)"/> and the other force / moment
/// setters, so every grid edit goes through the owner.
/// </summary>
public partial class BasicLoadRowViewModel : ReactiveObject, IDisposable
{
	private readonly RowSource<BasicLoadState> _source;
	private readonly BasicLoadsViewModel _owner;
	private readonly CompositeDisposable _subscriptions = [];

	[ObservableAsProperty]
	private string _snowBandWarning = string.Empty;

	/// <summary>
	/// One validator instance serves every row, because ComputeSnowBandWarning is static and runs
	/// from the combined action and annex stream.
	/// </summary>
	private static readonly SnowBandValidator _snowBandValidator = new();

	/// <summary>
	/// Stable id stamped at <c>AddBasicLoad</c>; the row-edit triage uses it to identify
	/// the row without keeping a Guid → VM dictionary.
	/// </summary>
	public Guid Id { get; }


	/// <summary>
	/// Basic Load name.
	/// </summary>
	public string Name
	{
		get => _source.Value.Name;
		// The setter leaves _source untouched. The getter shows the new value only after the owner
		// pushes a fresh snapshot through UpdateFrom, which also raises the change notification.
		// The force and moment properties below work the same way.
		set => _owner.EditName(Id, value);
	}

	/// <inheritdoc />
	public override string ToString() => Name;

	/// <summary>
	/// Load type of the row; read-only here.
	/// </summary>
	public LoadType Type => _source.Value.Type;

	/// <summary>
	/// <see langword="true"/> when the load's action is variable. Read-only on the grid;
	/// the underlying action is editable via the action ComboBox.
	/// </summary>
	public bool IsVariableLoad => _source.Value.IsVariableLoad;

	/// <summary>
	/// The load's effective action kind — a settable projection over the composed
	/// <see cref="BasicLoadState.Action"/>. Setting it routes through
	/// <see cref="BasicLoadsViewModel.EditKind(Guid, LoadActionKind)"/>.
	/// </summary>
	public LoadActionKind Kind
	{
		get => LoadActionDefaults.KindOf(_source.Value.Action);
		set => _owner.EditKind(Id, value);
	}

	/// <summary>
	/// Display label for <see cref="Kind"/> (<see cref="LoadActionDisplay.KindDisplayName"/>).
	/// </summary>
	public string KindName => LoadActionDisplay.KindDisplayName(Kind);

	/// <summary>
	/// Imposed-load category when the action is <see cref="LoadAction.Imposed"/>, or
	/// <see langword="null"/> otherwise. Setting a value routes through the owner.
	/// </summary>
	public ImposedCategory? ImposedCategory
	{
		get => (_source.Value.Action as LoadAction.Imposed)?.Category;
		// A null from the grid is dropped rather than forwarded, so this setter never clears the
		// category. SnowClass and LoadingCondition behave the same way.
		set { if (value is { } v) _owner.EditImposedCategory(Id, v); }
	}

	/// <summary>
	/// Snow class when the action is <see cref="LoadAction.Snow"/>, else
	/// <see langword="null"/>. Setting a value routes through the owner.
	/// </summary>
	public SnowClass? SnowClass
	{
		get => (_source.Value.Action as LoadAction.Snow)?.Class;
		set { if (value is { } v) _owner.EditSnowClass(Id, v); }
	}

	/// <summary>
	/// <see langword="true"/> for a user-supplied <see cref="LoadAction.Custom"/> action.
	/// </summary>
	public bool IsCustom => _source.Value.Action is LoadAction.Custom;

	/// <summary>
	/// Loading condition displayed and edited on the Basic Loads grid.
	/// </summary>
	public LoadingCondition? LoadingCondition
	{
		get => _source.Value.LoadingCondition;
		set { if (value is { } v) _owner.EditLoadingCondition(Id, v); }
	}

	/// <summary>Axial force, kN.</summary>
	public double N_kN
	{
		get => _source.Value.N_kN;
		set => _owner.EditN_kN(Id, value);
	}

	/// <summary>Bending moment about local X, kN·m.</summary>
	public double Mx_kNm
	{
		get => _source.Value.Mx_kNm;
		set => _owner.EditMx_kNm(Id, value);
	}

	/// <summary>Bending moment about local Y, kN·m.</summary>
	public double My_kNm
	{
		get => _source.Value.My_kNm;
		set => _owner.EditMy_kNm(Id, value);
	}

	/// <summary>Shear force along local X, kN.</summary>
	public double Vx_kN
	{
		get => _source.Value.Vx_kN;
		set => _owner.EditVx_kN(Id, value);
	}

	/// <summary>Shear force along local Y, kN.</summary>
	public double Vy_kN
	{
		get => _source.Value.Vy_kN;
		set => _owner.EditVy_kN(Id, value);
	}

	/// <summary>Torsion, kN·m.</summary>
	public double T_kNm
	{
		get => _source.Value.T_kNm;
		set => _owner.EditT_kNm(Id, value);
	}

	/// <summary>
	/// Combination factor ψ₀, resolved live from the row's action and the active
	/// National Annex through the psi resolver. Non-variable kinds surface zero. Tracks
	/// the global annex through the NA subscription below. Setting it routes through the owner.
	/// </summary>
	public double Psi0
	{
		// Recomputed on every read with no backing field, so nothing raises a change by itself.
		// The Action and annex subscriptions in the constructor raise it instead.
		get => ResolvePsi().Psi0;
		set => _owner.EditPsi0(Id, value);
	}

	/// <summary>Combination factor ψ₁ — see <see cref="Psi0"/>.</summary>
	public double Psi1
	{
		get => ResolvePsi().Psi1;
		set => _owner.EditPsi1(Id, value);
	}

	/// <summary>Combination factor ψ₂ — see <see cref="Psi0"/>.</summary>
	public double Psi2
	{
		get => ResolvePsi().Psi2;
		set => _owner.EditPsi2(Id, value);
	}

	/// <summary>
	/// <see langword="true"/> while the row carries an explicit ψ override. Refreshed by
	/// <see cref="_owner"/> through <see cref="RaisePsiOverrideChanged"/>.
	/// </summary>
	public bool HasPsiOverride => _owner.PsiOverrideOriginFor(Id) is not null;

	/// <summary>
	/// "Revert to …" label naming the action the override originated from; empty when the
	/// row carries no override.
	/// </summary>
	public string PsiOverrideRevertLabel
	{
		get
		{
			// Empty exactly when HasPsiOverride is false, since both test the same owner lookup
			// for null.
			var origin = _owner.PsiOverrideOriginFor(Id);
			if (origin is null)
				return string.Empty;
			return "Revert to " + LoadActionDisplay.ShortName(origin);
		}
	}

	/// <summary>Restores the row's ψ₀/ψ₁/ψ₂ to their resolved NA defaults.</summary>
	[ReactiveCommand]
	private void RevertPsiOverride() => _owner.RevertPsiOverride(Id);

	/// <summary>
	/// Re-raises the two override-indicator getters — called by
	/// <see cref="BasicLoadsViewModel"/> so the row repaints its override styling.
	/// </summary>
	internal void RaisePsiOverrideChanged()
	{
		// Both indicators read owner state, not the snapshot, so no source subscription covers
		// them. The owner must call this after every override change.
		this.RaisePropertyChanged(nameof(HasPsiOverride));
		this.RaisePropertyChanged(nameof(PsiOverrideRevertLabel));
	}

	/// <summary>
	/// Resolves the row's (ψ₀, ψ₁, ψ₂) against the currently selected National
	/// Annex through the psi resolver. Non-variable action kinds surface
	/// zeros because ψ has no meaning for them; variable kinds ask the
	/// resolver for the per-country combination factors.
	/// </summary>
	private (double Psi0, double Psi1, double Psi2) ResolvePsi()
	{
		// Returns before the resolver is consulted, so a non-variable action yields (0, 0, 0)
		// whatever annex is active.
		if (!_source.Value.Action.IsVariable())
			return (0, 0, 0);
		return LoadActionPsiResolver.Resolve(_source.Value.Action, _owner.CurrentNationalAnnex);
	}

	public BasicLoadRowViewModel(BasicLoadState initial, BasicLoadsViewModel owner)
	{
		Id = initial.Id;
		_owner = owner;
		// Must exist before the subscriptions below. Those subscriptions have no ObserveOn, so
		// their notifications fire on whichever thread calls UpdateFrom.
		_source = new RowSource<BasicLoadState>(initial);
		// Each [Reactive] property mirrors one branch of the source observable. Distinct-until-
		// changed + Skip(1) matches ReactiveUI's own [Reactive] semantics: the initial value is
		// already reflected on the getter, so we avoid a spurious first-change notification.
		_source
			.Select(s => s.Name).DistinctUntilChanged().Skip(1)
			.Subscribe(_ => this.RaisePropertyChanged(nameof(Name)))
			.DisposeWith(_subscriptions);
		_source
			.Select(s => s.Type).DistinctUntilChanged().Skip(1)
			.Subscribe(_ => this.RaisePropertyChanged(nameof(Type)))
			.DisposeWith(_subscriptions);
		_source
			.Select(s => s.IsVariableLoad).DistinctUntilChanged().Skip(1)
			.Subscribe(_ => this.RaisePropertyChanged(nameof(IsVariableLoad)))
			.DisposeWith(_subscriptions);
		// Kind, KindName, the imposed category, the snow class, IsCustom and the ψ triplet all
		// derive from Action, so they share one notification. Any new Action-derived property must
		// be raised here too.
		_source
			.Select(s => s.Action).DistinctUntilChanged().Skip(1)
			.Subscribe(_ =>
			{
				this.RaisePropertyChanged(nameof(Kind));
				this.RaisePropertyChanged(nameof(KindName));
				this.RaisePropertyChanged(nameof(ImposedCategory));
				this.RaisePropertyChanged(nameof(SnowClass));
				this.RaisePropertyChanged(nameof(IsCustom));
				this.RaisePropertyChanged(nameof(Psi0));
				this.RaisePropertyChanged(nameof(Psi1));
				this.RaisePropertyChanged(nameof(Psi2));
			})
			.DisposeWith(_subscriptions);
		// ObserveOn keeps these notifications on the UI thread whatever thread the annex stream
		// emits on. Skip(1) drops the first emission, taken as the annex already in effect when
		// the row was built.
		_owner.NationalAnnexCodeChanges
			.ObserveOn(RxSchedulers.MainThreadScheduler)
			.Skip(1)
			.Subscribe(_ =>
			{
				// Re-derive the row's ψ triplet against the new annex — the action kind is
				// unchanged, only the per-country numerics have moved. `Psi0` / `Psi1` / `Psi2`
				// are live computed properties with no source observable to drive them, so tell
				// the property system directly.
				this.RaisePropertyChanged(nameof(Psi0));
				this.RaisePropertyChanged(nameof(Psi1));
				this.RaisePropertyChanged(nameof(Psi2));
			})
			.DisposeWith(_subscriptions);
		// No Skip(1) here, because ToProperty needs the first value. CombineLatest emits only
		// after both the action and the annex stream have produced a value, so the warning stays
		// empty until then. The trailing DistinctUntilChanged means that switching between two
		// snow classes that give the same message raises nothing.
		_snowBandWarningHelper = _source
			.Select(static s => s.Action).DistinctUntilChanged()
			.CombineLatest(_owner.NationalAnnexCodeChanges,
				static (action, na) => ComputeSnowBandWarning(action, na))
			.DistinctUntilChanged()
			.ObserveOn(RxSchedulers.MainThreadScheduler)
			.ToProperty(this, x => x.SnowBandWarning)
			.DisposeWith(_subscriptions);
		_source
			.Select(s => s.LoadingCondition).DistinctUntilChanged().Skip(1)
			.Subscribe(_ => this.RaisePropertyChanged(nameof(LoadingCondition)))
			.DisposeWith(_subscriptions);
		_source
			.Select(s => s.N_kN).DistinctUntilChanged().Skip(1)
			.Subscribe(_ => this.RaisePropertyChanged(nameof(N_kN)))
			.DisposeWith(_subscriptions);
		_source
			.Select(s => s.Mx_kNm).DistinctUntilChanged().Skip(1)
			.Subscribe(_ => this.RaisePropertyChanged(nameof(Mx_kNm)))
			.DisposeWith(_subscriptions);
		_source
			.Select(s => s.My_kNm).DistinctUntilChanged().Skip(1)
			.Subscribe(_ => this.RaisePropertyChanged(nameof(My_kNm)))
			.DisposeWith(_subscriptions);
		_source
			.Select(s => s.Vx_kN).DistinctUntilChanged().Skip(1)
			.Subscribe(_ => this.RaisePropertyChanged(nameof(Vx_kN)))
			.DisposeWith(_subscriptions);
		_source
			.Select(s => s.Vy_kN).DistinctUntilChanged().Skip(1)
			.Subscribe(_ => this.RaisePropertyChanged(nameof(Vy_kN)))
			.DisposeWith(_subscriptions);
		_source
			.Select(s => s.T_kNm).DistinctUntilChanged().Skip(1)
			.Subscribe(_ => this.RaisePropertyChanged(nameof(T_kNm)))
			.DisposeWith(_subscriptions);
	}

	/// <summary>
	/// Snow country-band check: a message when the snow band validator rejects the row's
	/// action for the given NA code, else empty. Re-keyed on the action and on the global NA code.
	/// </summary>
	private static string ComputeSnowBandWarning(LoadAction action, string naCountryCode)
	{
		var result = _snowBandValidator.Validate(new SnowBandValidationInput(action, naCountryCode));
		// Only the first failure's message is shown; any further errors from the validator are
		// dropped.
		return result.IsValid ? string.Empty : result.Errors[0].ErrorMessage;
	}

	/// <summary>
	/// Stamps a fresh snapshot. Used by <see cref="BasicLoadsViewModel"/>'s post-edit re-stamp
	/// path; <see cref="RowSource{TState}.Emit"/> pushes it to the row's subscribers.
	/// </summary>
	public void UpdateFrom(BasicLoadState state) => _source.Emit(state);

	/// <summary>
	/// Removes the given row's Basic Load (the row context-menu's "Remove" item), or this
	/// row's when no row is passed.
	/// </summary>
	[ReactiveCommand]
	private void Remove(BasicLoadRowViewModel? row) => _owner.RemoveBasicLoadById((row ?? this).Id);

	/// <summary>
	/// Releases the row's property-projection subscriptions. Detaches every per-property
	/// observer hanging off the embedded <see cref="RowSource{TState}"/> — without disposing
	/// the subscriptions, the source's backing
	/// <see cref="System.Reactive.Subjects.BehaviorSubject{TSource}"/> would keep every row
	/// observer alive after the row itself was dropped from the collection.
	/// </summary>
	public void Dispose() => _subscriptions.Dispose();
}
