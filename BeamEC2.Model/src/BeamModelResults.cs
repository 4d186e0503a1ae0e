/*
 * Computes and caches a beam's analysis results for load cases, load combinations and envelopes:
 * sectional values at a position (shear, moment split into permanent and variable parts,
 * inclination, deflection) and support reactions. Data flows bottom up. Each load set is solved
 * once by the linear elastic calculation, optionally wrapped for support moment redistribution. A
 * load case sums its load sets according to its duration, a combination scales case results by
 * superior or inferior factors, and an envelope keeps the extreme values across its combinations.
 * Concurrent dictionaries cache each level, and the public getters dispatch on the runtime type,
 * turning any exception into an empty result.
 */
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Result;
using BeamEC2.StructuralAnalysis;
using BeamEC2.StructuralAnalysis.Interfaces;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;

namespace BeamEC2.Model
{
    /// <summary>
    /// Stores and provides access to the model results.
    /// </summary>
    public class BeamModelResults
    {
        /// <summary>
        /// Solver for individual load sets; when it is null, every load set resolves to the empty
        /// calculation.
        /// </summary>
        public readonly LinearElasticCalculation? _linearElasticCalculation;
        /// <summary>
        /// Searched in enumeration order for the first support whose X0..X1 span contains a
        /// position; the same order defines the node list handed to moment redistribution.
        /// </summary>
        private readonly IReadOnlyCollection<Support> _supports;

        /// <summary>
        /// Maps supports to analysis nodes; the indexer throws for a support that has no node, and
        /// that exception ends up as an empty result in the public getters.
        /// </summary>
        private readonly IDictionary<Support, Node> _nodes;
        /// <summary>
        /// When non-null, every non-empty load set solution is wrapped in a
        /// RedistributedLoadSetCalculation using these factors; null means no redistribution.
        /// </summary>
        private readonly IReadOnlyList<double>? _supportMomentFactors;
        /// <summary>
        /// Keyed by Id for lookups from combination pairs; ToDictionary throws in the constructor
        /// if two load cases share an Id, and the same holds for combinations below.
        /// </summary>
        private readonly IReadOnlyDictionary<Guid, LoadCase> _loadCases;
        private readonly IReadOnlyDictionary<Guid, LoadComb> _loadCombs;

        /// <summary>
        /// Builds an invalid result object carrying the message, with empty collections and the
        /// empty linear elastic calculation.
        /// </summary>
        public static BeamModelResults Error(string errorMessage) => new(errorMessage);

        /// <summary>
        /// Chains to the public constructor, which sets IsValid true, and then overrides both
        /// validity fields, so this body must run after the chained call.
        /// </summary>
        private BeamModelResults(string errorMessage) : this(LinearElasticCalculation.Empty, [], [], [], new Dictionary<Support, Node>(), null)
        {
            ValidationMessage = errorMessage;
            IsValid = false;
        }

        /// <summary>
        /// Solved load sets keyed by load set Id; this dictionary is shared with copies made by
        /// WithoutSupportWidthReduction, because those solutions do not depend on the reduction
        /// flag.
        /// </summary>
        readonly ConcurrentDictionary<Guid, ILoadSetCalculation> _loadSetResults = new();
        /// <summary>
        /// Cache keyed by position and the Id of a load case, combination or envelope, so all three
        /// kinds share one key space and are told apart only by their Guid.
        /// </summary>
        readonly ConcurrentDictionary<(XKey, Guid), SectionalResult> _sectionalResults = new();
        /// <summary>
        /// Reaction cache keyed by support Id and combination Id; only the public getter writes to
        /// it.
        /// </summary>
        readonly ConcurrentDictionary<(Guid, Guid), ReactionResult> _reactionResults = new();
        /// <summary>
        /// One lock per aggregation level; an envelope holds its lock while taking the combination
        /// lock, which in turn takes the case lock, so they always nest in that order.
        /// </summary>
        readonly object loadCaseLock = new();
        readonly object loadCombLock = new();
        readonly object envCombLock = new();

        /// <summary>
        /// Enables the moment reduction and face-shear substitution inside wide supports; only the
        /// copy constructor can turn it off.
        /// </summary>
        private readonly bool _reducesMomentOverSupportWidth = true;

