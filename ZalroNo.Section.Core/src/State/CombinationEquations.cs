/*
 * Holds, for each combination equation key, the text each combination set prints for it: short
 * name, citation, disambiguator, description and LaTeX formula. It also answers which keys a set
 * offers and names equations for display. Static fields are built once in textual order: the
 * Swedish formulas are assembled from the national annex's permanent factors, then the table, then
 * the per-set key sets computed from the table. Lookups go through Resolve for a set that offers
 * the key, or ResolveAnywhere, which falls back to another set and reports which one published it.
 * CombinationNamePrefix and RailCaption build display strings on top of that fallback.
 */
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.LoadCases;
using FactorResolution = ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors.VariableDominantPermanentFactor;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The combination equations each combination set prints, keyed by equation.
/// </summary>
public static class CombinationEquations
{
    /// <summary>
    /// Every combination equation key, in declaration order.
    /// </summary>
    public static readonly ImmutableArray<CombinationEquationKey> All = Enum.GetValues<CombinationEquationKey>().ToArray().ToImmutableArray();
    /// <summary>
    /// The key of the fire design situation's equation.
    /// </summary>
    public const CombinationEquationKey Fire = CombinationEquationKey.AccFire;
    /// <summary>
    /// Shared by the BFS 2024:6 and EKS Avd. B rows of UlsPermanentOnly; every permanent term
    /// carries gamma_d.
    /// </summary>
    private const string SwedishPermanentOnlyFormula = @"\sum(\gamma_{\mathrm{d}} \cdot \gamma_{\mathrm{G,j}} \cdot G_{\mathrm{k,j}})";
    /// <summary>
    /// Here gamma_d multiplies only the variable terms; the permanent sum keeps gamma_G,EQU alone,
    /// unlike the variable-dominant formula.
    /// </summary>
    private const string SwedishEquilibriumFormula = @"\sum(\gamma_{\mathrm{G,EQU}} \cdot G_{\mathrm{k,j}}) + \gamma_{\mathrm{d}} \cdot \gamma_{\mathrm{Q,1}} \cdot Q_{\mathrm{k,1}} + \sum(\gamma_{\mathrm{d}} \cdot \gamma_{\mathrm{Q,i}} \cdot \psi_{\mathrm{0,i}} \cdot Q_{\mathrm{k,i}})";
    /// <summary>
    /// Uses psi_1,1 alone on the leading variable action, where the EN 1990 row prints a choice of
    /// psi_1,1 or psi_2,1.
    /// </summary>
    private const string SwedishAccidentalFormula = @"\sum(G_{\mathrm{k,j}}) + A_{\mathrm{d}} + \psi_{1,1} \cdot Q_{\mathrm{k,1}} + \sum(\psi_{\mathrm{2,i}} \cdot Q_{\mathrm{k,i}})";
    /// <summary>
    /// The accidental formula without the A_d term, matching how the EN 1990 fire row relates to
    /// its accidental row.
    /// </summary>
    private const string SwedishFireFormula = @"\sum(G_{\mathrm{k,j}}) + \psi_{1,1} \cdot Q_{\mathrm{k,1}} + \sum(\psi_{\mathrm{2,i}} \cdot Q_{\mathrm{k,i}})";
    /// <summary>
    /// Declaration order here (En1990, Bfs2024_6, Eks12, Eks11) is the order ResolveAnywhere tries
    /// fallback sets in, so reordering the enum changes which set an equation is attributed to.
    /// </summary>
    private static readonly ImmutableArray<CombinationEquationSet> AllSets = Enum.GetValues<CombinationEquationSet>().ToArray().ToImmutableArray();
    /// <summary>
    /// Must be initialised before Table, which reads it; static fields initialise in textual order,
    /// so moving this below Table would leave Table with a null formula.
    /// </summary>
    private static readonly string Bfs2024VariableDominantFormula = SwedishVariableDominantFormula(NationalAnnexCombinationFactors.VariableDominantPermanentByEdition.SwedishBfs2024_6);
    /// <summary>
    /// Runs the EKS 11/12 agreement check during type initialisation, so a mismatch surfaces as a
    /// TypeInitializationException on the first use of this class, not at the call site.
    /// </summary>
    private static readonly string EksAvdelningBVariableDominantFormula = SwedishVariableDominantFormula(EksAvdelningBVariableDominantPermanent());
    /// <summary>
    /// One row per key with a column per printing; EKS 11 and EKS 12 share the EksAvdelningB
    /// column. Short names repeat across keys: EN 1990's "6.10" is both Uls610 and Equ610,
    /// separated only by Disambiguator "EQU". The Swedish "6.10a" sits under UlsPermanentOnly, not
    /// Uls610a. So a short name alone does not identify a key.
    /// </summary>
    private static readonly CombinationEquationTable Table = new()
    {
        Uls610 = new()
        {
            En1990 = new EquationInSet.Named { ShortName = "6.10", Citation = "Eq. 6.10", Disambiguator = null, Description = "Standard", Formula = @"\sum(\gamma_{\mathrm{G,j}} \cdot G_{\mathrm{k,j}}) + \gamma_{\mathrm{Q,1}} \cdot Q_{\mathrm{k,1}} + \sum(\gamma_{\mathrm{Q,i}} \cdot \psi_{\mathrm{0,i}} \cdot Q_{\mathrm{k,i}})" },
            Bfs2024_6 = new EquationInSet.Absent(),
            EksAvdelningB = new EquationInSet.Absent(),
        },
        Uls610a = new()
        {
            En1990 = new EquationInSet.Named { ShortName = "6.10a", Citation = "Eq. 6.10a", Disambiguator = null, Description = "Permanent dominant (no leading variable)", Formula = @"\sum(\gamma_{\mathrm{G,j}} \cdot G_{\mathrm{k,j}}) + \sum(\gamma_{\mathrm{Q,i}} \cdot \psi_{\mathrm{0,i}} \cdot Q_{\mathrm{k,i}})" },
            Bfs2024_6 = new EquationInSet.Absent(),
            EksAvdelningB = new EquationInSet.Absent(),
        },
        Uls610b = new()
        {
            En1990 = new EquationInSet.Named { ShortName = "6.10b", Citation = "Eq. 6.10b", Disambiguator = null, Description = "Variable dominant", Formula = @"\sum(\xi \cdot \gamma_{\mathrm{G,j}} \cdot G_{\mathrm{k,j}}) + \gamma_{\mathrm{Q,1}} \cdot Q_{\mathrm{k,1}} + \sum(\gamma_{\mathrm{Q,i}} \cdot \psi_{\mathrm{0,i}} \cdot Q_{\mathrm{k,i}})" },
            Bfs2024_6 = new EquationInSet.Named { ShortName = "LK1 (6.10b)", Citation = "LK1", Disambiguator = null, Description = "Variable dominant (Tabell 3:1)", Formula = Bfs2024VariableDominantFormula },
            EksAvdelningB = new EquationInSet.Named { ShortName = "6.10b", Citation = "Eq. 6.10b", Disambiguator = null, Description = "Variable dominant (Tabell B-3)", Formula = EksAvdelningBVariableDominantFormula },
        },
        UlsPermanentOnly = new()
        {
            En1990 = new EquationInSet.Absent(),
            Bfs2024_6 = new EquationInSet.Named { ShortName = "LK2 (6.10a)", Citation = "LK2", Disambiguator = null, Description = "Permanent only (Tabell 3:1)", Formula = SwedishPermanentOnlyFormula },
            EksAvdelningB = new EquationInSet.Named { ShortName = "6.10a", Citation = "Eq. 6.10a", Disambiguator = null, Description = "Permanent only (Tabell B-3)", Formula = SwedishPermanentOnlyFormula },
        },
        Equ610 = new()
        {
            En1990 = new EquationInSet.Named { ShortName = "6.10", Citation = "Eq. 6.10", Disambiguator = "EQU", Description = "Equilibrium verification", Formula = @"\sum(\gamma_{\mathrm{G,EQU}} \cdot G_{\mathrm{k,j}}) + \gamma_{\mathrm{Q,1}} \cdot Q_{\mathrm{k,1}} + \sum(\gamma_{\mathrm{Q,i}} \cdot \psi_{\mathrm{0,i}} \cdot Q_{\mathrm{k,i}})" },
            Bfs2024_6 = new EquationInSet.Named { ShortName = "LK3", Citation = "LK3", Disambiguator = null, Description = "Equilibrium verification (Tabell 3:2)", Formula = SwedishEquilibriumFormula },
            EksAvdelningB = new EquationInSet.Named { ShortName = "6.10", Citation = "Eq. 6.10", Disambiguator = "EQU", Description = "Equilibrium verification (Tabell B-2)", Formula = SwedishEquilibriumFormula },
        },
        Sls614 = new()
        {
            En1990 = new EquationInSet.Named { ShortName = "Char", Citation = "Eq. 6.14b", Disambiguator = null, Description = "Characteristic", Formula = @"\sum(G_{\mathrm{k,j}}) + Q_{\mathrm{k,1}} + \sum(\psi_{\mathrm{0,i}} \cdot Q_{\mathrm{k,i}})" },
            Bfs2024_6 = new EquationInSet.DefersToEn1990(),
            EksAvdelningB = new EquationInSet.DefersToEn1990(),
        },
        Sls615 = new()
        {
            En1990 = new EquationInSet.Named { ShortName = "Freq", Citation = "Eq. 6.15b", Disambiguator = null, Description = "Frequent", Formula = @"\sum(G_{\mathrm{k,j}}) + \psi_{1,1} \cdot Q_{\mathrm{k,1}} + \sum(\psi_{\mathrm{2,i}} \cdot Q_{\mathrm{k,i}})" },
            Bfs2024_6 = new EquationInSet.DefersToEn1990(),
            EksAvdelningB = new EquationInSet.DefersToEn1990(),
        },
        Sls616 = new()
        {
            En1990 = new EquationInSet.Named { ShortName = "Quasi-perm", Citation = "Eq. 6.16b", Disambiguator = null, Description = "Quasi-permanent", Formula = @"\sum(G_{\mathrm{k,j}}) + \sum(\psi_{\mathrm{2,i}} \cdot Q_{\mathrm{k,i}})" },
            Bfs2024_6 = new EquationInSet.DefersToEn1990(),
            EksAvdelningB = new EquationInSet.DefersToEn1990(),
        },
        Acc611 = new()
        {
            En1990 = new EquationInSet.Named { ShortName = "6.11", Citation = "Eq. 6.11b", Disambiguator = null, Description = "Accidental", Formula = @"\sum(G_{\mathrm{k,j}}) + A_{\mathrm{d}} + (\psi_{1,1}\,\mathrm{or}\,\psi_{2,1}) \cdot Q_{\mathrm{k,1}} + \sum(\psi_{\mathrm{2,i}} \cdot Q_{\mathrm{k,i}})" },
            Bfs2024_6 = new EquationInSet.Named { ShortName = "LK5", Citation = "LK5", Disambiguator = null, Description = "Accidental (Tabell 3:4)", Formula = SwedishAccidentalFormula },
            EksAvdelningB = new EquationInSet.Named { ShortName = "6.11", Citation = "Tabell B-4a", Disambiguator = null, Description = "Accidental (Tabell B-4a)", Formula = SwedishAccidentalFormula },
        },
        AccFire = new()
        {
            En1990 = new EquationInSet.Named { ShortName = "Fire (6.11)", Citation = "Eq. 6.11b", Disambiguator = "fire", Description = "Fire (EN 1992-1-2 §2.4.2)", Formula = @"\sum(G_{\mathrm{k,j}}) + (\psi_{1,1}\,\mathrm{or}\,\psi_{2,1}) \cdot Q_{\mathrm{k,1}} + \sum(\psi_{\mathrm{2,i}} \cdot Q_{\mathrm{k,i}})" },
            Bfs2024_6 = new EquationInSet.Named { ShortName = "Fire (LK5)", Citation = "LK5", Disambiguator = "fire", Description = "Fire (Tabell 3:4)", Formula = SwedishFireFormula },
            EksAvdelningB = new EquationInSet.Named { ShortName = "Fire (6.11)", Citation = "Tabell B-4a", Disambiguator = "fire", Description = "Fire (Tabell B-4a)", Formula = SwedishFireFormula },
        },
    };
    /// <summary>
    /// These three sets must stay below Table and All, since KeysOfferedBy reads both during static
    /// initialisation; above them, Table would still be null.
    /// </summary>
    private static readonly ImmutableHashSet<CombinationEquationKey> En1990Keys = KeysOfferedBy(CombinationEquationSet.En1990);
    private static readonly ImmutableHashSet<CombinationEquationKey> Bfs2024Keys = KeysOfferedBy(CombinationEquationSet.Bfs2024_6);
    /// <summary>
    /// Built from Eks12's column, and OfferedBy hands this same set back for Eks11 too.
    /// </summary>
    private static readonly ImmutableHashSet<CombinationEquationKey> EksAvdelningBKeys = KeysOfferedBy(CombinationEquationSet.Eks12);

