using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.PrefabCatalog;
using ZalroNo.UI.Models;
namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// Builds the self-weight pop-over's bodies from the profile's stored calculation chains,
/// per metre and per square metre of floor.
/// </summary>
public static class ProfileSelfWeightPopupBuilder
{
	/// <summary>The calculated self-weight per metre.</summary>
	public static PopupContent BuildPerMetre(ProfileSelfWeight selfWeight)
	{
		// Each public entry checks its argument itself, since the shared helpers below dereference
		// it without a check.
		ArgumentNullException.ThrowIfNull(selfWeight);
		return PerMetre(selfWeight.CalculatedPerMetre.Expr);
	}

	/// <summary>The calculated weight per metre.</summary>
	public static PopupContent BuildWeightPerMetre(ProfileSelfWeight selfWeight)
	{
		ArgumentNullException.ThrowIfNull(selfWeight);
		return PerMetre(selfWeight.CalculatedWeightPerMetre.Expr);
	}

	/// <summary>
	/// Both per-metre entries share this title and description, so the self-weight and weight
	/// pop-overs differ only in their root and symbol.
	/// </summary>
	private static PopupContent PerMetre(Expr root)
		=> PopupBuilder.BuildContent(
			root: root,
			title: "Self-weight per metre",
			symbol: root is NamedExpr named ? named.ToSymbol() : "",
			reference: "",
			description: "Self-weight per metre");

	/// <summary>The calculated self-weight per square metre.</summary>
	public static PopupContent BuildPerSquareMetre(ProfileSelfWeight selfWeight)
	{
		ArgumentNullException.ThrowIfNull(selfWeight);
		return PerSquareMetre(selfWeight.CalculatedPerSquareMetre.Expr);
	}

	/// <summary>The calculated weight per square metre.</summary>
	public static PopupContent BuildWeightPerSquareMetre(ProfileSelfWeight selfWeight)
	{
		ArgumentNullException.ThrowIfNull(selfWeight);
		return PerSquareMetre(selfWeight.CalculatedWeightPerSquareMetre.Expr);
	}

	/// <summary>
	/// Same sharing as the per-metre helper: only the root and its symbol vary.
	/// </summary>
	private static PopupContent PerSquareMetre(Expr root)
		=> PopupBuilder.BuildContent(
			root: root,
			title: "Self-weight per square metre of floor",
			symbol: root is NamedExpr named ? named.ToSymbol() : "",
			reference: "",
			description: "Self-weight per square metre");
}
