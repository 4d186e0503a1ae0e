using System.Text.Json.Serialization;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DomainObjects.Materials;
using Pressure = UnitsNet.Pressure;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The support material a <see cref="PrecastElement"/> bears on.
/// <para>This type is the app-side specification input. <see cref="ToBearingSupport"/> converts it into
/// the design-check <see cref="BearingSupport"/>.</para>
/// </summary>
[JsonDerivedType(typeof(NotStated), "notStated")]
[JsonDerivedType(typeof(Steel), "steel")]
[JsonDerivedType(typeof(Concrete), "concrete")]
[JsonDerivedType(typeof(Brickwork), "brickwork")]
public abstract record PrecastSupportMaterial
{

    /// <summary>
    /// Converts this app-side input, together with the given <paramref name="bedding"/>, into the design-check type.
    /// </summary>
    public abstract BearingSupport ToBearingSupport(PrecastBedding bedding);


    /// <summary>
    /// Private, so only the nested records can derive, and the hierarchy stays closed to the four
    /// cases listed for JSON.
    /// </summary>
    private PrecastSupportMaterial()
    {
        ;
    }

    /// <summary>
    /// Support material not yet specified.
    /// </summary>
    public sealed record NotStated : PrecastSupportMaterial
    {

        /// <summary>
        /// Yields <see cref="BearingSupport.NotStated.NoSupportMaterial"/>, whatever the bedding.
        /// </summary>
        public override BearingSupport ToBearingSupport(PrecastBedding bedding) => new BearingSupport.NotStated.NoSupportMaterial();
    }

    /// <summary>
    /// Steel support material, combined with PrecastBedding via ToBearingSupport.
    /// </summary>
    public sealed record Steel : PrecastSupportMaterial
    {

        /// <summary>Steel; the bedding decides the resulting bearing support.</summary>
        public override BearingSupport ToBearingSupport(PrecastBedding bedding) => bedding.ToBearingSupport(new SupportMaterial.Steel());
    }

    /// <summary>
    /// Concrete support material, described by its grade, reinforcement and casting.
    /// </summary>
    public sealed record Concrete(ConcreteGrade Grade, SupportReinforcement Reinforcement, SupportCasting Casting) : PrecastSupportMaterial
    {
        /// <summary>The concrete grade.</summary>
        public ConcreteGrade Grade { get; init; } = Grade;

        /// <summary>Whether the concrete is reinforced or plain.</summary>
        public SupportReinforcement Reinforcement { get; init; } = Reinforcement;

        /// <summary>Whether the support is precast or cast in situ.</summary>
        public SupportCasting Casting { get; init; } = Casting;

        /// <summary>
        /// Maps grade, reinforcement and casting into the design-check support material and combines it with the bedding.
        /// </summary>
        public override BearingSupport ToBearingSupport(PrecastBedding bedding)
        {
            var grade = Grade;
            // There is no discard arm, so a Reinforcement value outside the two named members
            // throws SwitchExpressionException. The cast on the first arm gives the switch its
            // common base type.
            var reinforcement = Reinforcement switch
            {
                SupportReinforcement.Reinforced => (ConcreteReinforcement)new ConcreteReinforcement.Reinforced(),
                SupportReinforcement.Plain => new ConcreteReinforcement.Plain(),
            };
            // Same rule for Casting: an unnamed enum value throws rather than falling back to a
            // default.
            var casting = Casting switch
            {
                SupportCasting.Precast => (ConcreteCasting)new ConcreteCasting.Precast(),
                SupportCasting.CastInSitu => new ConcreteCasting.CastInSitu(),
            };
            // The bedding decides the result, and a NotStated bedding discards this material.
            // NotStated material never consults the bedding, so when both are unstated the result
            // is NoSupportMaterial.
            return bedding.ToBearingSupport(new SupportMaterial.Concrete(grade, reinforcement, casting));
        }
    }

    /// <summary>
    /// Brickwork support material, given by its design compressive strength.
    /// </summary>
    public sealed record Brickwork : PrecastSupportMaterial
    {

        /// <param name="designCompressiveStrength_MPa">The design compressive strength in MPa; must be finite and above zero.</param>
        public Brickwork(double designCompressiveStrength_MPa)
        {
            // The value is checked before it is stored, and the property has no setter, so no
            // Brickwork exists with a zero, negative, NaN or infinite strength.
            PrecastBedding.RefuseStrength(designCompressiveStrength_MPa);
            DesignCompressiveStrength_MPa = designCompressiveStrength_MPa;
        }

        /// <summary>The design compressive strength in MPa.</summary>
        public double DesignCompressiveStrength_MPa { get; }

        /// <summary>Combines the brickwork support material with the bedding.</summary>
        public override BearingSupport ToBearingSupport(PrecastBedding bedding) => bedding.ToBearingSupport(new SupportMaterial.Brickwork(Pressure.FromMegapascals(DesignCompressiveStrength_MPa)));
    }
}