    // EKS 11 and EKS 12 share Avd. B Tabell B-3, so their Eq. 6.10b permanent factors must agree.
    private static FactorResolution EksAvdelningBVariableDominantPermanent()
    {
        // Both EKS editions are read from one edition table so their permanent factors can be
        // compared directly.
        var twelve = NationalAnnexCombinationFactors.VariableDominantPermanentByEdition;
        // Agreement lets one formula serve both editions; a difference throws rather than picking
        // one edition's factor silently.
        return twelve.SwedishEks11 == twelve.SwedishEks12
            ? twelve.SwedishEks11
            : throw new InvalidOperationException($"EKS 11 and EKS 12 share Avd. B Tabell B-3, so one Eq. 6.10b formula cannot print both {twelve.SwedishEks11} and {twelve.SwedishEks12}.");
    }
    /// <summary>
    /// Splices the printed permanent factor between gamma_d and G_k,j, giving the form sum(gamma_d
    /// · factor · G_k,j) + gamma_d · gamma_Q,1 · Q_k,1 + ….
    /// </summary>
    private static string SwedishVariableDominantFormula(FactorResolution permanent) =>
        @"\sum(\gamma_{\mathrm{d}} \cdot " + PrintedPermanentFactor(permanent) + @" \cdot G_{\mathrm{k,j}}) + \gamma_{\mathrm{d}} \cdot \gamma_{\mathrm{Q,1}} \cdot Q_{\mathrm{k,1}} + \sum(\gamma_{\mathrm{d}} \cdot \gamma_{\mathrm{Q,i}} \cdot \psi_{\mathrm{0,i}} \cdot Q_{\mathrm{k,i}})";
    /// <summary>
    /// A Printed factor appears as one number. A PrintedProduct appears as the reduction factor,
    /// then " \cdot ", then the gamma_G,sup value, so the product stays visible in the formula.
    /// Reduction throws.
    /// </summary>
    private static string PrintedPermanentFactor(FactorResolution permanent) => permanent switch
    {
        FactorResolution.Printed printed => LatexFactor(printed.Factor),
        FactorResolution.PrintedProduct product => LatexFactor(product.ReductionFactor) + @" \cdot " + LatexFactor(product.GammaGSup),
        // A Swedish Eq. 6.10b prints its permanent factor; one that resolves otherwise is wrong, not a case to fall back on.
        FactorResolution.Reduction reduction => throw new InvalidOperationException($"A Swedish Eq. 6.10b prints its permanent factor, but the annex resolves {reduction}."),
    };

