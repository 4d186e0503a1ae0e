namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// The kinds of cross-section a section can be drawn as.
/// </summary>
public enum SectionShape
{
    Rectangular,
    Circular,
    TSection,
    InvertedT,
    SlabStrip,
    IGirder,
    HollowCore,
    CustomOutline,
    Tube,
    HSection,
    CSection,
    Angle,
    Plate,
}