        /// <summary>
        /// Stores the model inputs; the load cases and combinations are indexed by Id here, so
        /// later lookups from combination pairs or envelope ids throw KeyNotFoundException for
        /// items that were not passed in.
        /// </summary>
        public BeamModelResults(LinearElasticCalculation? linearElasticCalculation, IReadOnlyCollection<Support> supports, IEnumerable<LoadCase> loadCases, IEnumerable<LoadComb> loadCombinations, IDictionary<Support, Node> nodes, IReadOnlyList<double>? supportMomentFactors = null)
        {
            _linearElasticCalculation = linearElasticCalculation;
            _supports = supports;
            _nodes = nodes;
            _supportMomentFactors = supportMomentFactors;

            _loadCases = loadCases.ToDictionary(x => x.Id, x => x);
            _loadCombs = loadCombinations.ToDictionary(x => x.Id, x => x);

            IsValid = true;
            ValidationMessage = "Model calculated successfully.";
        }

        /// <summary>
        /// Copies every input and the load set cache but leaves the sectional and reaction caches
        /// freshly initialised, since values cached under the other reduction setting would be
        /// wrong for this instance.
        /// </summary>
        private BeamModelResults(BeamModelResults source, bool reducesMomentOverSupportWidth)
        {
            _linearElasticCalculation = source._linearElasticCalculation;
            _supports = source._supports;
            _nodes = source._nodes;
            _supportMomentFactors = source._supportMomentFactors;
            _loadCases = source._loadCases;
            _loadCombs = source._loadCombs;
            _loadSetResults = source._loadSetResults;
            _reducesMomentOverSupportWidth = reducesMomentOverSupportWidth;
            IsValid = source.IsValid;
            ValidationMessage = source.ValidationMessage;
        }

        /// <summary>
        /// Returns a sibling that reports unreduced moments and plain shear over supports while
        /// reusing the already solved load sets.
        /// </summary>
        public BeamModelResults WithoutSupportWidthReduction() => new(this, reducesMomentOverSupportWidth: false);

        public bool IsValid { get; }

        public string ValidationMessage { get; }

        /// <summary>
        /// Returns the cached result when one exists, otherwise dispatches to the overload for
        /// case, combination or envelope; null input, unknown types and any thrown exception all
        /// give SectionalResult.Empty, which is not cached, so a failed request is retried on the
        /// next call.
        /// </summary>
        public SectionalResult GetSectionalResult(XKey xKey, ILoadCaseCombination? loadCaseComb)
        {
            if (loadCaseComb is null)
                return SectionalResult.Empty;

            if (_sectionalResults.TryGetValue((xKey, loadCaseComb.Id), out var calc))
                return calc;

            try
            {
                SectionalResult result = loadCaseComb switch
                {
                    LoadCase loadCase => GetSectionalResult(xKey, loadCase),
                    LoadComb loadComb => GetSectionalResult(xKey, loadComb),
                    EnvelopeCombination envelopeCombination => GetSectionalResult(xKey, envelopeCombination),
                    _ => throw new NotSupportedException()
                };

                // The private overloads have already cached this value (except the empty-envelope
                // shortcut), so this write normally repeats the same entry.
                _sectionalResults[(xKey, loadCaseComb.Id)] = result;
                return result;
            }
            catch (Exception)
            {
                return SectionalResult.Empty;
            }
        }

        /// <summary>
        /// Mirrors GetSectionalResult but also short-circuits on an invalid model; the private
        /// reaction overloads do not cache, so nested case and combination reactions are recomputed
        /// each time a new combination or envelope is requested.
        /// </summary>
        public ReactionResult GetReactionResult(Support support, ILoadCaseCombination? loadCaseComb) 
        {
            if (!IsValid)
                return ReactionResult.Empty(support);

            if (loadCaseComb is null)
                return ReactionResult.Empty(support);

            if (_reactionResults.TryGetValue((support.Id, loadCaseComb.Id), out var calc))
                return calc;

            try
            {
                ReactionResult result = loadCaseComb switch
                {
                    LoadCase loadCase => GetReactionResult(support, loadCase),
                    LoadComb loadComb => GetReactionResult(support, loadComb),
                    EnvelopeCombination envelopeCombination => GetReactionResult(support, envelopeCombination),
                    _ => throw new NotSupportedException()
                };

                _reactionResults[(support.Id, loadCaseComb.Id)] = result;
                return result;
            }
            catch (Exception)
            {
                return ReactionResult.Empty(support);
            }
        }

