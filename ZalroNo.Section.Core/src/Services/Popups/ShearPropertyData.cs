using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.UI.Models;
using System.Collections.Immutable;
namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// The computation data behind the shear and torsion properties' popups and
/// indicator ratios: the shear and torsion capacity results and the stirrup
/// arrangement.
/// </summary>
/// <param name="Shear">The shear capacity result.</param>
/// <param name="Torsion">The torsional capacity outcome.</param>
/// <param name="Stirrups">The stirrup arrangement; null when no stirrup
/// evidence exists.</param>
internal sealed record ShearPropertyData(
	ShearCapacityResult? Shear,
	TorsionCapacityOutcome? Torsion,
	ShearStirrupData? Stirrups);
