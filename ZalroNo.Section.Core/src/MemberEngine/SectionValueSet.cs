/*
 * Builds three sets of section values for a member: gross properties of the unit section, the same
 * section transformed to its own concrete modulus, and optionally a composite section transformed
 * to that same modulus.
 */
using UnitsNet;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.MemberEngine;

public sealed record SectionValues(SectionValueSet Concrete, SectionValueSet Transformed, SectionValueSet Composite)
{
    internal static SectionValues Of(ConcreteSection unit, ConcreteSection? composite)
    {
        // The modulus comes from the first concrete geometry's material, and First throws if there
        // are none; using it for both transformed sets keeps them on one reference modulus. A null
        // composite gives a null Composite set.
        var modulus = unit.ConcreteGeometries.First().Material.ElasticModulus;
        return new SectionValues(SectionValueSet.Gross(unit),
                                 SectionValueSet.TransformedTo(unit, modulus),
                                 composite is null ? null : SectionValueSet.TransformedTo(composite, modulus));
    }
}

public sealed record SectionValueSet(Area A, Length CentroidHeight, AreaMomentOfInertia I, Volume W_top, Volume W_bottom)
{
    internal static SectionValueSet Gross(ConcreteSection section)
    {
        var geometricProps = section.GeometricProps;
        // c_bot becomes the centroid height, and the positive and negative section moduli become
        // the top and bottom moduli.
        return new SectionValueSet(geometricProps.Area.Value,
                                   geometricProps.c_bot.Value,
                                   geometricProps.I_xx.Value,
                                   geometricProps.W_xx_pos.Value,
                                   geometricProps.W_xx_neg.Value);
    }

    internal static SectionValueSet TransformedTo(ConcreteSection section, Pressure modulus)
    {
        var transformedProperties = section.ElasticProps.GetTransformedProperties(modulus);
        // The centroid height is the elastic c_bot, not a value from the transformed result.
        return new SectionValueSet(transformedProperties.Area,
                                   section.ElasticProps.c_bot.Value,
                                   transformedProperties.I_xx,
                                   transformedProperties.W_top,
                                   transformedProperties.W_bottom);
    }
}
