namespace ZalroNo.Section.Member;

/// <summary>
/// Dead load carried by a bar per metre of its length. Pure data — no design code, no
/// checking-backend dependency. Discriminated by which method produced it.
/// </summary>
public abstract record MemberSelfWeight
{
    /// <summary>
    /// "<c>FromArea</c>": dead load of precast concrete derived from a section area —
    /// 25 kN/m³, the concrete unit weight of EN 1991-1-1 Annex A.
    /// </summary>
    public const double UnitWeight_kNPerM3 = 25.0;

    /// <summary>
    /// Gravitational acceleration, m/s², used to turn a structural mass per unit length
    /// into a dead load: G = mass × 9.81 / 1000.
    /// </summary>
    public const double Gravity_m_per_s2 = 9.81;

    /// <summary>
    /// Private so only the nested records can derive; the set of methods stays closed.
    /// </summary>
    private MemberSelfWeight() { }

    /// <summary>
    /// Downward dead load (kN/m) for a structural mass per unit length (kg/m).
    /// </summary>
    public static Double WeightOfMass(Double kg_per_m) => kg_per_m * Gravity_m_per_s2 / 1000.0;

    /// <summary>
    /// The self-weight per metre of length of a bar of the given section area.
    /// </summary>
    internal abstract Double PerMetre(Double runArea_m2, Double sectionArea_m2);

    /// <summary>The backend's own authored load: downward dead load and its joint grout.</summary>
    public sealed record Published(Double Downward_kNPerM, JointGrout Joints) : MemberSelfWeight
    {
        /// <summary>
        /// Scales the published load by the run's share of the section: 6 kN/m with 0.1 of 0.4 m²
        /// gives 1.5 kN/m. A zero section area yields infinity or NaN, not an exception.
        /// </summary>
        internal override Double PerMetre(Double runArea_m2, Double sectionArea_m2) =>
            Downward_kNPerM * runArea_m2 / sectionArea_m2;
    }

    /// <summary>Carried from the member's type.</summary>
    public sealed record Typed(Double Downward_kNPerM) : MemberSelfWeight
    {
        /// <summary>
        /// Same share-of-section scaling as Published; no joint grout is carried here.
        /// </summary>
        internal override Double PerMetre(Double runArea_m2, Double sectionArea_m2) =>
            Downward_kNPerM * runArea_m2 / sectionArea_m2;
    }

    /// <summary>
    /// "<c>FromArea</c>": dead load derived from a section area — 25 kN/m³.
    /// </summary>
    public sealed record FromArea : MemberSelfWeight
    {
        /// <summary>
        /// Section area is ignored: 0.2 m² of run gives 25 × 0.2 = 5 kN/m.
        /// </summary>
        internal override Double PerMetre(Double runArea_m2, Double sectionArea_m2) =>
            UnitWeight_kNPerM3 * runArea_m2;
    }
}
