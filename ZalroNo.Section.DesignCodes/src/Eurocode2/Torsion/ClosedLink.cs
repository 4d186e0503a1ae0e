using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;


namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// A selected closed link on the core perimeter that provides sufficient shear reinforcement.
/// </summary>
/// <param name="Leg">Provided outer-link leg.</param>
/// <param name="SubSectionIndex">Zero-based index of the core sub-section containing the selected closed link.</param>
public sealed record ClosedLink(OuterLinkLeg Leg, int SubSectionIndex);
