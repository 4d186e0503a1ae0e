/*
 * Gives the stressed steel depth as a length below the compression fibre, or marks the whole
 * section as in tension.
 */
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Parameters;

public abstract record StressedSteelDepth
{
    private StressedSteelDepth()
    {
    }

    public sealed record WholeSectionInTension : StressedSteelDepth;

    public sealed record BelowCompressionFibre(Length Depth) : StressedSteelDepth;
}
