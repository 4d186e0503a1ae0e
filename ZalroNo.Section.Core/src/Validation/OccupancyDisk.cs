namespace ZalroNo.Section.Core.Validation;

/// <summary>
/// One placed piece in the design coordinate space, as the placement checks see it.
/// </summary>
/// <param name="Id">
/// The piece's <see cref="P:ZalroNo.Section.Core.Validation.OccupancyDisk.Id" />.
/// </param>
/// <param name="X_mm">
/// The piece's <see cref="P:ZalroNo.Section.Core.Validation.OccupancyDisk.X_mm" />.
/// </param>
/// <param name="Y_mm">
/// The piece's <see cref="P:ZalroNo.Section.Core.Validation.OccupancyDisk.Y_mm" />.
/// </param>
/// <param name="Diameter_mm">
/// The piece's <see cref="P:ZalroNo.Section.Core.Validation.OccupancyDisk.Diameter_mm" />.
/// </param>
/// <param name="Kind">
/// The piece's <see cref="P:ZalroNo.Section.Core.Validation.OccupancyDisk.Kind" />.
/// </param>
public readonly record struct OccupancyDisk(global::System.Guid Id, double X_mm, double Y_mm, double Diameter_mm, ElementKind Kind);