        /// <summary>
        /// Solves a load set at most once per cache entry; a failed or missing solve is stored as
        /// EmptyLoadSetCalculation, so failures are cached and not retried.
        /// </summary>
        private ILoadSetCalculation GetLoadSetCalculation(LoadSet loadSet)
        {
            if (_loadSetResults.TryGetValue(loadSet.Id, out var calc))
                return calc;

            try
            {
                // With no solver the null-coalescing falls through to the empty calculation.
                calc = _linearElasticCalculation?.Solve(loadSet) ?? EmptyLoadSetCalculation.Instance;
                // Empty calculations are not wrapped, so they stay recognisable to this type
                // check; the node list is built in _supports order and throws inside the try if a
                // support lacks a node.
                if (_supportMomentFactors != null && calc is not EmptyLoadSetCalculation)
                    calc = new RedistributedLoadSetCalculation(calc, _supports.Select(support => _nodes[support]).ToList(), _supportMomentFactors);
            }
            catch (Exception)
            {
                calc = EmptyLoadSetCalculation.Instance;
            }

            _loadSetResults[loadSet.Id] = calc;
            return calc;
        }

        /// <summary>
        /// Sums the load sets of one case at a position; the cache is checked again inside the lock
        /// so a result computed by another thread while this one waited is reused.
        /// </summary>
        private SectionalResult GetSectionalResult(XKey xKey, LoadCase loadCase)
        {
            SectionalResult result = default;

            lock (loadCaseLock)
            {
                if (_sectionalResults.TryGetValue((xKey, loadCase.Id), out var cachedResult))
                    return cachedResult;

                Force vmax = 0.Kilonewtons();
                Force vmin = 0.Kilonewtons();

                Torque MmaxPermanent = 0.KilonewtonMeters();
                Torque MminPermanent = 0.KilonewtonMeters();
                Torque MmaxVariable = 0.KilonewtonMeters();
                Torque MminVariable = 0.KilonewtonMeters();

                Angle Theta_max = new Angle(0, UnitsNet.Units.AngleUnit.Radian);
                Angle Theta_min = new Angle(0, UnitsNet.Units.AngleUnit.Radian);

                Length ymax = 0.Millimeters();
                Length ymin = 0.Millimeters();

                foreach (var loadSet in loadCase.LoadSets)
                {
                    var calculation = GetLoadSetCalculation(loadSet);

                    Force shear = default;
                    Torque moment = default;

                    var inclination = calculation.GetInclination(xKey);
                    var deflection = calculation.GetDeflection(xKey);

                    // Finds the first support whose span includes the position; positions outside
                    // every support get plain results.
                    var support = _supports.FirstOrDefault(s => xKey >= s.X0 && xKey <= s.X1);

                    // Supports 10 mm wide or narrower are treated as point supports and take the
                    // plain branch.
                    if (_reducesMomentOverSupportWidth && support is not null && support.Width.Millimeters > 10)
                    {
                        var nodeSupport = _nodes[support];

                        // Shear is read just outside the support faces: left of X0 and right of
                        // X1.
                        var support0 = XKey.Left(support.X0);
                        var support1 = XKey.Right(support.X1);

                        // Distance of the position from the left face, running from zero at X0 to
                        // the width at X1.
                        var xDist = xKey.X - support.X0;

                        var reactionForce = calculation.GetReactionForce(nodeSupport).Abs();

                        // Treats the reaction as spread uniformly over the width: delta is
                        // R/w·x²/2, minus R·(x−w/2) past mid-width. With R = 100 kN and w = 0.4 m,
                        // x = 0.1 m gives 1.25 kNm, x = 0.2 m gives 5 kNm, x = 0.3 m gives 11.25 −
                        // 10 = 1.25 kNm and x = 0.4 m gives 0.
                        var delta = reactionForce / support.Width * xDist * xDist / 2;
                        if (xDist > support.Width / 2)
                            delta -= reactionForce * (xDist - support.Width / 2);

                        var m = calculation.GetMoment(xKey);
                        // Moves the moment toward zero by delta, but if that would change its sign
                        // the moment is kept unreduced: m = 8 with delta = 5 gives 3, while m = 3
                        // with delta = 5 stays 3. A zero moment stays zero.
                        moment = m > Torque.Zero ? (m - delta < Torque.Zero ? m : m - delta) : (m + delta > Torque.Zero ? m : m + delta);

                        // The whole width uses one face shear: the left face up to the support
                        // centre X, the right face beyond it.
                        shear = xKey <= support.X ? calculation.GetShearForce(support0) : calculation.GetShearForce(support1);
                    }
                    else
                    {
                        moment = calculation.GetMoment(xKey);
                        shear = calculation.GetShearForce(xKey);
                    }

                    // Duration is a case property, so every load set of the case takes the same
                    // branch; any other value throws and the public getter returns an empty
                    // result.
                    switch (loadCase.Duration)
                    {
                        // Permanent sets add fully to both bounds and put the moment into the
                        // permanent parts.
                        case LoadCaseDuration.Permanent:
                            vmax += shear;
                            vmin += shear;
                            MmaxPermanent += moment;
                            MminPermanent += moment;
                            Theta_max += inclination;
                            Theta_min += inclination;
                            ymax += deflection;
                            ymin += deflection;
                            break;
                        // Bound variable sets add fully to both bounds like permanent ones, but
                        // their moment goes into the variable parts.
                        case LoadCaseDuration.VariableBound:
                            vmax += shear;
                            vmin += shear;
                            MmaxVariable += moment;
                            MminVariable += moment;
                            Theta_max += inclination;
                            Theta_min += inclination;
                            ymax += deflection;
                            ymin += deflection;
                            break;
                        // Free variable sets add only where they worsen a bound: a positive value
                        // raises the max and a negative value lowers the min. For example, shears
                        // of +20 kN and −5 kN from two sets give vmax += 20 and vmin += −5.
                        case LoadCaseDuration.VariableFree:
                            vmax += shear * (shear > Force.Zero ? 1 : 0);
                            vmin += shear * (shear < Force.Zero ? 1 : 0);
                            MmaxVariable += moment * (moment > Torque.Zero ? 1 : 0);
                            MminVariable += moment * (moment < Torque.Zero ? 1 : 0);
                            Theta_max += inclination * (inclination > Angle.Zero ? 1 : 0);
                            Theta_min += inclination * (inclination < Angle.Zero ? 1 : 0);
                            ymax += deflection * (deflection > Length.Zero ? 1 : 0);
                            ymin += deflection * (deflection < Length.Zero ? 1 : 0);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(loadCase.Duration));
                    }
                }

                // The constructor receives ymin before ymax, unlike the other max/min pairs.
                result = new SectionalResult(vmax, vmin, MmaxPermanent, MminPermanent, MmaxVariable, MminVariable, Theta_max, Theta_min, ymin, ymax);
                _sectionalResults[(xKey, loadCase.Id)] = result;
            }
            return result;
        }

