/*
 * Value records for one flange shear panel, spanning Start to End, with the outstand force at each
 * end split into concrete and steel parts.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

using UnitsNet;

/// <summary>
/// The three trailing flags default to false when the caller omits them.
/// </summary>
internal readonly record struct FlangeShearPanel(
  FlangeJunction Junction,
  bool           Left,
  Length         Start,
  Length         End,
  FlangeOutstandForce StartForce,
  FlangeOutstandForce EndForce,
  bool           CompressionFlange  = false,
  bool           ShorterTransmission = false,
  bool           ZeroAtASupportAxis = false);

internal readonly record struct FlangeOutstandForce(Force Concrete, Force Steel)
{
  /// <summary>Sum of Concrete and Steel contributions for this end.</summary>
  public Force Total => Concrete + Steel;
}
