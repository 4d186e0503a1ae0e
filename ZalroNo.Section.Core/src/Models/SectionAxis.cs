namespace ZalroNo.Section.Core.Models;

/// <summary>
/// Discriminated union closing the set of section-axis pass results.
/// Resulting conditions get represented as members of the hierarchy which must be
/// exhaustively handled by callers.
/// </summary>
public abstract record SectionAxis {
   /// <summary>
   /// The private constructor keeps outside types from deriving, so only the four nested records
   /// can ever be members and callers can switch over them exhaustively.
   /// </summary>
   private SectionAxis () { }

   /// <summary>
   /// The pass crossed the axis at the chord at depth
   /// <paramref name="FromCompressedFibre_mm" /> from the compressed fibre in web
   /// <paramref name="Label" />.
   /// </summary>
   public sealed record CarriedAt (double FromCompressedFibre_mm, string Label) : SectionAxis;
   /// <summary>
   /// The whole pass is on the compressed side of the axis.
   /// </summary>
   public sealed record WhollyCompressed (string Label) : SectionAxis;
   /// <summary>
   /// The whole pass is on the tension side of the axis.
   /// </summary>
   public sealed record WhollyInTension (string Label) : SectionAxis;
   /// <summary>
   /// The pass crossed the axis without a carried depth.
   /// </summary>
   public sealed record CrossesWithNoCarriedDepth : SectionAxis;
}
