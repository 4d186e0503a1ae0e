/*
 * Supplies the default Eurocode partial factors, load-combination rules and design constants that
 * the rest of the program reads through INationalAnnex. Most members are virtual, so a subclass
 * can override only what differs. For each limit state, a per-case factor method returns a
 * LoadFactorPair holding a destabilising and a favourable factor. A matching generator calls that
 * method once for each choice of leading variable or accidental case and builds one combination
 * per choice with LoadComb.AutoGenerate. When more than one combination is built, an envelope over
 * their Ids is yielded last. The remaining members are tables and formulas for cover, crack width,
 * shear, spacing and reinforcement, plus fixed material factors, several wrapped as Calculation
 * objects carrying a symbol and LaTeX text for reports.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using BeamEC2.Core.Design;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Extensions;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using MathNet.Numerics;
using UnitsNet;

#endregion

namespace BeamEC2.Core.Eurocode.NationalAnnex;

public class GeneralNationalAnnex : INationalAnnex
{
    #region Singleton
    /// <summary>
    /// Lazy&lt;T&gt; in its default mode builds the single instance once, even when the first reads
    /// happen on several threads at the same time.
    /// </summary>
    private static readonly Lazy<GeneralNationalAnnex> lazy =
        new(() => new GeneralNationalAnnex());

    /// <summary>
    /// This always returns the base annex, never a subclass, because the factory above constructs
    /// GeneralNationalAnnex itself.
    /// </summary>
    public static GeneralNationalAnnex Instance { get { return lazy.Value; } }
    #endregion

    /// <summary>
    /// The general annex does not use security, reliability or consequence classes, so all three
    /// flags are false.
    /// </summary>
    public virtual bool IsSecurityClassUsed { get; } = false;
    public virtual bool IsReliabilityClassUsed { get; } = false;
    public virtual bool IsConsequenceClassUsed { get; } = false;

    #region ULS - Equilibrium (EQU)
    // https://eurocodes.jrc.ec.europa.eu/par/eurocode-0-page/paragraph-6-4-3-ultimate-limit-states--ulss--in-persistent-and-transient-design-situations
    // EN 1990-1-1 & EN 1990-1-1 2.4.2.2(2)
    public virtual LoadFactorPair Get610EQU(LoadCase loadCase, double securityClassFactor, 
        LoadCase? mainVariableLoadCase = null)
    {
        // For two or more variable actions, that are not of different nature, a set of partial factors according to 
        // Expression (6.10) should be used.
        if (loadCase.Duration == LoadCaseDuration.Permanent)
        {
            // Permanent cases get both factors, so the same case can be scaled by 1.1 where it
            // destabilises and by 0.9 where it helps.
            return (loadCase, gammaDest: 1.1, gammaFav: 0.9);
        }
        
        // The match is by reference, so the leading case must be the very instance taken from the
        // list; an equal copy falls through to the Psi0 branch.
        if (ReferenceEquals(loadCase, mainVariableLoadCase))
        {
            return (loadCase, gammaDest: 1.5, gammaFav: 0);
        }
        
        // Each accompanying variable case is reduced by its combination factor; for example, Psi0
        // = 0.7 gives 1.5 × 0.7 = 1.05. A variable case never gets a favourable factor.
        return (loadCase, gammaDest: 1.5 * loadCase.Psi0, gammaFav: 0);
    }
    
    /// <summary>
    /// This is an iterator, so nothing runs until the caller enumerates it. Each enumeration builds
    /// the combinations again and passes getId along again.
    /// </summary>
    public IEnumerable<ILoadCombination> GetEQUCombinations(double securityClassFactor,
        IReadOnlyCollection<LoadCase> loadCases, Func<string, Guid> getId)
    {
        if (loadCases.Count == 0)
        {
            // With no load cases, nothing is yielded at all, not even an empty combination.
            yield break;
        }
        
        var variableLoadCases = loadCases.Where(x => x.Duration != LoadCaseDuration.Permanent).ToList();
        
        if (variableLoadCases.Count == 0)
        {
            // With only permanent cases there is no leading case to choose, so exactly one
            // combination is produced and no envelope.
            yield return LoadComb.AutoGenerate(getId,
                UlsCombinationNames.Equ, loadCases, lc => Get610EQU(lc, securityClassFactor), addLd: true, addLi: false, addSls: false, addFreq: false);
            yield break;
        }
        
        // The Ids collected here are filled in as the caller pulls each combination, and the
        // envelope at the end is built from them.
        var loadCombsToEnvelope = new List<Guid>();
        
        foreach (var mainVariableLoadCase in variableLoadCases)
        {

            // The leading case's name is added only when there is more than one variable case.
            // This keeps the names distinct, for example "EQU - Wind" and "EQU - Snow".
            var name = variableLoadCases.Count == 1 ? UlsCombinationNames.Equ : UlsCombinationNames.Equ + " - " + mainVariableLoadCase.Name;
            
            // The lambda captures this iteration's leading case, so each combination scales a
            // different variable case by the full 1.5.
            var comb610 = LoadComb.AutoGenerate(getId, name, loadCases, 
                lc => Get610EQU(lc, securityClassFactor, mainVariableLoadCase), addLd: true, addLi: false, 
                addSls: false, addFreq: false);
        
            yield return comb610;
            
            loadCombsToEnvelope.Add(comb610.Id);
        }

        // With a single variable case the lone combination already governs, so an envelope is
        // yielded only for two or more.
        if (loadCombsToEnvelope.Count > 1)
        {
            yield return new EnvelopeCombination(getId, UlsCombinationNames.EquEnvelope, loadCombsToEnvelope, addLd: true, addLi: false, addSls: false, addFreq: false);
        }
    }
    #endregion

    #region ULS - Structural Capacity - Alternative B, Annex A

    /// <summary>
    /// Alternative B, Annex A
    /// </summary>
    public virtual LoadFactorPair Get610aSTR(LoadCase loadCase, double securityClassFactor)
    {
        // Permanent actions take 1.35 when unfavourable and 1.0 when favourable. No variable case
        // is singled out here; every variable case gets 1.5 × Psi0.
        if (loadCase.Duration == LoadCaseDuration.Permanent)
        {
            return (loadCase, gammaDest: 1.35, gammaFav: 1.0);
        }

        return (loadCase, gammaDest: 1.5 * loadCase.Psi0, gammaFav: 0);
    }

    /// <summary>
    /// Alternative B, Annex A
    /// </summary>
    public virtual LoadFactorPair Get610bSTR(LoadCase loadCase, double securityClassFactor,
        LoadCase? mainVariableLoadCase = null)
    {
        // In this expression the permanent cases take the lower 1.1475 factor, while the leading
        // variable case below takes the full 1.5.
        if (loadCase.Duration == LoadCaseDuration.Permanent)
        {
            return (loadCase, gammaDest: 1.1475, gammaFav: 1);
        }
        
        if (ReferenceEquals(loadCase, mainVariableLoadCase))
        {
            return (loadCase, gammaDest: 1.5, gammaFav: 0);
        }
        
        return (loadCase, gammaDest: 1.5 * loadCase.Psi0, gammaFav: 0);
    }

    /// <summary>
    /// Example: cases G, Q1 and Q2 yield the 6.10a combination, then 6.10b for Q1 and for Q2, then
    /// an envelope over all three. With only G, a single 6.10a combination is yielded.
    /// </summary>
    public virtual IEnumerable<ILoadCombination> GetSTRCombinations(double securityClassFactor, 
        IReadOnlyCollection<LoadCase> loadCases, Func<string, Guid> getId)
    {
        if (loadCases.Count == 0)
        {
            yield break;
        }
        
        var permanentLoadCases = loadCases.Where(x => x.Duration == LoadCaseDuration.Permanent).ToList();

        var variableLoadCases = loadCases.Where(x => x.Duration != LoadCaseDuration.Permanent).ToList();
        
        var loadCombsToEnvelope = new List<Guid>();
        // 6.10a is built only when a permanent case exists. With only variable cases, the set
        // starts directly with the 6.10b combinations.
        if (permanentLoadCases.Count != 0)
        {
            var comb610a = LoadComb.AutoGenerate(getId,
            UlsCombinationNames.Str610a, loadCases, lc => Get610aSTR(lc, securityClassFactor), addLd: true, addLi: false, addSls: false, addFreq: false);
            
            
            yield return comb610a;
            loadCombsToEnvelope.Add(comb610a.Id);
        }

        foreach (var mainVariableLoadCase in variableLoadCases)
        {
            // As in EQU, the leading case's name is appended only when two or more variable cases
            // could lead.
            var name = variableLoadCases.Count == 1 ? UlsCombinationNames.Str610b : UlsCombinationNames.Str610b + " - " + mainVariableLoadCase.Name;
            
            var comb610a = LoadComb.AutoGenerate(getId,
                name, loadCases, 
                lc => Get610bSTR(lc, securityClassFactor, mainVariableLoadCase), addLd: true, addLi: false, addSls: false, addFreq: false);
            
            yield return comb610a;
            
            loadCombsToEnvelope.Add(comb610a.Id);
        }

        // Both 6.10a and 6.10b Ids are in this list. One permanent and one variable case therefore
        // already give two combinations and an envelope.
        if (loadCombsToEnvelope.Count > 1)
        {
            yield return new EnvelopeCombination(getId, UlsCombinationNames.StrEnvelope, loadCombsToEnvelope, addLd: true, addLi: false, addSls: false, addFreq: false);
        }
    }
    #endregion

    #region ULS - Accidental
    // https://eurocodes.jrc.ec.europa.eu/par/eurocode-0-page/paragraph-6-4-3-ultimate-limit-states--ulss--in-persistent-and-transient-design-situations
    // EN 1990-1-1 & EN 1990-1-1 2.4.2.2(2)
    
    public LoadFactorPair Get611ACC(LoadCase loadCase, LoadCase mainAccidentalLoadCase,
        LoadCase? leadingVariableLoadCase = null)
    {
        // Permanent cases take 1.0 both ways, with no partial safety factor.
        if (loadCase.Duration == LoadCaseDuration.Permanent)
        {
            return (loadCase, 1.0, 1.0);
        }
        
        // The main accidental load case should have a 1.0 factor.
        if (ReferenceEquals(loadCase, mainAccidentalLoadCase))
        {
            return (loadCase, gammaDest: 1.0, gammaFav: 0);
        }
        
        // A leading case exists only when LoadCasesLeadingAccidentalAtPsi1 returns candidates. It
        // takes Psi1, and every other variable case takes Psi2.
        if (ReferenceEquals(loadCase, leadingVariableLoadCase))
        {
            return (loadCase, gammaDest: loadCase.Psi1, gammaFav: 0);
        }
        
        return (loadCase, gammaDest: loadCase.Psi2, gammaFav: 0);
    }
    
    /// <summary>
    /// The base version returns no candidates, so each accidental combination scales all
    /// accompanying variable cases by Psi2. Subclasses can return cases that should lead at Psi1.
    /// </summary>
    protected virtual IEnumerable<LoadCase> LoadCasesLeadingAccidentalAtPsi1(IReadOnlyCollection<LoadCase> variableLoadCases)
    {
        return [];
    }

    public IEnumerable<ILoadCombination> GetACCCombinations(IReadOnlyCollection<LoadCase> loadCases, Func<string, Guid> getId)
    {
        // Accidental cases are chosen by Type, not Duration. The variable list below therefore
        // excludes them, so they never act as accompanying cases.
        var accidentalLoadCases = loadCases.Where(x => x.Type == LoadCaseType.AccidentalLoad).ToList();
        
        var variableLoadCases = loadCases.Where(x => x.Duration != LoadCaseDuration.Permanent && x.Type != LoadCaseType.AccidentalLoad).ToList();

        var leadingLoadCases = LoadCasesLeadingAccidentalAtPsi1(variableLoadCases).ToList();
        
        var loadCombsToEnvelope = new List<Guid>();

        // With no accidental cases this loop never runs, nothing is yielded, and an empty input
        // needs no guard.
        foreach (var mainAccidentalLoadCase in accidentalLoadCases)
        {
            // Only the current accidental case stays in the set; the others are removed. Except is
            // a set operation, so duplicates in loadCases are also collapsed.
            var combinedLoadCases = loadCases.Except(accidentalLoadCases.Except([mainAccidentalLoadCase])).ToList();

            // DefaultIfEmpty gives a single null when there are no leading candidates. Each
            // accidental case then still gets exactly one combination, built with no leading case.
            foreach (var leadingLoadCase in leadingLoadCases.DefaultIfEmpty())
            {
                // The leading case's name is added only when one exists and there is more than one
                // variable case. For example, A1 with no candidates is named only after A1.
                var name = leadingLoadCase is not null && variableLoadCases.Count > 1
                    ? $"{UlsCombinationNames.Acc} - {mainAccidentalLoadCase.Name} - {leadingLoadCase.Name}"
                    : UlsCombinationNames.Acc + " - " + mainAccidentalLoadCase.Name;
                
                // Unlike the other ULS generators, these combinations and their envelope pass
                // addLi: true instead of addLd: true.
                var comb611 = LoadComb.AutoGenerate(getId,
                    name, combinedLoadCases, 
                    lc => Get611ACC(lc, mainAccidentalLoadCase, leadingLoadCase), addLd: false, addLi: true, addSls: false, addFreq: false);
        
                yield return comb611;

                loadCombsToEnvelope.Add(comb611.Id);
            }
        }

        // Example: accidental cases A1 and A2 with no leading candidates give two combinations and
        // then one envelope.
        if (loadCombsToEnvelope.Count > 1)
        {
            yield return new EnvelopeCombination(getId, UlsCombinationNames.AccEnvelope, loadCombsToEnvelope, addLd: false, addLi: true, addSls: false, addFreq: false);
        }
    }
    #endregion

    #region SLS - Characteristic
    /// <summary>
    /// In the characteristic SLS combination, permanent cases and the leading variable case are
    /// taken at 1.0, and the other variable cases at Psi0.
    /// </summary>
    public virtual LoadFactorPair Get614Characteristic(LoadCase loadCase, LoadCase? mainVariableLoadCase = null)
    {
        if (loadCase.Duration == LoadCaseDuration.Permanent)
        {
            return (loadCase, gammaDest: 1, gammaFav: 1);
        }
        
        // The main variable load case should have a 1.0 factor.
        if (ReferenceEquals(loadCase, mainVariableLoadCase))
        {
            return (loadCase, gammaDest: 1.0, gammaFav: 0);
        }
        
        return (loadCase, gammaDest: loadCase.Psi0, gammaFav: 0);
    }

    /// <summary>
    /// This follows the same pattern as the EQU generator: no cases yields nothing, only permanent
    /// cases yields one combination, and two or more variable cases add an envelope. All flags
    /// except addSls are false.
    /// </summary>
    public IEnumerable<ILoadCombination> Get614Combinations(IReadOnlyCollection<LoadCase> loadCases, Func<string, Guid> getId)
    {
        if (loadCases.Count == 0)
        {
            yield break;
        }
        
        var variableLoadCases = loadCases.Where(x => x.Duration != LoadCaseDuration.Permanent).ToList();
        
        if (variableLoadCases.Count == 0)
        {
            yield return LoadComb.AutoGenerate(getId,
                "6.14", loadCases, lc => Get614Characteristic(lc), addLd: false, addLi: false, addSls: true, addFreq: false);
            yield break;
        }
        
        var loadCombsToEnvelope = new List<Guid>();
        
        foreach (var mainVariableLoadCase in variableLoadCases)
        {
            var comb614 = LoadComb.AutoGenerate(getId,
                variableLoadCases.Count == 1 ? "6.14" : "6.14 - " + mainVariableLoadCase.Name, loadCases, 
                lc => Get614Characteristic(lc, mainVariableLoadCase), addLd: false, addLi: false, addSls: true, addFreq: false);

        
            yield return comb614;
            loadCombsToEnvelope.Add(comb614.Id);
        }

        if (loadCombsToEnvelope.Count > 1)
        {
            yield return new EnvelopeCombination(getId, "Envelope 6.14", loadCombsToEnvelope, addLd: false, addLi: false, addSls: true, addFreq: false);
        }
    }
    #endregion

    #region SLS - Frequent
    /// <summary>
    /// In the frequent combination, the leading variable case is taken at Psi1 and every other
    /// variable case at Psi2.
    /// </summary>
    public virtual LoadFactorPair Get615Frequent(LoadCase loadCase, LoadCase? mainVariableLoadCase = null)
    {
        if (loadCase.Duration == LoadCaseDuration.Permanent)
        {
            return (loadCase, gammaDest: 1, gammaFav: 1);
        }
        
        // The main variable load case should have a Psi1 factor.
        if (ReferenceEquals(loadCase, mainVariableLoadCase))
        {
            return (loadCase, gammaDest: loadCase.Psi1, gammaFav: 0);
        }
        
        return (loadCase, gammaDest: loadCase.Psi2, gammaFav: 0);
    }
    
    /// <summary>
    /// The cases, combinations and envelope are built the same way as in Get614Combinations, but
    /// with the frequent factors.
    /// </summary>
    public IEnumerable<ILoadCombination> Get615Combinations(IReadOnlyCollection<LoadCase> loadCases, Func<string, Guid> getId)
    {
        if (loadCases.Count == 0)
        {
            yield break;
        }
        
        var variableLoadCases = loadCases.Where(x => x.Duration != LoadCaseDuration.Permanent).ToList();

        if (variableLoadCases.Count == 0)
        {
            yield return LoadComb.AutoGenerate(getId,
                "6.15", loadCases, lc => Get615Frequent(lc), addLd: false, addLi: false, addSls: true, addFreq: false);
            yield break;
        }
        
        var loadCombsToEnvelope = new List<Guid>();
        
        foreach (var mainVariableLoadCase in variableLoadCases)
        {
            var comb615 = LoadComb.AutoGenerate(getId,
                variableLoadCases.Count == 1 ? "6.15" : "6.15 - " + mainVariableLoadCase.Name, loadCases, 
                lc => Get615Frequent(lc, mainVariableLoadCase), addLd: false, addLi: false, addSls: true, addFreq: false);
            
            yield return comb615;
            loadCombsToEnvelope.Add(comb615.Id);
        }

        if (loadCombsToEnvelope.Count > 1)
        {
            yield return new EnvelopeCombination(getId, "Envelope 6.15", loadCombsToEnvelope, addLd: false, addLi: false, addSls: true, addFreq: false);
        }
    }
    #endregion

    #region SLS - Quasi-permanent
    /// <summary>
    /// Every variable case takes Psi2 whichever case is passed as leading, so one combination
    /// covers all choices.
    /// </summary>
    public virtual LoadFactorPair Get616QuasiPermanent(LoadCase loadCase, LoadCase? mainVariableLoadCase = null)
    {
        if (loadCase.Duration == LoadCaseDuration.Permanent)
        {
            return (loadCase, gammaDest: 1, gammaFav: 1);
        }
        
        return (loadCase, gammaDest: loadCase.Psi2, gammaFav: 0);
    }
    public IEnumerable<ILoadCombination> Get616Combinations(IReadOnlyCollection<LoadCase> loadCases, Func<string, Guid> getId)
    {
        // This returns a single combination for any non-empty input, and never an envelope. It is
        // the only generator that passes addFreq: true.
        return loadCases.Count == 0 ? [] : [LoadComb.AutoGenerate(getId, "6.16", loadCases, lc => Get616QuasiPermanent(lc), addLd: false, addLi: false, addSls: true, addFreq: true)];
    }
    #endregion

    #region Calculations

    #region Concrete

    /// <summary>
    /// This is a two-level table lookup, first by exposure class and then by structural class.
    /// Example: XC3 with S4 gives 25 mm. Any pairing without a case keeps the zero start value.
    /// </summary>
    public virtual Calculation<Length> c_min_dur(ConcreteExposureClass exposureClass, ExposureClassInputParameters exposureClassParameters)
    {
        var result = Length.Zero;
        switch (exposureClass)
        {
            case ConcreteExposureClass.X0:
                switch (exposureClassParameters.StructuralClass)
                {
                    case StructuralClass.S1:
                    case StructuralClass.S2:
                    case StructuralClass.S3:
                    case StructuralClass.S4:
                        result = 10.0.Millimeters();
                        break;
                    case StructuralClass.S5:
                        result = 15.0.Millimeters();
                        break;
                    case StructuralClass.S6:
                        result = 20.0.Millimeters();
                        break;
                }

                break;
            case ConcreteExposureClass.XC1:
                switch (exposureClassParameters.StructuralClass)
                {
                    case StructuralClass.S1:
                    case StructuralClass.S2:
                    case StructuralClass.S3:
                        result = 10.0.Millimeters();
                        break;
                    case StructuralClass.S4:
                        result = 15.0.Millimeters();
                        break;
                    case StructuralClass.S5:
                        result = 20.0.Millimeters();
                        break;
                    case StructuralClass.S6:
                        result = 25.0.Millimeters();
                        break;
                }

                break;
            case ConcreteExposureClass.XC2:
            case ConcreteExposureClass.XC3:
                switch (exposureClassParameters.StructuralClass)
                {
                    case StructuralClass.S1:
                        result = 10.0.Millimeters();
                        break;
                    case StructuralClass.S2:
                        result = 15.0.Millimeters();
                        break;
                    case StructuralClass.S3:
                        result = 20.0.Millimeters();
                        break;
                    case StructuralClass.S4:
                        result = 25.0.Millimeters();
                        break;
                    case StructuralClass.S5:
                        result = 30.0.Millimeters();
                        break;
                    case StructuralClass.S6:
                        result = 35.0.Millimeters();
                        break;
                }

                break;
            case ConcreteExposureClass.XC4:
                switch (exposureClassParameters.StructuralClass)
                {
                    case StructuralClass.S1:
                        result = 15.0.Millimeters();
                        break;
                    case StructuralClass.S2:
                        result = 20.0.Millimeters();
                        break;
                    case StructuralClass.S3:
                        result = 25.0.Millimeters();
                        break;
                    case StructuralClass.S4:
                        result = 30.0.Millimeters();
                        break;
                    case StructuralClass.S5:
                        result = 35.0.Millimeters();
                        break;
                    case StructuralClass.S6:
                        result = 40.0.Millimeters();
                        break;
                }

                break;
            case ConcreteExposureClass.XD1:
            case ConcreteExposureClass.XS1:
                switch (exposureClassParameters.StructuralClass)
                {
                    case StructuralClass.S1:
                        result = 20.0.Millimeters();
                        break;
                    case StructuralClass.S2:
                        result = 25.0.Millimeters();
                        break;
                    case StructuralClass.S3:
                        result = 30.0.Millimeters();
                        break;
                    case StructuralClass.S4:
                        result = 35.0.Millimeters();
                        break;
                    case StructuralClass.S5:
                        result = 40.0.Millimeters();
                        break;
                    case StructuralClass.S6:
                        result = 45.0.Millimeters();
                        break;
                }

                break;
            case ConcreteExposureClass.XD2:
            case ConcreteExposureClass.XS2:
                switch (exposureClassParameters.StructuralClass)
                {
                    case StructuralClass.S1:
                        result = 25.0.Millimeters();
                        break;
                    case StructuralClass.S2:
                        result = 30.0.Millimeters();
                        break;
                    case StructuralClass.S3:
                        result = 35.0.Millimeters();
                        break;
                    case StructuralClass.S4:
                        result = 40.0.Millimeters();
                        break;
                    case StructuralClass.S5:
                        result = 45.0.Millimeters();
                        break;
                    case StructuralClass.S6:
                        result = 50.0.Millimeters();
                        break;
                }

                break;
            case ConcreteExposureClass.XD3:
            case ConcreteExposureClass.XS3:
                switch (exposureClassParameters.StructuralClass)
                {
                    case StructuralClass.S1:
                        result = 30.0.Millimeters();
                        break;
                    case StructuralClass.S2:
                        result = 35.0.Millimeters();
                        break;
                    case StructuralClass.S3:
                        result = 40.0.Millimeters();
                        break;
                    case StructuralClass.S4:
                        result = 45.0.Millimeters();
                        break;
                    case StructuralClass.S5:
                        result = 50.0.Millimeters();
                        break;
                    case StructuralClass.S6:
                        result = 55.0.Millimeters();
                        break;
                }

                break;
        }
        // The value is wrapped with the symbol c_min,dur and a reference text naming the table,
        // the structural class and the exposure class for the report.
        return Calculation<Length>.Custom(result, "c" + StringMixins.Sub("min,dur"), 
            x => x.ToUnitValue(),
            $"EN 1992-1-1, Table 4.4N (Structural Class {exposureClassParameters.StructuralClass}, Exposure Class {exposureClass})");
    }
    #endregion

    /// <summary>
    /// Every k accessor below reads this property, so a subclass can replace the whole set of
    /// moment-redistribution limits by overriding this one member.
    /// </summary>
    protected virtual MomentRedistributionLimits MomentRedistributionLimits => ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.NationalAnnex.General().MomentRedistributionLimits;

    public double chp55_k_1 => MomentRedistributionLimits.K1;

    public double chp55_k_2(double eps_cu2) => MomentRedistributionLimits.K2(eps_cu2);
        
    public double chp55_k_3 => MomentRedistributionLimits.K3;

    public double chp55_k_4(double eps_cu2) => MomentRedistributionLimits.K4(eps_cu2);

    /// <summary>
    /// Note the mapping: k5 is the limit for reinforcement classes B and C, and k6 is the limit for
    /// class A.
    /// </summary>
    public double chp55_k_5 => MomentRedistributionLimits.K5ForClassBAndC;

    public double chp55_k_6 => MomentRedistributionLimits.K6ForClassA;
        
    #region 6.2 Shear Capacity - For members not required by design to have shear reinforcement

    /// <summary>
    /// Only gamma_c affects the result; for example, gamma_c = 1.5 gives 0.18 / 1.5 = 0.12.
    /// </summary>
    public virtual double C_Rd_c(double gamma_c, Length aggregateSize, bool meetsOtherRequirements)
    {
        return 0.18 / gamma_c;
    }

    /// <summary>
    /// The formula is 0.035 · k^1.5 · √fck, with fck in MPa. Example: k = 2 and fck = 25 give 0.035
    /// × 2.828 × 5 ≈ 0.495.
    /// </summary>
    public virtual double v_min(double k, Pressure fck)
    {
        return 0.035 * Math.Pow(k, 1.5) * Math.Sqrt(fck.Megapascals);
    }

    /// <summary>
    /// This is a strength reduction factor that falls as fck rises. Example: fck = 30 MPa gives 0.6
    /// × (1 − 0.12) = 0.528.
    /// </summary>
    public virtual double v(Pressure fck)
    {
        return 0.6 * (1 - fck.Megapascals / 250);
    }

    /// <summary>
    /// The same expression as v is returned, so only fck affects the result.
    /// </summary>
    public virtual double v_1(Pressure fck, Pressure tensionInShearReinforcement, Pressure fyk)
    {
        return 0.6 * (1 - fck.Megapascals / 250);
    }
    #endregion
    #region 6.4 Shear Capacity - Shear between web and flanges of T-sections
    /// <summary>
    /// These are the bounds on cot θ, from 1 to 2.5, for the web. The two flange pairs below use
    /// tighter upper limits of 2 and 1.25.
    /// </summary>
    public virtual double cotTheta_min => 1;
    public virtual double cotTheta_max => 2.5;
    public virtual double alpha_cw => 1;
    public virtual double cotTheta_f_min_c => 1;
    public virtual double cotTheta_f_max_c => 2;
    public virtual double cotTheta_f_min_t => 1;
    public virtual double cotTheta_f_max_t => 1.25;
    #endregion
    #region 6.8 Torsion
    /// <summary>
    /// These torsion constants are fixed values that subclasses can override.
    /// </summary>
    public virtual double chp72_k_1 => 0.6;
    public virtual double chp72_k_2 => 0.45;
    public virtual double chp72_k_3 => 0.8;
    #endregion
    #region 7.3 Crack
    public virtual System.Nullable<Length> w_max(ConcreteExposureClass exposureClass, ExposureClassInputParameters exposureClassParameters)
    {
        // The limit is 0.4 mm for X0 and XC1 and 0.3 mm for the other listed classes. Any other
        // class throws instead of returning null.
        switch (exposureClass)
        {
            case ConcreteExposureClass.X0: return 0.4.Millimeters();
            case ConcreteExposureClass.XC1: return 0.4.Millimeters();
            case ConcreteExposureClass.XC2: return 0.3.Millimeters();
            case ConcreteExposureClass.XC3: return 0.3.Millimeters();
            case ConcreteExposureClass.XC4: return 0.3.Millimeters();
            case ConcreteExposureClass.XD1: return 0.3.Millimeters();
            case ConcreteExposureClass.XD2: return 0.3.Millimeters();
            case ConcreteExposureClass.XS1: return 0.3.Millimeters();
            case ConcreteExposureClass.XS2: return 0.3.Millimeters();
            case ConcreteExposureClass.XS3: return 0.3.Millimeters();
            case ConcreteExposureClass.XD3: throw new NotImplementedException();
            default: throw new NotImplementedException();
        }
    }

    public virtual Calculation<double> chp732_k(Calculation<Length> height)
    {
        // Linear interpolation on the height in mm: k = 1.0 up to 300 mm, 0.65 from 800 mm, for
        // example 0.825 at 550 mm. The 1e99 point keeps k flat at 0.65 for any larger height.
        return Calculation<double>.Custom(Interpolate.Linear([0, 300, 800, 1e99], [1.0, 1.0, 0.65, 0.65]).Interpolate(height.Result.Millimeters), "k", x => x.ToUnitValue(1, 1, ""), $"(Interpolation with }} {height.Symbol}={height.ResStr}\\text{{)");
    }
    #endregion

    #region 7.4 Crack control
    /// <summary>
    /// The result is the constant 3.4 whatever bar diameter and cover are passed.
    /// </summary>
    public virtual double chp734_k_3(Length phi, Length c)
    {
        return 3.4;
    }
    public virtual double chp734_k_4 => 0.425;

    #endregion

    #region 8.2 Spacing of bars

    /// <summary>
    /// The bar and layer factors are both 1.0, and k2 adds 5 mm.
    /// </summary>
    public virtual double chp82_k1_bar => 1.0;
    public virtual double chp82_k1_layer => 1.0;
    public virtual Length chp82_k2 => 5.0.Millimeters();

    /// <summary>
    /// Bars of this diameter or larger are treated as large.
    /// </summary>
    public virtual Length phi_large => 32.0.Millimeters();

    /// <summary>
    /// This returns 2.0 for any reinforcement ratio.
    /// </summary>
    public virtual double K(double rho) => 2.0;

    #endregion

    #region 8.4 Anchorage of reinforcement

    public virtual Area A_s_min(Pressure f_ctm, Pressure f_yk, Length b_t, Length d)
    {
        // The larger of two minimums governs. Example: fctm = 2.6 MPa and fyk = 500 MPa give 0.26
        // × 2.6 / 500 = 0.001352, which is above 0.0013. For b_t = 300 mm and d = 500 mm this
        // gives about 203 mm².
        return MathHelper.Max(0.26 * f_ctm / f_yk * b_t * d, 0.0013 * b_t * d);
    }

    /// <summary>
    /// These are fixed beta values that subclasses can override.
    /// </summary>
    public virtual double beta_1 => 0.15;
    public virtual double beta_2 => 0.25;
    public virtual double beta_3 => 0.5;

    #endregion

    #region 9.2.1.1 - Minimum area of reinforcement

    /// <summary>
    /// The area is capped at 4 % of the concrete area; for example, 300 × 500 mm gives 150 000 mm²,
    /// so the cap is 6000 mm².
    /// </summary>
    public virtual Area A_s_max(Area A_c)
    {
        return 0.04 * A_c;
    }

    public virtual Calculation<double> rho_w_min(Pressure fck, Pressure fyk, FireResistanceClass fireResistanceClass)
    {
        // Example: fck = 30 MPa and fyk = 500 MPa give 0.08 × 5.477 / 500 ≈ 0.00088. The formatter
        // multiplies by 1000, so it is shown as about 0.88 ‰.
        var value = 0.08 * Math.Sqrt(fck.Megapascals) / fyk.Megapascals;
        var symbol = $"\\rho" + StringMixins.Sub("w,min");
        var expression = $"0.08 \\cdot \\frac{{\\sqrt{{f{StringMixins.Sub("ck")}}}}}{{f{StringMixins.Sub("yk")}}}";

        // The first string is the symbolic formula and the second has the input values
        // substituted. The trailing lines list fck and fyk with zero decimals for the report.
        return Calculation<double>.Success(value, 
            symbol, 
            expression,
            $"0.08 \\cdot \\frac{{\\sqrt{{{fck.ToUnitValue().ToLaTeX()}}}}}{{{fyk.ToUnitValue().ToLaTeX()}}}", x => (x * 1000).ToUnitValue("\\text{‰}", 1, 2), [[
                LatexEquationLine.Custom("f" + StringMixins.Sub("ck"), fck.ToUnitValue(0), ""),
                LatexEquationLine.Custom("f" + StringMixins.Sub("yk"), fyk.ToUnitValue(0), ""),
            ]]);
    }
    #endregion

    /// <summary>
    /// For example, d = 500 mm gives 375 mm.
    /// </summary>
    public virtual Length s_l_max(Length d)
    {
        return 0.75 * d; // 9.2.1.2(3)
    }

    /// <summary>
    /// For example, d = 500 mm gives 300 mm.
    /// </summary>
    public virtual Length s_b_max(Length d)
    {
        return 0.6 * d; // 9.2.1.4(2)
    }
        
    /// <summary>
    /// The 600 mm cap takes over once d exceeds 800 mm; for example, d = 1000 mm gives 600 mm
    /// rather than 750 mm.
    /// </summary>
    public virtual Length s_t_max(Length d)
    {
        return MathHelper.Min(0.75 * d, 600.0.Millimeters()); // 9.2.1.4(2)
    }

    /// <summary>
    /// For slabs the spacing is the smaller of 3h and 400 mm. For example, h = 250 mm gives 400 mm.
    /// </summary>
    public virtual Length s_max_slabs(Length h) => MathHelper.Min(3.0 * h, 400.0.Millimeters()); // 9.3.1.1(3)

    /// <summary>
    /// Class One gives 0.9, Two gives 1.0 and Three gives 1.1. Any other value throws
    /// NotImplementedException.
    /// </summary>
    public virtual double GetReliabilityClassFactor(ReliabilityClass reliabilityClass)
    {
        return reliabilityClass switch
        {
            ReliabilityClass.One => 0.9,
            ReliabilityClass.Two => 1.0,
            ReliabilityClass.Three => 1.1,
            _ => throw new NotImplementedException(nameof(reliabilityClass))
        };
    }

    /// <summary>
    /// The general annex has no security classes, so the factor is one.
    /// </summary>
    public virtual double GetSecurityClassFactor(SecurityClass securityClass) => 1.0;

    /// <summary>
    /// The result is fctm, returned as is with its own symbol and value text for the report.
    /// </summary>
    public virtual Calculation<Pressure> CrackStress(Pressure fctm, Pressure fctk005, double crackSafetyFactor)
    {
        return Calculation<Pressure>.Success(fctm, "f" + StringMixins.Sub("ctm"), $"f" + StringMixins.Sub("ctm"), $"{fctm.ToUnitValue().ToLaTeX()}",
            x => x.ToUnitValue());
    }

    public virtual string Name { get; } = "General";
    /// <summary>
    /// This is the only one of the class-usage flags set to true in the general annex.
    /// </summary>
    public virtual bool IsStructuralClassUsed { get; } = true;
    public virtual string PsiFactorsImagePath { get; } = "/Resources/Images/Eurocode/Table A1.1.png";
    public virtual UlsCombinationNames UlsCombinationNames { get; } = UlsCombinationNames.Eurocode;
    /// <summary>
    /// The persistent partial factors are 1.5 for concrete and 1.15 for steel. The accidental pair
    /// below lowers them to 1.2 and 1.0, and SLS uses 1.0 for both.
    /// </summary>
    public virtual double gamma_c { get; } = 1.5;
    public virtual double gamma_s { get; } = 1.15;
    public virtual double gamma_c_ACC { get; } = 1.2;
    public virtual double gamma_s_ACC { get; } = 1.0;

    public virtual double gamma_c_SLS { get; } = 1.0;
    public virtual double gamma_s_SLS { get; } = 1.0;
    public virtual double alpha_cc { get; } = 1.0;
    public virtual double alpha_ct { get; } = 1.0;
    /// <summary>
    /// The allowed characteristic yield strength range is 400 to 600 MPa.
    /// </summary>
    public virtual Pressure fyk_min { get; } = 400.0.Megapascals();
    public virtual Pressure fyk_max { get; } = 600.0.Megapascals();
    /// <summary>
    /// The three durability cover adjustments default to 0 mm. Each is marked as defined by the
    /// national annex, so reports can show where the value comes from.
    /// </summary>
    public virtual Calculation<Length> deltac_dur_gamma { get; } = Calculation<Length>.NationalAnnexDefined(0.0.Millimeters(), "Concrete Cover, Additive safety element", $"\\Delta c" + StringMixins.Sub("dur,\\gamma"), x => x.ToUnitValue());
    public virtual Calculation<Length> deltac_dur_st { get; } = Calculation<Length>.NationalAnnexDefined(0.0.Millimeters(), "Concrete Cover, Reduction for stainless steel", $"\\Delta c" + StringMixins.Sub("dur,st"), x => x.ToUnitValue());

    public virtual Calculation<Length> deltac_dur_add { get; } = Calculation<Length>.NationalAnnexDefined(0.0.Millimeters(), "Concrete Cover, Reduction for additional protection", $"\\Delta c" + StringMixins.Sub("dur,add"), x => x.ToUnitValue());

    /// <summary>
    /// The allowance for deviation defaults to 10 mm.
    /// </summary>
    public virtual Calculation<Length> deltac_dev { get; } = Calculation<Length>.NationalAnnexDefined(10.0.Millimeters(), "Concrete Cover, Allowance for deviation", $"\\Delta c" + StringMixins.Sub("c,dev"), x => x.ToUnitValue());
    #endregion
}