        /// <summary>
        /// Combines case results: each bound uses the superior factor when the case value lies on
        /// that bound's side of zero (positive for max, negative for min) and the inferior factor
        /// otherwise. A case Mmax of 10 kNm with factors 1.35/1.0 adds 13.5 kNm, while a case Mmax
        /// of −4 kNm adds −4 kNm.
        /// </summary>
        private SectionalResult GetSectionalResult(XKey xKey, LoadComb loadComb)
        {
            SectionalResult result = default;

            lock (loadCombLock)
            {
                if (_sectionalResults.TryGetValue((xKey, loadComb.Id), out var cachedResult))
                    return cachedResult;

                Force vmax = 0.Kilonewtons();
                Force vmin = 0.Kilonewtons();

                Torque MmaxPermanent = 0.KilonewtonMeters();
                Torque MminPermanent = 0.KilonewtonMeters();
                Torque MmaxVariable = 0.KilonewtonMeters();
                Torque MminVariable = 0.KilonewtonMeters();

                Angle Theta_max = new Angle(0, UnitsNet.Units.AngleUnit.Radian);
                Angle Theta_min = new Angle(0, UnitsNet.Units.AngleUnit.Radian);

                Length ymax = 0.Millimeters();
                Length ymin = 0.Millimeters();

                foreach (var loadFactorPair in loadComb.LoadFactorPairs)
                {
                    // Calls the case overload directly, taking the case lock while this lock is
                    // held; a load case missing from the model throws here.
                    var calculation = GetSectionalResult(xKey, _loadCases[loadFactorPair.LoadCase.Id]);

                    // Despite its name, this holds the inferior factor, which applies when a value
                    // lies on the favourable side of zero.
                    double safetyFactor = loadFactorPair.InferiorFactor;

                    vmax += (calculation.Vmax > Force.Zero ? loadFactorPair.SuperiorFactor : safetyFactor) * calculation.Vmax;
                    vmin += (calculation.Vmin < Force.Zero ? loadFactorPair.SuperiorFactor : safetyFactor) * calculation.Vmin;

                    MmaxPermanent += (calculation.MmaxPermanent > Torque.Zero ? loadFactorPair.SuperiorFactor : safetyFactor) * calculation.MmaxPermanent;
                    MminPermanent += (calculation.MminPermanent < Torque.Zero ? loadFactorPair.SuperiorFactor : safetyFactor) * calculation.MminPermanent;
                    MmaxVariable += (calculation.MmaxVariable > Torque.Zero ? loadFactorPair.SuperiorFactor : safetyFactor) * calculation.MmaxVariable;
                    MminVariable += (calculation.MminVariable < Torque.Zero ? loadFactorPair.SuperiorFactor : safetyFactor) * calculation.MminVariable;

                    Theta_max += (calculation.Theta_max > Angle.Zero ? loadFactorPair.SuperiorFactor : safetyFactor) * calculation.Theta_max;
                    Theta_min += (calculation.Theta_min < Angle.Zero ? loadFactorPair.SuperiorFactor : safetyFactor) * calculation.Theta_min;

                    ymax += (calculation.ymax > Length.Zero ? loadFactorPair.SuperiorFactor : safetyFactor) * calculation.ymax;
                    ymin += (calculation.ymin < Length.Zero ? loadFactorPair.SuperiorFactor : safetyFactor) * calculation.ymin;
                }

                result = new SectionalResult(vmax, vmin, MmaxPermanent, MminPermanent, MmaxVariable, MminVariable, Theta_max, Theta_min, ymin, ymax);

                // TryAdd fails only if the key was already stored; the warning is logged and the
                // freshly computed result is still returned.
                if (!_sectionalResults.TryAdd((xKey, loadComb.Id), result))
                    Log.Warning("Failed to add to _sectionalResults!");
            }

            return result;
        }

