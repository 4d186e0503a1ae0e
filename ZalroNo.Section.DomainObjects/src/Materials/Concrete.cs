/*
 * Concrete is a material record that carries a second, ultimate stress-strain profile and three
 * tensile strengths alongside what Material holds. Its positional constructor passes the first
 * profile, the density and a true flag to Material and keeps the other four values itself.
 * Deconstruct returns all six values in the constructor's order.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using MathNet.Numerics.LinearAlgebra;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// A concrete: its stress-strain profiles for service and ultimate states, its mean,
/// characteristic and design tensile strengths, and its density.
/// </summary>
[DebuggerStepThrough]
public record Concrete : Material
{
    /// <summary>
    /// This profile is held only here, while the constructor's first profile is stored by Material.
    /// </summary>
    public required StressStrainProfile UltimateStressStrainProfile { get; init; }

    public required Pressure MeanTensileStrength { get; init; }

    public required Pressure CharacteristicTensileStrength { get; init; }

    public required Pressure DesignTensileStrength { get; init; }

    /// <summary>
    /// SetsRequiredMembers lets callers of this constructor skip the object initializer, because
    /// the body assigns all four required properties.
    /// </summary>
    [SetsRequiredMembers]
    // ReSharper disable once TooManyDependencies
    public Concrete(
        StressStrainProfile StressStrainProfile,
        StressStrainProfile UltimateStressStrainProfile,
        Pressure MeanTensileStrength,
        Pressure CharacteristicTensileStrength,
        Pressure DesignTensileStrength,
        Density Density
    ) : base(StressStrainProfile, Density, true)
    {
        this.UltimateStressStrainProfile = UltimateStressStrainProfile;
        this.MeanTensileStrength = MeanTensileStrength;
        this.CharacteristicTensileStrength = CharacteristicTensileStrength;
        this.DesignTensileStrength = DesignTensileStrength;
    }

    /// <summary>
    /// The out order matches the constructor's order. Reordering only one of them would silently
    /// swap values of the same type, such as the three Pressure strengths.
    /// </summary>
    public void Deconstruct(
        out StressStrainProfile StressStrainProfile,
        out StressStrainProfile UltimateStressStrainProfile,
        out Pressure MeanTensileStrength,
        out Pressure CharacteristicTensileStrength,
        out Pressure DesignTensileStrength,
        out Density Density
    )
    {
        StressStrainProfile = this.StressStrainProfile;
        UltimateStressStrainProfile = this.UltimateStressStrainProfile;
        MeanTensileStrength = this.MeanTensileStrength;
        CharacteristicTensileStrength = this.CharacteristicTensileStrength;
        DesignTensileStrength = this.DesignTensileStrength;
        Density = this.Density;
    }
}
