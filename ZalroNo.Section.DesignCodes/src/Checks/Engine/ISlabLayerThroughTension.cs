using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The crack-control steel of a slab whose section is in tension through its depth: the primary layer band
/// and the other, each as its near and far depths, area per metre and spacing.
/// </summary>
public interface ISlabLayerThroughTension
{
    ((double Near_mm, double Far_mm, double AsPerMetre_mm2, double Spacing_mm) Primary,
        (double Near_mm, double Far_mm, double AsPerMetre_mm2, double Spacing_mm) Other)?
        CrackControl(ConcreteSection section, double sectionHeight_mm, TensionFace tensionFace,
            EffectiveTensionDepthRule depthRule);
}