        /// <summary>
        /// Takes the extremes of its combinations at a position; an envelope with no combinations
        /// returns the empty result, and that result is not cached.
        /// </summary>
        private SectionalResult GetSectionalResult(XKey xKey, EnvelopeCombination envComb)
        {
            if (envComb.LoadCombinations.Count == 0)
                return SectionalResult.Empty;

            SectionalResult result = default;

            lock (envCombLock)
            {
                if (_sectionalResults.TryGetValue((xKey, envComb.Id), out var cachedResult))
                    return cachedResult;

                // Each running maximum starts at the lowest double and each minimum at the
                // highest, so the first combination replaces every seed.
                Force vmax = double.MinValue.Kilonewtons(); ;
                Force vmin = double.MaxValue.Kilonewtons(); ;

                Torque MmaxPermanent = double.MinValue.KilonewtonMeters();
                Torque MminPermanent = double.MaxValue.KilonewtonMeters();
                Torque MmaxVariable = double.MinValue.KilonewtonMeters();
                Torque MminVariable = double.MaxValue.KilonewtonMeters();
                // Mmax and Mmin are comparison keys only: the permanent and variable parts are
                // copied together from whichever combination has the extreme total, not maximised
                // independently.
                Torque Mmax = double.MinValue.KilonewtonMeters();

                Torque Mmin = double.MaxValue.KilonewtonMeters(); ;

                Angle Theta_max = new Angle(double.MinValue, UnitsNet.Units.AngleUnit.Radian);
                Angle Theta_min = new Angle(double.MaxValue, UnitsNet.Units.AngleUnit.Radian);

                Length ymax = double.MinValue.Millimeters();
                Length ymin = double.MaxValue.Millimeters();

                foreach (var loadCombId in envComb.LoadCombinations)
                {
                    var calculation = GetSectionalResult(xKey, _loadCombs[loadCombId]);

                    // Shear, inclination and deflection bounds are taken independently, so each
                    // may come from a different combination; strict comparisons keep the earlier
                    // combination on ties.
                    if (calculation.Vmax > vmax)
                        vmax = calculation.Vmax;

                    if (calculation.Vmin < vmin)
                        vmin = calculation.Vmin;

                    if (calculation.Mmax > Mmax)
                    {
                        MmaxPermanent = calculation.MmaxPermanent;
                        MmaxVariable = calculation.MmaxVariable;
                        Mmax = calculation.Mmax;
                    }

                    if (calculation.Mmin < Mmin)
                    {
                        MminPermanent = calculation.MminPermanent;
                        MminVariable = calculation.MminVariable;
                        Mmin = calculation.Mmin;
                    }

                    if (calculation.Theta_max > Theta_max)
                        Theta_max = calculation.Theta_max;

                    if (calculation.Theta_min < Theta_min)
                        Theta_min = calculation.Theta_min;

                    if (calculation.ymax > ymax)
                        ymax = calculation.ymax;

                    if (calculation.ymin < ymin)
                        ymin = calculation.ymin;
                }

                // Keeps the ymin-before-ymax argument order used by the other overloads.
                result = new SectionalResult(vmax, vmin, MmaxPermanent, MminPermanent, MmaxVariable, MminVariable, Theta_max, Theta_min, ymin, ymax);

                if (!_sectionalResults.TryAdd((xKey, envComb.Id), result))
                    Log.Warning("Failed to add to _sectionalResults!");
            }

            return result;
        }
        
