using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// A reinforcement grade as a library publishes it: Class A, <c>500SP</c> and the like — the
/// <i>properties</i> of a grade, not a section's chosen reinforcement.
/// </summary>
/// <remarks>
/// <para>
/// This is why <c>fyd</c> may not be stored here any more than on the material: <c>fyd</c> is
/// <c>fyk / γs</c>, and <c>γs</c> is a <i>Session.Environment.Policy</i> reference value that varies
/// case to case. Stored, the catalogue would have to be rewritten to match every standard, and a
/// rewrite of a global data file is how a temporary convenience turns permanent.
/// </para>
/// <para>
/// <c>εu</c> and the ductility class travel together: a grade without an <c>εu</c> is not a grade.
/// But because <c>εu</c> may arrive as a <i>range</i>, a grade may exist with no single number.
/// </para>
/// </remarks>
public sealed record ReinforcementGrade
{
    /// <summary>EN 1992-1-1 §3.2.7(4) — <c>Es</c> for reinforcing steel.</summary>
    public const double DefaultEs_GPa = 200.0;

    /// <summary>The clause behind <see cref="DefaultEs_GPa"/>.</summary>
    public const string DefaultEsClause = "EC2 §3.2.7(4)";

    /// <summary>
    /// Explicit backing fields let the init accessors validate. Required only forces a value to be
    /// set, not a valid one.
    /// </summary>
    private readonly double _fyk_MPa;
    private readonly DuctilityClass _ductility;

    /// <summary>
    /// The grade's name, as design regulations refer to it — <c>"Class_C"</c>, <c>"500SP"</c> —
    /// and thus the library key.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Characteristic yield strength, <c>fyk</c>, in MPa. The code value the grade carries; the
    /// national annex's <c>γs</c> is <i>not</i> applied here.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is not positive.</exception>
    public required double Fyk_MPa
    {
        get => _fyk_MPa;
        init
        {
            // Written as a negated comparison so that NaN fails along with zero and negatives.
            // Positive infinity still passes.
            if ( !( value > 0 ) )
            {
                // The rejected value travels with the exception, so a bad library entry can be
                // traced.
                throw new ArgumentOutOfRangeException(nameof(Fyk_MPa), value, "The characteristic yield strength must be greater than zero.");
            }

            // The check also runs when a with-expression sets Fyk_MPa, so a copy cannot carry an
            // invalid value either.
            _fyk_MPa = value;
        }
    }

    /// <summary>The grade's ductility class.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
    public required DuctilityClass Ductility
    {
        get => _ductility;
        // Null is rejected here because EpsilonUk_Percent and HardeningRatio read straight through
        // Ductility. Left null, they would fail only on first read, far from the cause.
        init => _ductility = value ?? throw new ArgumentNullException(nameof(Ductility), "A reinforcement grade must state its ductility.");
    }

    /// <summary>The bond condition.</summary>
    public required BondType Bond { get; init; }

    /// <summary>
    /// How the steel is formed — hot-rolled or cold-worked. Defaults to
    /// <see cref="ReinforcementForming.UnspecifiedByStandard"/>: a grade need not name one.
    /// </summary>
    public ReinforcementForming Forming { get; init; } = ReinforcementForming.UnspecifiedByStandard.Anonymous;

    /// <summary>
    /// The elastic modulus, as the grade carries it. Optional, and <i>typically unused</i>: when
    /// <see cref="MaterialOverride{TValue}.Code"/> there is no value here and
    /// <see cref="Es_GPa"/> resolves to <see cref="DefaultEs_GPa"/>.
    /// </summary>
    public required MaterialOverride<double> EsOverride { get; init; }

    /// <summary>Any free text — issuer, commercial designation, reservations.</summary>
    public string? Description { get; init; }

    /// <summary>
    /// A grade characterised by its <b>code values</b>: <see cref="Forming"/> left at its default and
    /// <see cref="EsOverride"/> <see cref="MaterialOverride{TValue}.Code"/>. The
    /// EN 1992-1-1 §3.2.2 class grades are exactly this.
    /// </summary>
    public static ReinforcementGrade CodeDerived ( string name, double fyk_MPa, DuctilityClass ductility, BondType bond ) =>
        new()
        {
            Name = name,
            Fyk_MPa = fyk_MPa,
            Ductility = ductility,
            Bond = bond,
            EsOverride = MaterialOverride<double>.CodeDerived.Instance
        } ;

    /// <summary>The elastic modulus, resolved — the national annex's, else the code's 200 GPa.</summary>
    [JsonIgnore]
    public MaterialValue<double> Es_GPa => EsOverride.Resolve(() =>
        new MaterialValue<double>(DefaultEs_GPa, MaterialValueSource.Tabulated, null));

    /// <summary>Ultimate strain <c>εu</c> — a threshold when the ductility class is an <i>allowed range</i>.</summary>
    [JsonIgnore]
    public MaterialValue<double> EpsilonUk_Percent => Ductility.EpsilonUk_Percent;

    /// <summary><c>k</c>, the <c>ft / fy</c> hardening ratio — a threshold when it is a <i>minimum</i>.</summary>
    [JsonIgnore]
    public MaterialValue<double> HardeningRatio => Ductility.HardeningRatio;
}
