using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DomainObjects.LoadCases;
using System;
using System.Collections.Immutable;

namespace ZalroNo.Section.Member;

/// <summary>
/// <c>Rule_3_Ledge</c>'s Alone blend already carries its forced loaded side with weight 1.0; this flags
/// that one member per side and records the actions of that side, per
/// CL3.GF3.16.5.2 / CL3.GF3.16.5.3(4).
/// </summary>
/// <param name="Side">The side being flagged as the Alone blend's loaded side.</param>
/// <param name="Actions">
/// The mutually-exclusive variants of that side's ledge blend, as <see cref="LoadAction"/>s.
/// </param>
public sealed record LedgeAlone(LedgeSide          Side,
                                ImmutableArray<LoadAction> Actions)
{
   /// <summary>
   /// <c>HalfOf({loadId}, {side})</c> - a deterministic derived GUID that identifies a ledge side's
   /// Alone blend consistently wherever it is keyed by load id. The load's last GUID byte is XORed with
   /// one fixed pattern per side (byte 0 stays the base load's prefix). NOT a real persisted id and must
   /// never be saved or stored as a combination's own load id.
   /// </summary>
   public static Guid HalfOf(Guid   loadId,
                             LedgeSide side)
   {
      // Sixteen bytes is a GUID's full size, so the write always fits.
      Span<byte> bytes = stackalloc byte[16];
      loadId.TryWriteBytes(bytes);

      ref byte last = ref bytes[15];
      // The two patterns differ in every bit, so the two sides' ids differ from each other and
      // from the load id. A last byte of 0x00 becomes 0x5A or 0xA5. Sides other than Left take
      // 0xA5.
      last ^= side == LedgeSide.Left ? (byte)0x5A : (byte)0xA5;

      return new Guid(bytes);
   }
}
