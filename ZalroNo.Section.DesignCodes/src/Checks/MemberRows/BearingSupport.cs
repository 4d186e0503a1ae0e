using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

// === BEARING ===
/// <summary>
/// Sile leveklerinin desteklendiði, nasýl desteklendiði.
/// </summary>
public abstract record BearingSupport
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so an end is always
    /// NotStated or Stated.
    /// </summary>
    private BearingSupport()
    {
    }

    public abstract record NotStated : BearingSupport
    {
        private NotStated()
        {
        }

        /// <summary>
        /// Tells which half of a stated support is missing.
        /// </summary>
        public sealed record NoSupportMaterial : NotStated;
        public sealed record NoBedding : NotStated;
    }
    
    public sealed record Stated(SupportMaterial Material, Bedding Bedding) : BearingSupport;
}

// === SUPPORT MATERIAL ===
/// <summary>
/// Sile leveðinin desteklenmesi için ne kullanýlmýþ -tugla, beton, çelik.
/// </summary>
public abstract record SupportMaterial
{
    /// <summary>
    /// The same closure applies here: a material is only Brickwork, Concrete or Steel.
    /// </summary>
    private SupportMaterial()
    {
    }

    public sealed record Brickwork(Pressure DesignCompressiveStrength) : SupportMaterial;
    public sealed record Concrete(
        DomainObjects.Materials.ConcreteGrade Grade, 
        ConcreteReinforcement Reinforcement,
        ConcreteCasting Casting) : SupportMaterial;
    
    public sealed record Steel : SupportMaterial;    
}
