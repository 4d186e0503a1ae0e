using System;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// Where the transfer of load starts.
/// </summary>
public abstract record TransferStart
{
    /// <summary>
    /// A private constructor lets only the nested records derive, so every transfer start is either
    /// a bonded face or a member end.
    /// </summary>
    private TransferStart() { }

    /// <summary>
    /// A face reached after a bonded length.
    /// </summary>
    public sealed record BondedFace : TransferStart
    {
        /// <summary>
        /// Creates a bonded face.
        /// </summary>
        /// <param name="bondedLength">The bonded length, which cannot be negative.</param>
        /// <exception cref="ArgumentOutOfRangeException">The bonded length is negative.</exception>
        public BondedFace(Length bondedLength)
        {
            // Written as a negated check so that a length failing the comparison, such as NaN, is
            // rejected too, while zero is accepted.
            if (!(bondedLength >= Length.Zero))
            {
                throw new ArgumentOutOfRangeException(nameof(bondedLength), bondedLength, "A bonded length cannot be negative.");
            }

            BondedLength = bondedLength;
        }

        /// <summary>
        /// The bonded length.
        /// </summary>
        public Length BondedLength { get; }
    }

    /// <summary>
    /// The end of the member.
    /// </summary>
    public sealed record MemberEnd : TransferStart;
}