    /// <summary>
    /// All factors in the Swedish formulas go through this single call, so their decimal formatting
    /// matches.
    /// </summary>
    private static string LatexFactor(double factor) => DisplayDecimals.WithDecimalsForLatex(factor, 1, 2, DisplayDecimals.LatexNumberFormat);

    /// <summary>
    /// True for the fire equation.
    /// </summary>
    public static bool IsFire(CombinationEquationKey equationKey) => equationKey == Fire;
    /// <summary>
    /// The equations <paramref name="set"/> offers a printing of.
    /// </summary>
    public static ImmutableHashSet<CombinationEquationKey> OfferedBy(CombinationEquationSet set) => set switch
    {
        CombinationEquationSet.En1990 => En1990Keys,
        CombinationEquationSet.Bfs2024_6 => Bfs2024Keys,
        CombinationEquationSet.Eks11 or CombinationEquationSet.Eks12 => EksAvdelningBKeys,
    };

    private static ImmutableHashSet<CombinationEquationKey> KeysOfferedBy(CombinationEquationSet set) =>
        ImmutableHashSet.Create(All.Where(key => Table.For(key).In(set).IsOffered).ToArray());

    /// <summary>
    /// The equation a key names in <paramref name="set"/>.
    /// </summary>
    public static ResolvedEquation Resolve(CombinationEquationKey equationKey, CombinationEquationSet set) => Table.For(equationKey).In(set).Resolve(equationKey, set);
    /// <summary>
    /// The equation a key names in <paramref name="preferred"/> where that set offers one, otherwise
    /// the key's equation in the first set that does.
    /// </summary>
    public static ResolvedEquation ResolveAnywhere(CombinationEquationKey equationKey, CombinationEquationSet preferred)
    {
        // The preferred set wins whenever it offers the key, even if an earlier set in AllSets
        // also does.
        if (OfferedBy(preferred).Contains(equationKey)) return Resolve(equationKey, preferred);
        // Otherwise the first set in AllSets order that offers the key is used. For example, if
        // En1990 does not offer UlsPermanentOnly, Bfs2024_6 is tried before either EKS set, so the
        // attribution reads BFS 2024:6.
        foreach (var set in AllSets) if (OfferedBy(set).Contains(equationKey)) return Resolve(equationKey, set);
        // Reached only when no set's key set contains the key, so callers of CombinationNamePrefix
        // and RailCaption get this exception too.
        throw new ArgumentOutOfRangeException(nameof(equationKey), equationKey, "No combination set has an equation with this key.");
    }
    /// <summary>
    /// The name a combination set publishes itself under.
    /// </summary>
    public static string SetName(CombinationEquationSet set) => set switch
    {
        CombinationEquationSet.En1990 => "EN 1990",
        CombinationEquationSet.Bfs2024_6 => "BFS 2024:6",
        CombinationEquationSet.Eks11 => "EKS 11",
        CombinationEquationSet.Eks12 => "EKS 12",
    };

