/*
 * Pairs a display name with a ductility class that may be null.
 */
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using System.Runtime.CompilerServices;

namespace BeamEC2.WPF.ViewModels.Material;

public sealed record DuctilityClassChoice(string Name, DuctilityClass? DuctilityClass);
