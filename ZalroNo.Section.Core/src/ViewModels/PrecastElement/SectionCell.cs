/*
 * Holds one immutable, value-compared result cell spanning From_m to To_m at position X_m.
 */
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.StageSteps;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Fill is nullable, so a cell can carry no fill value.
/// </summary>
public sealed record SectionCell(double From_m, double To_m, double X_m, double? Fill, UtilizationBand Band, CrackedFace Crack, bool NotSolved);
