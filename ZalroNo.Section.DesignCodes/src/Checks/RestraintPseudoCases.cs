using ZalroNo.Section.DesignCodes.Checks.Copy;
namespace ZalroNo.Section.DesignCodes.Checks;
/// <summary>
/// The derived case identities (and display names) that carry restraint-built arms through
/// the load system — the v2 imposed-deformation demand of the ground-restrained slab
/// decisions.
/// They enter the governing enumeration's <c>applicableCases</c>
/// DIRECTLY — never via <c>LoadCaseKind</c>, which the solve paths exhaust against the
/// PERSISTED set (adding a kind would itself raise <c>SolveDescription.Kind</c> and bump the
/// certificate fingerprint of every persisted check — deliberately avoided). The plate plugs
/// them into the derived well-known set next to the transport case and the imposed-deformation
/// storage shadow (<c>ZalroNoPlugin.DerivedWellKnownCaseIds</c>): the answer key's
/// mechanism nodes cite kind <c>"derived"</c> by id, and the live id set must CONTAIN every
/// cited id (the materialization gate's verifier). The certificate fingerprint
/// MUST NOT move — nothing here reaches a persisted certificate. The case identities are
/// fixed, well-known constants, same rationale as the transport-case identity.
/// </summary>
public static class RestraintPseudoCases
{
    /// <summary>Display name of <see cref="LongTermId"/> (mechanism: ConcreteLongTerm).</summary>
    public const string LongTermName = "Imposed deformation (long term)";

    /// <summary>
    /// Display name of <see cref="InternalId"/> — the early-thermal claim:
    /// the slab cannot shorten as a whole, one part cools or shrinks faster and hinders the
    /// rest. Distinct from "early age" by design: the same imposed-deformation demand (⅓
    /// factor, cracked-stiffness actions) with a genuine ROW-2 justification — the
    /// differential mechanism, not a ROW-2 attack on the uniform englobant one. A class of
    /// restraint; the concrete per-element hook (clause 7.4.3 expected behaviour) is a
    /// separate report, and side B aligns on the same identity/name when it lands.
    /// </summary>
    public const string InternalName = "Imposed deformation (internal restraint, early thermal)";

    /// <summary>
    /// The display name of a mechanism-aware early-age IMPOSED ARM (rule 7: an imposed arm
    /// carries its own <c>Name</c>, since <c>combinationName</c> comes only from the
    /// demand axis) — the same convention as the windowless <see cref="P2005CaseEnumerator"/>
    /// restraint families and the edge web: a non-finite window renders <c>"∞d"</c>. The
    /// window rendering is the shared <see cref="SignedRestraintFactor.DaysToken"/> (rule 3:
    /// every restraint name that carries a window reads <c>"…, ≤ …"</c>; the gate's
    /// <c>DaysSuffix</c> agrees on finite windows).
    /// </summary>
    public static string EarlyAgeName(double t_days)
        => RestraintPseudoCaseCopy.EarlyAge(t_days);

    /// <summary>
    /// The internal-mechanism early-age naming: the extra disambiguator carries the split a
    /// plain "early age" name never had (rule 5 — overloaded semantics need a MORE specific
    /// name, not a bare one; the explainer docs record name collision as a silent caller
    /// bug on this system), ordered by restraint surface (outer face first).
    /// </summary>
    public static string MechanismEarlyAgeName(bool isEdge, double t_days)
        => RestraintPseudoCaseCopy.MechanismEarlyAge(isEdge, t_days);

    /// <summary>The long-term twin of <see cref="MechanismEarlyAgeName"/>.</summary>
    public static string MechanismLongTermName(bool isEdge)
        => RestraintPseudoCaseCopy.MechanismLongTerm(isEdge);

    /// <summary>The identity twin of <see cref="MechanismEarlyAgeName"/> — the edge-strip
    /// early-age case id when <paramref name="isEdge"/>, else the end-strip one.</summary>
    public static Guid MechanismEarlyAgeId(bool isEdge)
        => isEdge ? EdgeEarlyAgeId : EndEarlyAgeId;

    /// <summary>The identity twin of <see cref="MechanismLongTermName"/>.</summary>
    public static Guid MechanismLongTermId(bool isEdge)
        => isEdge ? EdgeLongTermId : EndLongTermId;

    /// <summary>Restrained early-age deformation demand (mechanism: ConcreteEarlyAge).</summary>
    public static readonly Guid EarlyAgeId = new("7e57a1a1-ea01-4c05-9b1a-1992e3a4bde1");

    /// <summary>Restrained long-term deformation demand (mechanism: ConcreteLongTerm).</summary>
    public static readonly Guid LongTermId = new("7e57a1a1-1071-4c05-9b1a-1992e3a4bde2");

    /// <summary>
    /// Mechanism-aware imposed-deformation EDGE-strip early-age demand — companion of
    /// <see cref="EarlyAgeId"/>. The demand's surface selector ONLY (rule 7: the name never
    /// becomes a branch condition). Retired ids are never reused (a consumer's stored
    /// references stay meaningful).
    /// </summary>
    public static readonly Guid EdgeEarlyAgeId = new("7e57a1a1-ed6e-4c05-9b1a-1992e3a4bde3");

    /// <summary>Mechanism-aware imposed-deformation EDGE-strip long-term — companion of
    /// <see cref="LongTermId"/>.</summary>
    public static readonly Guid EdgeLongTermId = new("7e57a1a1-ed6e-4c05-9b1a-1992e3a4bde4");

    /// <summary>Mechanism-aware imposed-deformation END-strip early-age demand — companion
    /// of <see cref="EarlyAgeId"/>. The surface selector only (same practice as
    /// <see cref="EdgeEarlyAgeId"/>).</summary>
    public static readonly Guid EndEarlyAgeId = new("7e57a1a1-e4d0-4c05-9b1a-1992e3a4bde5");

    /// <summary>Mechanism-aware imposed-deformation END-strip long-term — companion of
    /// <see cref="LongTermId"/>.</summary>
    public static readonly Guid EndLongTermId = new("7e57a1a1-e4d0-4c05-9b1a-1992e3a4bde6");

    /// <summary>
    /// Restrained EARLY-THERMAL imposed deformation — the same demand as
    /// <see cref="EarlyAgeId"/> (⅓ factor, cracked-stiffness actions, differential mechanism,
    /// 28 days), distinct IDENTITY by design: the displayed cases split by claim, never a
    /// filter — the ROW-2 distinction lives in this class and the skeleton wiring, NOT in
    /// <c>EngineeringRow.For</c>.
    /// </summary>
    public static readonly Guid InternalId = new("7e57a1a1-15ec-4c05-9b1a-1992e3a4bde7");
}
