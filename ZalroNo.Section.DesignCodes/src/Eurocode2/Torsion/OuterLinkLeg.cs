using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;


namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// One leg of the shortest closed link required by the outer boundary of the core.
/// </summary>
/// <param name="A_sw1">Cross-section area of one vertical link leg.</param>
/// <param name="Spacing">Longitudinal link spacing.</param>
/// <param name="F_ywk">Characteristic yield strength of the link steel.</param>
public sealed record OuterLinkLeg(Area A_sw1, Length Spacing, Pressure F_ywk);
