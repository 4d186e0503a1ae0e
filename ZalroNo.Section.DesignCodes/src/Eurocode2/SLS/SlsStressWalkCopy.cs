/*
 * Holds the fixed and composed display text for the §7.2 stress check's worked calculation,
 * together with StressActions, which names the load combination the stresses are read under. Most
 * entries are constants; the methods splice a caller's reason, a ratio symbol, a holes phrase or
 * the combination's axial-force symbol into a fixed sentence. Holes turns a list of hole kinds
 * into one phrase, and a null result from it makes ConcreteInCompression, WholeConcrete and
 * NetConcreteArea fall back to their shorter wording. StressActions can only be built inside the
 * record, so its instances are the four static ones or copies of them; each pairs a subscript used
 * in symbols with an adjective used in labels.
 */
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Display text of the §7.2 stress check.
/// </summary>
public static class SlsStressWalkCopy
{
    public const string CrackedHeading = "Cracked section (Stadium II)";
    public const string UncrackedHeading = "Uncracked section (Stadium I)";

    public const string ModularRatio = "Modular ratio";
    public const string EffectiveModularRatio = "Effective modular ratio";

    /// <summary>
    /// The fixed sentence already ends with a full stop and a space, so the caller's reason should
    /// be a complete sentence of its own.
    /// </summary>
    public static string WaitsOnTheCreepCoefficient(string reason) =>
        "The long-term stresses need the creep coefficient. " + reason;

    public const string CreepCoefficientOfTheCreepPage =
        "The creep coefficient on the Creep and Shrinkage page: the quasi-permanent load is sustained, so the concrete creeps under it.";

    /// <summary>
    /// Unlike LongTermStress below, this line writes the modulus as plain text with no $
    /// delimiters.
    /// </summary>
    public const string SolvedOnTheLongTermSection =
        "Solved on the long-term section, with the concrete at E_c,eff = E_cm/(1 + φ) (EC2 Eq. 7.20) and φ from the Creep and Shrinkage page.";

    /// <summary>
    /// The backslashes are doubled only because this is a regular C# literal, so the stored text
    /// holds single backslashes, for example \mathrm inside the $…$ math span.
    /// </summary>
    public const string LongTermStress =
        "The long-term stress, on $E_{\\mathrm{c,eff}} = E_{\\mathrm{cm}}/(1 + \\varphi)$: EC2 §7.4.3(5) reads a sustained load on the effective modulus.";

    public const string SteelStressInTheCrack = "Steel stress in the crack";
    public const string TendonStressInTheCrack = "Tendon stress in the crack";
    public const string TendonStressReadAtACrack =
        "Read at a crack: the concrete carries no tension, so the tendons balance the moment about the concrete compression.";
    public const string LeverArmOfTheTendons = "Lever arm of the tendons about the concrete compression";
    /// <summary>
    /// The $…$ spans hold LaTeX, so the symbols here must keep the same spelling as the leaves the
    /// calculation shows.
    /// </summary>
    public const string ConcreteCompressionActsAt =
        "The concrete compression acts $I_{c} / S_{c}$ from the neutral axis; the strain gradient across each strand adds $\\alpha_{p} I_{p} / S_{c}$.";
    public const string StrandsAboutTheirOwnCentroids =
        "Every bonded strand's second moment about its own centroid.";

    public const string SecondMomentOfArea = "Second moment of area";
    public const string TransformedArea = "Area";
    public const string LeverOfTheAxialForce = "Lever arm of the axial force";
    public const string MomentAboutTheNeutralAxis = "Moment about the neutral axis";
    public const string StressFromTheAxialForce = "Stress from the axial force";
    public const string StressFromTheMomentAtTheCompressionFace = "Stress from the moment at the compression face";
    public const string StressFromTheMomentAtTheBar = "Stress from the moment at the bar";
    public const string CrackedNeutralAxisDepth =
        "Found numerically: the depth at which the stresses balance the applied actions with no concrete in tension.";

    public const string FirstMomentOfTheCompressionSide = "First moment of the compression side";
    public const string FirstMomentOfTheTensionBars = "First moment of the tension bars";
    public const string ConcreteAboutTheNeutralAxis =
        "The whole concrete on the compression side of the neutral axis, about that axis.";
    public const string CompressionBars = "The bars on the compression side of the neutral axis.";
    public const string TensionBars = "The bars on the tension side of the neutral axis.";
    public const string CentroidOfTheCompressionBars = "The depth of the compression bars' centroid.";
    public const string CentroidOfTheTensionBars = "The depth of the tension bars' centroid.";

