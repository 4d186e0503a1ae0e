using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;

using ReactiveUI;

using ZalroNo.Section.Core.Services.Import;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

/// <summary>
/// One recognised bar diameter amongst the imported rings, as the
/// rings inspector shows it to the engineer. Snapped is a per-row
/// choice: off, the measured diameter goes on verbatim; on, it is
/// rounded to the nearest standard bar size.
/// </summary>
/// <remarks>
/// The measured value and its snap are fixed at construction; only
/// <see cref="Snapped"/> changes.
/// </remarks>
public sealed partial class BarSizeRow : ReactiveObject, IDisposable
{
	internal BarSizeRow(double measured_mm, ImmutableArray<RingRow> rows)
	{
		Measured_mm = measured_mm;

		_rows = rows;
		Snap_mm = BarDiameterSnap.For(measured_mm);

		// The enabled state is read from CanSnap once, here; Observable.Return emits a single
		// value, so the toggle's enablement never changes after construction.
		ToggleSnapCommand = ReactiveCommand.Create(
			() => { Snapped = !Snapped; },
			Observable.Return(CanSnap));
	}

	private readonly ImmutableArray<RingRow> _rows;
	private bool _snapped;

	/// <summary>
	/// What the rings measured.
	/// </summary>
	public double Measured_mm { get; }

	/// <summary>
	/// How many of the rings are declared as bars.
	/// </summary>
	public int Rings => _rows.Where(r => r.Declaration is RingDeclaration.Bars).Count();

	/// <summary>
	/// True when at least one ring is declared as bars.
	/// </summary>
	public bool IsShown => Rings > 0;

	/// <summary>
	/// The nearest standard bar size, or null when there is none.
	/// Independent of <see cref="Snapped"/>.
	/// </summary>
	public double? Snap_mm { get; }

	/// <summary>
	/// True when there is a standard size to snap to.
	/// </summary>
	public bool CanSnap => Snap_mm is not null;

	/// <summary>
	/// <c>false</c>: the measured diameter, verbatim.
	/// <c>true</c>: <see cref="Snap_mm"/>
	/// </summary>
	public bool Snapped
	{
		get => _snapped;
		set
		{
			// RaiseAndSetIfChanged already skips an unchanged value, but this return also keeps
			// Summary and ActionLabel from being raised when nothing changed.
			if (_snapped == value)
			{
				return;
			}

			this.RaiseAndSetIfChanged(ref _snapped, value);
			// Summary and ActionLabel both read Snapped through Settled_mm or directly; without
			// these raises a bound view keeps showing stale text.
			this.RaisePropertyChanged(nameof(Summary));
			this.RaisePropertyChanged(nameof(ActionLabel));
		}
	}

	/// <summary>
	/// <see cref="Snap_mm"/> when <see cref="Snapped"/>; otherwise null,
	/// and the measurement stands.
	/// </summary>
	public double? Settled_mm => Snapped ? Snap_mm : null;

	/// <summary>
	/// The sentence the group draws: the ring count with the measured
	/// diameter and the diameter it settles on.
	/// </summary>
	public string Summary
	{
		get
		{
			int count = Rings;
			double measured = Measured_mm;
			double? settled = Settled_mm;
			// With no settled value, whether unsnapped or with no standard size, the measured
			// diameter fills both slots: measured 15.7, unsnapped, gives Size(count, 15.7, 15.7).
			return RingDeclarationCopy.Size(count, measured, settled.HasValue ? settled.GetValueOrDefault() : Measured_mm);
		}
	}

	/// <summary>
	/// The label on the command, naming the <i>other</i> state:
	/// snap to N when the row holds the measurement, keep as measured
	/// when it holds the snap
	/// </summary>
	public string ActionLabel
	{
		get
		{
			if (!Snapped)
			{
				double? snap = Snap_mm;
				// With no standard size the label offers the measured value itself.
				return RingDeclarationCopy.SnapTo(snap.HasValue ? snap.GetValueOrDefault() : Measured_mm);
			}

			return "Keep as measured";
		}
	}

	/// <summary>
	/// The declaration this row stands for: bars at
	/// <see cref="Settled_mm"/>.
	/// </summary>
	public RingDeclaration Declaration => new RingDeclaration.Bars(Settled_mm);

	/// <summary>
	/// The toggle, flipping <see cref="Snapped"/>; enabled when the row
	/// could snap at construction.
	/// </summary>
	public ReactiveCommand<Unit, Unit> ToggleSnapCommand { get; }

	/// <summary>
	/// The ring count may have shifted; raises the properties that
	/// depend on it.
	/// </summary>
	internal void RingsRedeclared()
	{
		// Rings is recomputed on every read and nothing watches the declarations, so the owner
		// must call this after any redeclaration.
		this.RaisePropertyChanged(nameof(Rings));
		this.RaisePropertyChanged(nameof(IsShown));
		this.RaisePropertyChanged(nameof(Summary));
	}

	public void Dispose() => ToggleSnapCommand.Dispose();
}
