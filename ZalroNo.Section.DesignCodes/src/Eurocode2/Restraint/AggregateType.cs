/*
 * Names the coarse aggregate rocks that can be chosen, from chert or flint to Lytag with natural
 * fines.
 */
namespace ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

/// <summary>The coarse aggregate rock.</summary>
public enum AggregateType
{
    /// <summary>
    /// Underlying values follow declaration order, so inserting or reordering members renumbers
    /// every member after it.
    /// </summary>
    ChertOrFlint,
    Quartzite,
    Sandstone,
    Marble,
    SiliceousLimestone,
    Granite,
    Dolerite,
    Basalt,
    Limestone,
    GlacialGravel,
    Lytag,
    LytagWithNaturalFines
}
