using System;
using System.Globalization;
using System.Text.Json.Serialization;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using Bedding = ZalroNo.Section.DesignCodes.Checks.MemberRows.Bedding;
using Pressure = UnitsNet.Pressure;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The bedding of a <see cref="PrecastElement"/> on its support.
/// This type is the app-side specification input. <see cref="ToBearingSupport"/> converts it into the
/// design-check <see cref="BearingSupport"/>.
/// </summary>
[JsonDerivedType(typeof(NotStated), "notStated")]
[JsonDerivedType(typeof(Dry), "dry")]
[JsonDerivedType(typeof(Bedded), "bedded")]
public abstract record PrecastBedding
{

    /// <summary>Converts this specific app-side input into the design-check type, given the already-checked <paramref name="material"/>.</summary>
    public abstract BearingSupport ToBearingSupport(SupportMaterial material);

    /// <summary>
    /// Private, so only the three nested records can derive.
    /// </summary>
    private PrecastBedding()
    {
        ;
    }

    /// <summary>
    /// Written as a negated "above zero and finite" test so that NaN, which fails every comparison,
    /// is refused too: 0, -1, NaN and +∞ throw, while 0.5 passes. It is internal so that Brickwork
    /// shares the same rule.
    /// </summary>
    internal static void RefuseStrength(double strength_MPa)
    {
        // Invariant culture keeps the number's format independent of the thread culture, e.g. 2.5
        // rather than 2,5.
        if (!(strength_MPa > 0 && Double.IsFinite(strength_MPa))) throw new ArgumentException(string.Create(CultureInfo.InvariantCulture, $"A strength above 0 MPa; got {strength_MPa} MPa."));
    }

    /// <summary>
    /// Bedding of a <see cref="PrecastElement"/> to its support is not yet specified.
    /// </summary>
    public sealed record NotStated : PrecastBedding
    {

        /// <summary>
        /// Yields <see cref="BearingSupport.NotStated.NoBedding"/>, whatever the support material.
        /// </summary>
        public override BearingSupport ToBearingSupport(SupportMaterial material) => new BearingSupport.NotStated.NoBedding();
    }

    /// <summary>
    /// Dry bearing, without bedding material.
    /// </summary>
    public sealed record Dry : PrecastBedding
    {
        /// <summary>
        /// The material passes through unchanged, and only the bedding kind is added.
        /// </summary>
        public override BearingSupport ToBearingSupport(SupportMaterial material) => new BearingSupport.Stated(material, new Bedding.Dry());
    }

    /// <summary>
    /// Bedding with a known strength.
    /// </summary>
    public sealed record Bedded : PrecastBedding
    {

        /// <param name="beddingStrength_MPa">The bedding strength in MPa; must be finite and above zero.</param>
        public Bedded(double beddingStrength_MPa)
        {
            RefuseStrength(beddingStrength_MPa);
            BeddingStrength_MPa = beddingStrength_MPa;
        }

        /// <summary>
        /// Always finite and above zero, as enforced by the constructor.
        /// </summary>
        public double BeddingStrength_MPa { get; }

        /// <summary>
        /// Combines the support material with the bedding strength.
        /// </summary>
        public override BearingSupport ToBearingSupport(SupportMaterial material) => new BearingSupport.Stated(material, new Bedding.Bedded(Pressure.FromMegapascals(BeddingStrength_MPa)));
    }
}
