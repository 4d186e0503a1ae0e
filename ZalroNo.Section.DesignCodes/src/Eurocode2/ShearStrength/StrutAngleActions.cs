/*
 * Holds the optional axial and shear design forces that feed the strut-angle limit.
 */
namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

using UnitsNet;

internal sealed record StrutAngleActions(Force? AxialForce, Force? ShearForce);
