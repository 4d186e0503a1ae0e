using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

namespace ZalroNo.Section.DesignCodes.Loads;

/// <summary>
///     The design actions the Annex-J interaction expressions consume, shaped from a case's forces by member type:
///     a slab carries moments and shear (N, M, V) but torque is absent; a beam and the hollow-core rule also carry
///     torque (N, M, V, T).
/// </summary>
/// <remarks>
///     <para>
///         The torque-absent case holds torque at <see cref="UnitsNet.Torque.Zero" />, as a numeric zero the
///         interaction expressions substitute. This is deliberately not a decorator or a surface shape: the
///         panel forms one per case from the forces, and the scalar resolver is only handed the shape
///         the rule carries.
///     </para>
/// </remarks>
public sealed record DesignActions
{
    /// <summary>
    ///     The design actions for a case’s forces on the given member: torque is carried by a member that
    ///     <see cref="CarriesTorque" />; otherwise torque is absent (held at zero).
    /// </summary>
    public static DesignActions For<TForces>(TForces f, MemberType m) where TForces : IForceComponents
    {
        // Shaping happens in ComponentsOf; this only wraps its result, so the two always agree.
        Components c = ComponentsOf(f, m);

        return new DesignActions(c.N, c.Mx, c.My, c.Vx, c.Vy, c.T);
    }

    /// <summary>
    ///     The components of a case's forces in native units for the given member: a member carrying only one-way
    ///     actions keeps N, Mx and Vy, and T where it carries torque, and holds the rest at zero; otherwise all six
    ///     are kept.
    /// </summary>
    internal static Components ComponentsOf<TForces>(TForces f, MemberType m) where TForces : IForceComponents
    {
        // A slab or beam takes this branch, so the case's My and Vx are dropped even when non-zero,
        // and T too unless the member carries torque.
        if (CarriesOnlyOneWayActions(m))
        {
            // For example, a beam case with T_kNm = 5 and Vx_kN = 12 yields T = 5 kNm and Vx = 0, a
            // slab case T = 0 too; N, Mx and Vy pass through converted from kN and kNm.
            return new Components(UnitsNet.Force.FromKilonewtons(f.N_kN), UnitsNet.Torque.FromKilonewtonMeters(f.Mx_kNm),
                UnitsNet.Torque.Zero, UnitsNet.Force.Zero, UnitsNet.Force.FromKilonewtons(f.Vy_kN),
                CarriesTorque(m) ? UnitsNet.Torque.FromKilonewtonMeters(f.T_kNm) : UnitsNet.Torque.Zero);
        }

        // Only the hollow-core slab reaches here, and all six components are kept as given.
        return new Components(UnitsNet.Force.FromKilonewtons(f.N_kN), UnitsNet.Torque.FromKilonewtonMeters(f.Mx_kNm),
            UnitsNet.Torque.FromKilonewtonMeters(f.My_kNm), UnitsNet.Force.FromKilonewtons(f.Vx_kN),
            UnitsNet.Force.FromKilonewtons(f.Vy_kN), UnitsNet.Torque.FromKilonewtonMeters(f.T_kNm));
    }

    /// <summary>
    ///     The six action components in native units — for a torque-absent member, torque held at
    ///     <see cref="UnitsNet.Torque.Zero" />.
    /// </summary>
    /// <param name="N">The axial demand N.</param>
    /// <param name="Mx">The bending moment Mx.</param>
    /// <param name="My">The bending moment My.</param>
    /// <param name="Vx">Major-axis shear demand.</param>
    /// <param name="Vy">Minor-axis shear demand.</param>
    /// <param name="T">The uniform torsional moment T (Annex J only).</param>
    internal readonly record struct Components(UnitsNet.Force N, UnitsNet.Torque Mx, UnitsNet.Torque My,
        UnitsNet.Force Vx, UnitsNet.Force Vy, UnitsNet.Torque T);

    /// <summary>
    ///     Whether the member carries torque, so its torsion is checked and, under the singly-reinforced hollow-core
    ///     rule, its Annex-J interaction compares V with V<sub>Ed,T</sub> and can fall to an alternate arm (J.8(3)).
    /// </summary>
    public bool CarriesTorsion()
    {
        // Answers from the stored T, so the result follows the values For kept for the member type
        // rather than the member type itself.
        return TorsionDemand.Carries(T);
    }