        /// <summary>
        /// Collects each load set's reaction force and moment at the support node into per-set
        /// dictionaries by bound and by permanent or variable part; ReactionResult.FromLoadCase
        /// builds the totals from them.
        /// </summary>
        private ReactionResult GetReactionResult(Support support, LoadCase loadCase)
        {
            Dictionary<LoadSet, Force> vmaxPermanentLoadSets = new();
            Dictionary<LoadSet, Force> vminPermanentLoadSets = new();
            Dictionary<LoadSet, Torque> mmaxPermanentLoadSets = new();
            Dictionary<LoadSet, Torque> mminPermanentLoadSets = new();

            Dictionary<LoadSet, Force> vmaxVariableLoadSets = new();
            Dictionary<LoadSet, Force> vminVariableLoadSets = new();
            Dictionary<LoadSet, Torque> mmaxVariableLoadSets = new();
            Dictionary<LoadSet, Torque> mminVariableLoadSets = new();

            foreach (var loadSet in loadCase.LoadSets)
            {
                var calculation = GetLoadSetCalculation(loadSet);

                Force force = calculation.GetReactionForce(_nodes[support]);
                Torque moment = calculation.GetReactionMoment(_nodes[support]);

                switch (loadCase.Duration)
                {
                    case LoadCaseDuration.Permanent:
                        vmaxPermanentLoadSets.Add(loadSet, force);
                        vminPermanentLoadSets.Add(loadSet, force);
                        mmaxPermanentLoadSets.Add(loadSet, moment);
                        mminPermanentLoadSets.Add(loadSet, moment);
                        break;
                    case LoadCaseDuration.VariableBound:
                        vmaxVariableLoadSets.Add(loadSet, force);
                        vminVariableLoadSets.Add(loadSet, force);
                        mmaxVariableLoadSets.Add(loadSet, moment);
                        mminVariableLoadSets.Add(loadSet, moment);
                        break;
                    // Free variable sets only enter the side that matches their sign, and a value
                    // of exactly zero enters neither dictionary.
                    case LoadCaseDuration.VariableFree:
                        if (force > Force.Zero)
                            vmaxVariableLoadSets.Add(loadSet, force);
                        if (force < Force.Zero)
                            vminVariableLoadSets.Add(loadSet, force);
                        if (moment > Torque.Zero)
                            mmaxVariableLoadSets.Add(loadSet, moment);
                        if (moment < Torque.Zero)
                            mminVariableLoadSets.Add(loadSet, moment);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(loadCase.Duration));
                }
            }

