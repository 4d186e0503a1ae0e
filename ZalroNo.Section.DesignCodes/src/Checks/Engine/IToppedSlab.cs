using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>A slab with a structural topping cast over it.</summary>
public interface IToppedSlab
{
    /// <summary>The topping's concrete grade.</summary>
    ConcreteGrade Grade { get; }

    /// <summary>The interface roughness; null when it is not stated.</summary>
    InterfaceRoughness? Roughness { get; }

    /// <summary>The topping's thickness.</summary>
    Length Thickness { get; }

    /// <summary>Whether link reinforcement crosses the interface.</summary>
    bool LinksCrossTheInterface { get; }

    /// <summary>The topping's shrinkage against the slab.</summary>
    ToppingShrinkage Shrinkage { get; }

    /// <summary>The composite the topping forms with <paramref name="slab"/>.</summary>
    ToppedSection On(PrestressedSection slab);
}
