using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// Everything a pour can be refused on that is <i>not</i> on the grid: the environment it is poured
/// into, what the durability clause makes of that environment, and the code that clause is read from.
/// </summary>
public sealed record CastabilityPremises
{
    public required ExposureClass ExposureClass { get; init; }

    public required DurabilityInputParameters Durability { get; init; }

    public required IEurocode2NationalAnnex NationalAnnex { get; init; }

    /// <summary>
    /// The premises of the design that is open, or <c>null</c> while there is none.
    /// </summary>
    public static CastabilityPremises? For(
        ExposureClassParametersState? exposure, DesignCodeState? designCode) => exposure is null || designCode is null
        ? null
        : new CastabilityPremises
        {
            ExposureClass = exposure.ExposureClass,
            Durability = exposure.ToDurabilityInput(),
            NationalAnnex = designCode.CreateDesignCode().NationalAnnex,
        };
}