    /// <summary>
    /// The name a block renders an equation by under a combination set: the limit state's prefix and the
    /// equation's short name, with the publishing set's name between them where <paramref name="set"/>
    /// does not offer the equation itself.
    /// </summary>
    public static string CombinationNamePrefix(CombinationEquationKey equationKey, CombinationEquationSet set)
    {
        // Computed before the branch because both outcomes start with the limit state's prefix.
        var prefix = equationKey.LimitState().NamePrefix();
        // If the set offers the key, the result is prefix plus short name with no set name.
        // Otherwise the name of the publishing set is inserted, so a borrowed equation is never
        // shown as the current set's own.
        return OfferedBy(set).Contains(equationKey)
            ? prefix + " " + Resolve(equationKey, set).ShortName
            : AttributedToOtherStandard(equationKey, set, prefix);

        // The parameters shadow the outer ones with the same values; this runs only on the
        // not-offered branch.
        string AttributedToOtherStandard(CombinationEquationKey key, CombinationEquationSet set, string prefix)
        {
            // The preferred-set check inside ResolveAnywhere fails again here, so this always
            // takes the fallback loop.
            var attributed = ResolveAnywhere(key, set);
            // For example, a key the current set lacks that resolves to BFS 2024:6's LK2 row gives
            // "<prefix> BFS 2024:6 LK2 (6.10a)".
            return $"{prefix} {SetName(attributed.PublishedBy)} {attributed.ShortName}";
        }
    }

    /// <summary>
    /// The publishing set's name followed by the equation's qualified citation.
    /// </summary>
    public static string RailCaption(CombinationEquationKey equationKey, CombinationEquationSet set)
    {
        // Unlike CombinationNamePrefix, the set name is always included, even when the preferred
        // set offers the equation itself.
        var attributed = ResolveAnywhere(equationKey, set);
        // PublishedBy, not the requested set, supplies the name, so a fallback shows the set the
        // citation actually comes from.
        return SetName(attributed.PublishedBy) + " " + attributed.QualifiedCitation;
    }
}