            return ReactionResult.FromLoadCase(loadCase, support, vmaxPermanentLoadSets, vminPermanentLoadSets, vmaxVariableLoadSets, vminVariableLoadSets, mmaxPermanentLoadSets, mminPermanentLoadSets, mmaxVariableLoadSets, mminVariableLoadSets);
        }

        /// <summary>
        /// Merges the per-set dictionaries of all cases in the combination and records, per case
        /// Id, which factor each bound uses; Add throws if one load set reaches the same dictionary
        /// twice, and the public getter turns that into an empty result.
        /// </summary>
        private ReactionResult GetReactionResult(Support support, LoadComb loadComb)
        {
            Dictionary<Guid, double> VmaxLoadCaseFactors = new();
            Dictionary<Guid, double> VminLoadCaseFactors = new();
            Dictionary<Guid, double> MmaxLoadCaseFactors = new();
            Dictionary<Guid, double> MminLoadCaseFactors = new();

            Dictionary<LoadSet, Force> vmaxPermanentLoadSets = new();
            Dictionary<LoadSet, Force> vminPermanentLoadSets = new();
            Dictionary<LoadSet, Torque> mmaxPermanentLoadSets = new();
            Dictionary<LoadSet, Torque> mminPermanentLoadSets = new();

            Dictionary<LoadSet, Force> vmaxVariableLoadSets = new();
            Dictionary<LoadSet, Force> vminVariableLoadSets = new();
            Dictionary<LoadSet, Torque> mmaxVariableLoadSets = new();
            Dictionary<LoadSet, Torque> mminVariableLoadSets = new();

            foreach (var loadFactorPair in loadComb.LoadFactorPairs)
            {
                var loadCaseId = loadFactorPair.LoadCase.Id;
                var superiorFactor = loadFactorPair.SuperiorFactor;
                var inferiorFactor = loadFactorPair.InferiorFactor;

                var reactionResult = GetReactionResult(support, _loadCases[loadCaseId]);

                // The factor is chosen from the sign of the case total, so a case Vmax of 50 kN
                // takes the superior factor and a case Vmax of −3 kN takes the inferior factor.
                VmaxLoadCaseFactors[loadCaseId] = (reactionResult.Vmax > Force.Zero) ? superiorFactor : inferiorFactor;
                VminLoadCaseFactors[loadCaseId] = (reactionResult.Vmin < Force.Zero) ? superiorFactor : inferiorFactor;
                MmaxLoadCaseFactors[loadCaseId] = (reactionResult.Mmax > Torque.Zero) ? superiorFactor : inferiorFactor;
                MminLoadCaseFactors[loadCaseId] = (reactionResult.Mmin < Torque.Zero) ? superiorFactor : inferiorFactor;

                foreach (var item in reactionResult.VmaxPermanentLoadSets)
                    vmaxPermanentLoadSets.Add(item.Key, item.Value);
                foreach (var item in reactionResult.VminPermanentLoadSets)
                    vminPermanentLoadSets.Add(item.Key, item.Value);
                foreach (var item in reactionResult.MmaxPermanentLoadSets)
                    mmaxPermanentLoadSets.Add(item.Key, item.Value);
                foreach (var item in reactionResult.MminPermanentLoadSets)
                    mminPermanentLoadSets.Add(item.Key, item.Value);

                foreach (var item in reactionResult.VmaxVariableLoadSets)
                    vmaxVariableLoadSets.Add(item.Key, item.Value);
                foreach (var item in reactionResult.VminVariableLoadSets)
                    vminVariableLoadSets.Add(item.Key, item.Value);
                foreach (var item in reactionResult.MmaxVariableLoadSets)
                    mmaxVariableLoadSets.Add(item.Key, item.Value);
                foreach (var item in reactionResult.MminVariableLoadSets)
                    mminVariableLoadSets.Add(item.Key, item.Value);
            }

            return new ReactionResult(support, vmaxPermanentLoadSets, vminPermanentLoadSets, vmaxVariableLoadSets, vminVariableLoadSets, mmaxPermanentLoadSets, mminPermanentLoadSets, mmaxVariableLoadSets, mminVariableLoadSets, VmaxLoadCaseFactors, VminLoadCaseFactors, MmaxLoadCaseFactors, MminLoadCaseFactors);
        }

        /// <summary>
        /// For each of the four bounds, this takes the set dictionaries and factor map of the
        /// combination with the most extreme value as a whole; with no combinations, all of them
        /// stay empty.
        /// </summary>
        private ReactionResult GetReactionResult(Support support, EnvelopeCombination envelopeCombination)
        {
            Dictionary<Guid, double> VmaxLoadCaseFactors = new();
            Dictionary<Guid, double> VminLoadCaseFactors = new();
            Dictionary<Guid, double> MmaxLoadCaseFactors = new();
            Dictionary<Guid, double> MminLoadCaseFactors = new();

            Dictionary<LoadSet, Force> vmaxPermanentLoadSets = new();
            Dictionary<LoadSet, Force> vminPermanentLoadSets = new();
            Dictionary<LoadSet, Torque> mmaxPermanentLoadSets = new();
            Dictionary<LoadSet, Torque> mminPermanentLoadSets = new();

            Dictionary<LoadSet, Force> vmaxVariableLoadSets = new();
            Dictionary<LoadSet, Force> vminVariableLoadSets = new();
            Dictionary<LoadSet, Torque> mmaxVariableLoadSets = new();
            Dictionary<LoadSet, Torque> mminVariableLoadSets = new();

            // Seeds use ±double.MaxValue so the first combination wins every comparison; strict
            // comparisons keep the earlier combination on ties.
            Force Vmax = (-double.MaxValue).Newtons();
            Force Vmin = double.MaxValue.Newtons();
            Torque Mmax = (-double.MaxValue).NewtonMeters();
            Torque Mmin = double.MaxValue.NewtonMeters();

            foreach (var loadCombId in envelopeCombination.LoadCombinations)
            {
                var reactionResult = GetReactionResult(support, _loadCombs[loadCombId]);
                if (Vmax < reactionResult.Vmax)
                {
                    VmaxLoadCaseFactors = reactionResult.VmaxLoadCaseFactors;
                    vmaxPermanentLoadSets = reactionResult.VmaxPermanentLoadSets;
                    vmaxVariableLoadSets = reactionResult.VmaxVariableLoadSets;
                    Vmax = reactionResult.Vmax;
                }
                if (Vmin > reactionResult.Vmin)
                {
                    VminLoadCaseFactors = reactionResult.VminLoadCaseFactors;
                    vminPermanentLoadSets = reactionResult.VminPermanentLoadSets;
                    vminVariableLoadSets = reactionResult.VminVariableLoadSets;
                    Vmin = reactionResult.Vmin;
                }
                if (Mmax < reactionResult.Mmax)
                {
                    MmaxLoadCaseFactors = reactionResult.MmaxLoadCaseFactors;
                    mmaxPermanentLoadSets = reactionResult.MmaxPermanentLoadSets;
                    mmaxVariableLoadSets = reactionResult.MmaxVariableLoadSets;
                    Mmax = reactionResult.Mmax;
                }
                if (Mmin > reactionResult.Mmin)
                {
                    MminLoadCaseFactors = reactionResult.MminLoadCaseFactors;
                    mminPermanentLoadSets = reactionResult.MminPermanentLoadSets;
                    mminVariableLoadSets = reactionResult.MminVariableLoadSets;
                    Mmin = reactionResult.Mmin;
                }
            }

            return new ReactionResult(support, vmaxPermanentLoadSets, vminPermanentLoadSets, vmaxVariableLoadSets, vminVariableLoadSets, mmaxPermanentLoadSets, mminPermanentLoadSets, mmaxVariableLoadSets, mminVariableLoadSets, VmaxLoadCaseFactors, VminLoadCaseFactors, MmaxLoadCaseFactors, MminLoadCaseFactors);
        }
    }
}
