using System;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// One strand in a saved strand configuration, as the popup lists it: where it sits, how many
/// strands it stands for, and why this section refuses it (null when it fits).
/// </summary>
public sealed record StrandConfigurationStrand(Guid Id, string Name, string Where, int StrandCount, string Refusal)
{
   /// <summary>
   /// Only a null Refusal counts as fitting; any string at all marks the strand refused.
   /// </summary>
   public bool Fits => Refusal == null;
}
