using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

// One of the things a load row is. The wire holds the PrecastLoadCategory; this is how the row
// reads it and how the picker writes it.
public abstract record LoadCategoryChoice
{
	// Construction and custom ride the free-layout lines, which hold no ψ; the engineer supplies
	// it, and a panel that cannot be read names the missing factor rather than defaulting it.
	public sealed record Construction : LoadCategoryChoice { public override string Label => "Q·cons"; public override string SubLabel => Label; public override LoadFamily Family => new LoadFamily.Construction(); public override bool TakesTypedPsi => true; public override StageWindow NewWindow => new StageWindow(Stage.Erection, Stage.Erection); public override string Line() => "Construction load, ψ typed"; public override PrecastLoadCategory? Category(double? psi0, double? psi1, double? psi2) => psi0 is { } zero && psi1 is { } one && psi2 is { } two ? new PrecastLoadCategory.Construction(zero, one, two) : null; }
	/// <summary>
	/// Unlike Construction, whose window opens and closes on IsUnbraced, Custom starts in service.
	/// </summary>
	public sealed record Custom : LoadCategoryChoice { public override string Label => "Custom"; public override string SubLabel => Label; public override LoadFamily Family => new LoadFamily.Custom(); public override bool TakesTypedPsi => true; public override StageWindow NewWindow => StageWindow.StartingIn(Stage.FinalShort); public override string Line() => "Custom, ψ typed"; public override PrecastLoadCategory? Category(double? psi0, double? psi1, double? psi2) => psi0 is { } zero && psi1 is { } one && psi2 is { } two ? new PrecastLoadCategory.Custom(zero, one, two) : null; }

	public sealed record Named(PrecastLoadCategory Picked) : LoadCategoryChoice
	{
		// Occupancy, not category, so the imposed rows stop reading alike; for snow, the ground
		// name is what tells the zones apart.
		public override string SubLabel => Picked switch
		{
			PrecastLoadCategory.Imposed i => LoadCopy.Occupancy(i.Occupancy),
			PrecastLoadCategory.Snow s => LoadCopy.GroundSnow(s.Zone),
			PrecastLoadCategory.Permanent or PrecastLoadCategory.Wind or PrecastLoadCategory.Construction or PrecastLoadCategory.Custom => Label,
		};
		public override string Label => LoadCopy.ShortName(Picked);
		public override LoadFamily Family => LoadFamily.Of(Picked);
		public override bool TakesTypedPsi => false;
		public override StageWindow NewWindow => Picked.NewWindow;
		/// <summary>
		/// When LoadPsi.Of yields no factors, the line shows the category name alone.
		/// </summary>
		public override string Line() => LoadPsi.Of(Picked) is var (ψ0, ψ1, ψ2) ? $"{LoadCopy.CategoryName(Picked)} ({LoadCopy.Psi(ψ0, ψ1, ψ2)})" : LoadCopy.CategoryName(Picked);
		public override PrecastLoadCategory? Category(double? psi0, double? psi1, double? psi2) => Picked;
	}

	/// <summary>
	/// Only the nested records can derive, so Construction, Custom and Named are the whole set.
	/// </summary>
	private LoadCategoryChoice() { }

	/// <summary>
	/// Imposed offers only A, B, C and G; snow adds one entry per zone SnowClassPicker allows,
	/// placed between imposed and wind.
	/// </summary>
	public static ImmutableArray<LoadCategoryChoice> Offered { get; } =
	[
		new Named(new PrecastLoadCategory.Permanent()),
		new Named(new PrecastLoadCategory.Imposed(ImposedCategory.CategoryA)),
		new Named(new PrecastLoadCategory.Imposed(ImposedCategory.CategoryB)),
		new Named(new PrecastLoadCategory.Imposed(ImposedCategory.CategoryC)),
		new Named(new PrecastLoadCategory.Imposed(ImposedCategory.CategoryG)),
		.. SnowClassPicker.PickableFor("se").Select(zone => new Named(new PrecastLoadCategory.Snow(zone))),
		new Named(new PrecastLoadCategory.Wind()),
		new Construction(),
		new Custom(),
	];

	// The group this picks from - see LoadFamily.
	public abstract LoadFamily Family { get; }

	public abstract string Label { get; }
	public abstract string SubLabel { get; }
	/// <summary>
	/// True only for Construction and Custom, the two whose Category needs typed factors.
	/// </summary>
	public abstract bool TakesTypedPsi { get; }
	public abstract StageWindow NewWindow { get; }

	/// <summary>
	/// Construction and Custom come back as bare choices, dropping the ψ stored on the category. A
	/// subtype not listed here throws SwitchExpressionException.
	/// </summary>
	public static LoadCategoryChoice Of(PrecastLoadCategory category) => category switch
	{
		PrecastLoadCategory.Permanent or PrecastLoadCategory.Imposed or PrecastLoadCategory.Snow or PrecastLoadCategory.Wind => new Named(category),
		PrecastLoadCategory.Construction => new Construction(),
		PrecastLoadCategory.Custom => new Custom(),
	};

	public abstract string Line();
	/// <summary>
	/// Null when a typed-ψ choice is missing any of the three factors; Named returns Picked and
	/// ignores whatever was typed.
	/// </summary>
	public abstract PrecastLoadCategory? Category(double? psi0, double? psi1, double? psi2);
}
