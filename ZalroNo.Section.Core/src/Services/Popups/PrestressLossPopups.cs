using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.UI.Models;
using Serilog;
using System.Collections.Immutable;
using UnitsNet;
namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// The pop-over bodies of a computed prestress loss estimate.
/// </summary>
/// <param name="InitialStress">The initial tendon stress.</param>
/// <param name="ElasticShortening">The elastic-shortening loss.</param>
/// <param name="SigmaPm0">The stress after the elastic-shortening loss.</param>
/// <param name="TimeDependent">The combined creep, shrinkage and relaxation loss.</param>
/// <param name="SigmaPmInfinity">The effective prestress at infinite time.</param>
/// <param name="PercentLoss">The total loss ratio.</param>
/// <param name="ToppingShrinkage">The strand's change in stress as the topping shrinks; it rides
/// the composite's SLS stresses and is not part of the loss figures above.</param>
public sealed record PrestressLossPopups(
	PopupContent InitialStress,
	PopupContent ElasticShortening,
	PopupContent SigmaPm0,
	PopupContent TimeDependent,
	PopupContent SigmaPmInfinity,
	PopupContent PercentLoss,
	PopupContent ToppingShrinkage)
{
	/// <summary>An estimate that has not been computed: no term to walk.</summary>
	public static readonly PrestressLossPopups Empty = new(
		PopupContent.Empty, PopupContent.Empty, PopupContent.Empty, PopupContent.Empty,
		PopupContent.Empty, PopupContent.Empty, PopupContent.Empty);
}