    public const string ConcreteForce = "Concrete compression force";
    public const string ForceInTheCompressionBars = "Force in the compression bars";
    public const string ForceInTheTensionBars = "Force in the tension bars";
    public const string ForceInTheCompressionStrands = "Force in the compression-side strands beyond their prestress";
    public const string ForceInTheTensionStrands = "Force in the tension-side strands beyond their prestress";
    public const string CompressionStrandsDisplaceConcrete =
        "The strands displace concrete, so their area counts $\\alpha_{p} - 1$ times.";
    public const string SumOfTheForces = "Sum of the forces, tension positive";
    /// <summary>
    /// This is the wording for a zero axial force; ForcesBalanceTheAxialForce gives the wording for
    /// the case with an axial force, naming its symbol.
    /// </summary>
    public const string ForcesBalanceWithNoAxialForce =
        "Equals zero, as no axial force acts: the forces balance at this $x$.";

    /// <summary>
    /// The ratio is placed inside math delimiters, so it must be LaTeX with no $ of its own; for
    /// example \alpha_{e} gives "$\alpha_{e} - 1$ times".
    /// </summary>
    public static string CompressionBarsDisplaceConcrete(string ratio) =>
        "The compression bars displace concrete, so their area counts $" + ratio + " - 1$ times.";

    /// <summary>
    /// AxialForceSymbol already braces the subscript, so Characteristic gives "Equals $N_{char}$:
    /// the forces balance at this $x$."
    /// </summary>
    public static string ForcesBalanceTheAxialForce(StressActions actions) =>
        "Equals $" + actions.AxialForceSymbol + "$: the forces balance at this $x$.";

    /// <summary>
    /// The argument is wrapped in $ here, so it must be a bare LaTeX expression without delimiters.
    /// </summary>
    public static string FirstMomentsBalance(string compressionSideLatex) =>
        "Equals $" + compressionSideLatex + "$: the first moments balance at this $x$.";

    /// <summary>
    /// A null holes phrase ends the sentence at "axis."; "bar and strand" gives ", less any bar and
    /// strand holes in it."
    /// </summary>
    public static string ConcreteInCompression(string? holes) =>
        "The concrete on the compression side of the neutral axis, about that axis"
        + (holes == null ? "." : ", less any " + holes + " holes in it.");

    /// <summary>
    /// The symbol follows the combination, so QuasiPermanent gives $N_{qp}$.
    /// </summary>
    public static string DepthOfTheAxialForce(StressActions actions) =>
        "The depth of the uncracked section's centroid, where $" + actions.AxialForceSymbol + "$ acts.";

    public static string WholeConcrete(string? holes) =>
        "The whole concrete section about its centroidal axis"
        + (holes == null ? "." : ", less the " + holes + " holes.");

    /// <summary>
    /// The null test is the reverse of the one in WholeConcrete, but it has the same effect: null
    /// gives the whole-section wording.
    /// </summary>
    public static string NetConcreteArea(string? holes) =>
        holes != null ? "The concrete less the " + holes + " holes." : "The whole concrete section.";

    /// <summary>
    /// The holes a section gives back, spelt the way the model names them,
    /// <c>A, B and C</c>. Null when there are none.
    /// </summary>
    public static string? Holes(IReadOnlyList<string> kinds) => kinds.Count switch
    {
        0 => null,
        1 => kinds[0],
        _ => string.Join(", ", kinds.Take(kinds.Count - 1)) + " and " + kinds[^1],
    };

    public const string BarsAboutTheNeutralAxis =
        "Every bar's $A_{s} (d - x)^2$ plus its own second moment.";
    public const string CentroidDepth = "The depth of the centroid.";
    public const string BarsAboutTheCentroid =
        "Every bar's $A_{s} (d - z_{I})^2$ plus its own second moment.";

    /// <summary>
    /// These singular kind words are what Holes joins; for example ["bar", "strand", "duct"]
    /// becomes "bar, strand and duct", and a single kind is returned as it is.
    /// </summary>
    public const string BarHoles = "bar";
    public const string StrandHoles = "strand";
    public const string DuctHoles = "duct";
    public const string StrandsAboutTheNeutralAxis =
        "Every bonded strand's $A_{p} (d_{p} - x)^2$ plus its own second moment.";
    public const string StrandsAboutTheCentroid =
        "Every bonded strand's $A_{p} (d_{p} - z_{I})^2$ plus its own second moment.";
    public const string DepthOfThePrestress = "The depth of the strands' centroid.";
    public const string LeverOfThePrestress = "Lever arm of the prestress about the neutral axis";
    public const string EccentricityOfThePrestress = "Eccentricity of the prestress";
    public const string MomentAboutTheCentroid = "Moment about the centroid";
    public const string StressFromThePrestress = "Stress from the prestress";
    public const string StressFromThePrestressAndTheAxialForce = "Stress from the prestress and the axial force";
    public const string BarDepthFromTheCompressionFace = "Measured from the compression face, square to the neutral axis.";

