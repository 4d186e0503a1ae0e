/*
 * Immutable pair of lengths X0 and X1 bounding a zone; their order is not checked.
 */
using UnitsNet;

namespace BeamEC2.Model;

public readonly struct ShearReinforcementZone
{
	public ShearReinforcementZone(Length x0, Length x1)
	{
		X0 = x0;
		X1 = x1;
	}

	public Length X0 { get; }

	public Length X1 { get; }

	public override string ToString() => $"ShearReinforcementZone - X0: {X0}, X1: {X1}";
}
