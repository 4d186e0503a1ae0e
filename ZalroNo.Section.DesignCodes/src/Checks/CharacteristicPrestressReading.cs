/*
 * Holds a value R, a Lower flag and a mean PrestressInstant.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

namespace ZalroNo.Section.DesignCodes.Checks;

public sealed record CharacteristicPrestressReading(Double R, Boolean Lower, PrestressInstant Mean);