    /// <summary>
    /// The suffix is appended with no other change, so "Modulus" becomes "Modulus at loading".
    /// </summary>
    public static string AtLoading(string description) => description + " at loading";

    /// <summary>
    /// Formatting under the invariant culture keeps a point as the decimal separator whatever the
    /// thread culture is; F1 rounds to one decimal, so 12.34 shows as "12.3°".
    /// </summary>
    public static string ResolvedAboutTheNeutralAxis(
        double inclination_deg,
        string horizontalAxis) =>
        string.Create(
        System.Globalization.CultureInfo.InvariantCulture,
        $"The applied moments resolved about the neutral axis, inclined {inclination_deg:F1}° to the {horizontalAxis} axis.");

    public const string ModulusAtLoading =
        "The modulus at loading: EC2 §3.1.4(2) reads the quasi-permanent stress at the age the load is applied.";

    /// <summary>
    /// The braces follow LaTeX subscript form, but unlike LongTermStress this line has no \mathrm,
    /// so E_{cm} renders in italic.
    /// </summary>
    public const string StressAtLoading =
        "The stress at loading, on $E_{cm}$ whatever the creep setting: EC2 §7.2(3) tests it at the loading age of §3.1.4(2) to decide whether creep is linear.";
}

/// <summary>
/// Which of the characteristic, quasi-permanent and frequent combinations the
/// stresses are read under.
/// </summary>
/// <remarks>
/// The names below are the subscripts the model gives the forces.
/// </remarks>
public sealed record StressActions
{
    /// <summary>
    /// The subscript goes into every symbol (N_, M_ and the braced forms), so it must match the
    /// subscripts the model gives its forces.
    /// </summary>
    private readonly string _subscript;
    /// <summary>
    /// The adjective only prefixes the human-readable labels, for example "frequent axial force".
    /// </summary>
    private readonly string _adjective;

    /// <summary>
    /// The static instances are created once when the type initialises and are then shared by every
    /// caller.
    /// </summary>
    public static StressActions Characteristic { get; } = new("char", "characteristic");

    public static StressActions QuasiPermanent { get; } = new("qp", "quasi-permanent");

    public static StressActions Frequent { get; } = new("freq", "frequent");

    /// <summary>
    /// The §7.2(3) check at transfer, under the design loads.
    /// </summary>
    public static StressActions AtTransfer { get; } = new("Ed", "design");

    /// <remarks>
    /// Private constructor: <c>with</c>-expressions copy through the generated
    /// clone rather than constructing a new instance, so they stay legal on the
    /// read-only instances above.
    /// </remarks>
    private StressActions(
        string subscript,
        string adjective)
    {
        _subscript = subscript;
        _adjective = adjective;
    }

    /// <summary>
    /// Only the three serviceability combinations map to an instance; EQU, ACC and ULS give null,
    /// so callers must handle the case with no stress combination. A value outside the listed arms
    /// throws SwitchExpressionException, because there is no discard arm.
    /// </summary>
    public static StressActions? OfServiceCombination(LimitState limitState) => limitState switch
    {
        LimitState.SLS_Characteristic => Characteristic,
        LimitState.SLS_Frequent => Frequent,
        LimitState.SLS_QuasiPermanent => QuasiPermanent,
        LimitState.EQU
            or LimitState.ACC
            or LimitState.ULS => null,
    };

    /// <summary>
    /// The leaf's name has no braces ("N_qp"), unlike AxialForceSymbol ("N_{qp}"); the
    /// with-expression copies the new Var and sets its Label, giving "quasi-permanent axial force".
    /// </summary>
    public ZalroNo.Section.DomainObjects.Expressions.Var AxialForce(double value, string unit) =>
        ZalroNo.Section.DomainObjects.Expressions.Expr.Var("N_" + _subscript, value, unit) with
        {
            Label = _adjective + " axial force",
        };

    /// <summary>
    /// This builds the moment leaf the same way, for example "M_char" labelled "characteristic
    /// bending moment"; the value and the unit pass through unchanged.
    /// </summary>
    public ZalroNo.Section.DomainObjects.Expressions.Var BendingMoment(double value, string unit) =>
        ZalroNo.Section.DomainObjects.Expressions.Expr.Var("M_" + _subscript, value, unit) with
        {
            Label = _adjective + " bending moment",
        };

    /// <summary>
    /// The core's axial-force symbol, in the model's subscript.
    /// </summary>
    public string AxialForceSymbol => "N_{" + _subscript + "}";

    /// <summary>
    /// The core's resolved-moment symbol, in the model's subscript.
    /// </summary>
    public string ResolvedMomentSymbol => "M_" + _subscript + ",θ";
}
