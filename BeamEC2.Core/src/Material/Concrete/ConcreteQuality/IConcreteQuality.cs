/*
 * Concrete strength class values: characteristic and mean compressive strength, mean and 5 %
 * tensile strength, elastic modulus Ecm and ultimate strain eps_cu.
 */
using BeamEC2.Utilities.Helpers;
using CommunityToolkit.Diagnostics;
using CommunityToolkit.HighPerformance;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

public interface IConcreteQuality
{
    string Name { get; }
    UnitsNet.Pressure fck { get; }
    UnitsNet.Pressure fcm { get; }
    UnitsNet.Pressure fctm { get; }
    UnitsNet.Pressure fctk005 { get; }
    UnitsNet.Pressure Ecm { get; }
    double eps_cu { get; }
}
