namespace ZalroNo.Section.Core.Models;

/// <summary>
/// One compressive stress mark on the extreme fibre of a transverse section. The
/// demand and the limit share this shape since both are compressive stress values
/// quoted as signed magnitudes in MPa.
/// </summary>
public sealed record StressMark (
   string Symbol,
   string Index,
   string Figure,
   double Compression_MPa
);

/// <summary>
/// The demand the section carries on its extreme compressive fibre alongside the
/// ultimate limit and whether the check failed.
/// </summary>
public sealed record CheckedStressMarks (
   StressMark Demand,
   StressMark Limit,
   bool Fails
) {
   /// <summary>
   /// This is false unless set in an initializer; it is left out of the positional deconstruction
   /// but still counts in record equality.
   /// </summary>
   public bool DemandIsDrawn { get; init; }
}