    /// <summary>
    ///     Whether the member carries its shear on the given axis, else that shear is no demand at all.
    /// </summary>
    public bool CarriesShear(ShearAxis axis)
    {
        // The switch has no default arm, so an undefined ShearAxis value throws
        // SwitchExpressionException.
        UnitsNet.Force v = axis switch
        {
            ShearAxis.Vy => Vy,
            ShearAxis.Vx => Vx
        };

        return ShearDemands.Carries(v);
    }

    /// <summary>
    ///     Whether the member carries either shear axis, read across both.
    /// </summary>
    public bool CarriesShear()
    {
        // Vy is tested first and short-circuits, so Vx is read only when Vy carries nothing.
        return CarriesShear(ShearAxis.Vy) || CarriesShear(ShearAxis.Vx);
    }

    /// <summary>
    ///     Whether the member carries only these one-way actions (N, Mx, Vʏ), so its case minor-axis moment, and its
    ///     torque unless it <see cref="CarriesTorque" />, are the record’s "not carried" zeros and a slab’s Mʏ is its excluded direct-punching term
    ///     (§6.2.3/§6.3; J.3(1), J.4, J.5(1), J.7 all carry just N, Mx, Vʏ, T≡0).
    /// </summary>
    public static bool CarriesOnlyOneWayActions(MemberType m)
    {
        // No default arm: a new MemberType throws here until it gets an arm, and CarriesTorque
        // needs one too.
        return m switch
        {
            MemberType.Slab => true,
            MemberType.Beam => true,
            MemberType.CompositeBeam => true,
            MemberType.HollowCoreSlab => false
        };
    }

    /// <summary>
    ///     Whether the member carries torque, so its flexure reinforces the combined equivalent bending of (5.34):
    ///     a beam or hollow-core slab does (§6.2.3/§J.8(2)); a one-way slab carries no torque at all on the S-N
    ///     provenance, so its flexure is the bending-only rule (§6.3).
    /// </summary>
    public static bool CarriesTorque(MemberType m)
    {
        // This table is independent of CarriesOnlyOneWayActions. A beam answers true in both, so
        // keep each table in step deliberately when adding a member type.
        return m switch
        {
            MemberType.Beam => true,
            MemberType.CompositeBeam => true,
            MemberType.HollowCoreSlab => true,
            MemberType.Slab => false
        };
    }

    /// <summary>
    ///     Native-unit copies of these actions - this record wraps values already in their native forms,
    ///     so the copy shares them.
    /// </summary>
    internal Components AsComponents()
    {
        // The UnitsNet quantities are structs, so the components are copied by value.
        return new Components(N, Mx, My, Vx, Vy, T);
    }

    /// <summary>
    ///     The axial demand N.
    /// </summary>
    public UnitsNet.Force N { get; }

    /// <summary>
    ///     The bending moment Mx.
    /// </summary>
    public UnitsNet.Torque Mx { get; }

    /// <summary>
    ///     The bending moment My - zero for a member carrying only one-way actions.
    /// </summary>
    public UnitsNet.Torque My { get; }

    /// <summary>
    ///     The major-axis shear demand Vx.
    /// </summary>
    public UnitsNet.Force Vx { get; }

    /// <summary>
    ///     The minor-axis shear demand Vy.
    /// </summary>
    public UnitsNet.Force Vy { get; }

    /// <summary>
    ///     The torsional moment T - zero where the member does not carry torque.
    /// </summary>
    public UnitsNet.Torque T { get; }

    /// <summary>
    ///     Creates the design actions, including a member-type's kept N, Vy and Mx.
    /// </summary>
    private DesignActions(UnitsNet.Force n, UnitsNet.Torque mx, UnitsNet.Torque my, UnitsNet.Force vx, UnitsNet.Force vy, UnitsNet.Torque t)
    {
        // Only For reaches this private constructor, so every instance has passed the member-type
        // shaping in ComponentsOf.
        N = n;
        Mx = mx;
        My = my;
        Vx = vx;
        Vy = vy;
        T = t;
    }
}
