/*
 * Holds the support reactions of one result as force (V) and torque (M) envelopes. Each envelope
 * has a max side and a min side, split into permanent and variable contributions keyed by LoadSet.
 * Every load set points to a load case through ParentLoadCaseId, and a per-envelope dictionary
 * maps that id to a factor. The constructor multiplies each contribution by its factor, sums the
 * results in SI units and adds permanent to variable, so all totals are fixed at construction.
 * Empty and FromLoadCase are shortcuts for a result with no contributions and for a single
 * unfactored load case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.StructuralAnalysis;
using ReactiveUI;
using UnitsNet;
using BeamEC2.Utilities.Extensions;

namespace BeamEC2.Core.Result
{
    public class ReactionResult
    {
        /// <summary>
        /// With every load-set dictionary empty, no Sum in the constructor ever reads the null
        /// factor dictionaries and each sum yields zero, so all totals are zero newtons or zero
        /// newton metres.
        /// </summary>
        public static ReactionResult Empty(Support sup)
        {
            return new ReactionResult(
                sup,
                new Dictionary<LoadSet, Force>(),
                new Dictionary<LoadSet, Force>(),
                new Dictionary<LoadSet, Force>(),
                new Dictionary<LoadSet, Force>(),
                new Dictionary<LoadSet, Torque>(),
                new Dictionary<LoadSet, Torque>(),
                new Dictionary<LoadSet, Torque>(),
                new Dictionary<LoadSet, Torque>(),
                null, null, null, null)
                ;
        }

        /// <summary>
        /// Gives the one load case a factor of 1 in all four factor dictionaries, so the totals are
        /// plain sums of the given values; any load set whose ParentLoadCaseId is not loadCase.Id
        /// makes the constructor throw KeyNotFoundException.
        /// </summary>
        public static ReactionResult FromLoadCase(
            LoadCase loadCase,
            Support sup,
            Dictionary<LoadSet, Force> vMaxPermanentLoadSets,
            Dictionary<LoadSet, Force> vMinPermanentLoadSets,
            Dictionary<LoadSet, Force> vMaxVariableLoadSets,
            Dictionary<LoadSet, Force> vMinVariableLoadSets,
            Dictionary<LoadSet, Torque> mMaxPermanentLoadSets,
            Dictionary<LoadSet, Torque> mMinPermanentLoadSets,
            Dictionary<LoadSet, Torque> mMaxVariableLoadSets,
            Dictionary<LoadSet, Torque> mMinVariableLoadSets)
        {
            return new ReactionResult(
                sup,
                vMaxPermanentLoadSets,
                vMinPermanentLoadSets,
                vMaxVariableLoadSets,
                vMinVariableLoadSets,
                mMaxPermanentLoadSets,
                mMinPermanentLoadSets,
                mMaxVariableLoadSets,
                mMinVariableLoadSets,
                new Dictionary<Guid, double>() { { loadCase.Id, 1 } },
                new Dictionary<Guid, double>() { { loadCase.Id, 1 } },
                new Dictionary<Guid, double>() { { loadCase.Id, 1 } },
                new Dictionary<Guid, double>() { { loadCase.Id, 1 } });
        }

        public ReactionResult(Support support,
            Dictionary<LoadSet, Force> vMaxPermanentLoadSets,
            Dictionary<LoadSet, Force> vMinPermanentLoadSets,
            Dictionary<LoadSet, Force> vMaxVariableLoadSets,
            Dictionary<LoadSet, Force> vMinVariableLoadSets,
            Dictionary<LoadSet, Torque> mMaxPermanentLoadSets,
            Dictionary<LoadSet, Torque> mMinPermanentLoadSets,
            Dictionary<LoadSet, Torque> mMaxVariableLoadSets,
            Dictionary<LoadSet, Torque> mMinVariableLoadSets,
            Dictionary<Guid, double> vMaxLoadCaseFactors,
            Dictionary<Guid, double> vMinLoadCaseFactors,
            Dictionary<Guid, double> mMaxLoadCaseFactors,
            Dictionary<Guid, double> mMinLoadCaseFactors)
        {
            // The dictionaries are kept as references to the caller's instances; changing them
            // later does not update the totals, which are computed only in this constructor.
            Support = support;

            VmaxPermanentLoadSets = vMaxPermanentLoadSets;
            VminPermanentLoadSets = vMinPermanentLoadSets;

            VmaxVariableLoadSets = vMaxVariableLoadSets;
            VminVariableLoadSets = vMinVariableLoadSets;

            MmaxPermanentLoadSets = mMaxPermanentLoadSets;
            MminPermanentLoadSets = mMinPermanentLoadSets;

            MmaxVariableLoadSets = mMaxVariableLoadSets;
            MminVariableLoadSets = mMinVariableLoadSets;

            VminLoadCaseFactors = vMinLoadCaseFactors;
            VmaxLoadCaseFactors = vMaxLoadCaseFactors;

            MminLoadCaseFactors = mMinLoadCaseFactors;
            MmaxLoadCaseFactors = mMaxLoadCaseFactors;

            // Each entry contributes its factor times its value, with the factor looked up by the
            // load set's parent case. For example, a 10 kN set in a case with factor 1.35 plus a 5
            // kN set in a case with factor 1.5 gives 13.5 + 7.5 = 21 kN. A case id missing from
            // the factor dictionary throws KeyNotFoundException.
            VmaxPermanent = vMaxPermanentLoadSets
                .Sum(kvp => vMaxLoadCaseFactors[kvp.Key.ParentLoadCaseId] * kvp.Value.Newtons).Newtons();
            VminPermanent = vMinPermanentLoadSets
                .Sum(kvp => vMinLoadCaseFactors[kvp.Key.ParentLoadCaseId] * kvp.Value.Newtons).Newtons();

            // Torques are summed the same way in newton metres, but with the moment factor
            // dictionaries rather than the force ones, so V and M can carry different factors for
            // the same load case.
            MmaxPermanent = mMaxPermanentLoadSets
                .Sum(kvp => mMaxLoadCaseFactors[kvp.Key.ParentLoadCaseId] * kvp.Value.NewtonMeters).NewtonMeters();
            MminPermanent = mMinPermanentLoadSets
                .Sum(kvp => mMinLoadCaseFactors[kvp.Key.ParentLoadCaseId] * kvp.Value.NewtonMeters).NewtonMeters();

            VmaxVariable = vMaxVariableLoadSets
                .Sum(kvp => vMaxLoadCaseFactors[kvp.Key.ParentLoadCaseId] * kvp.Value.Newtons).Newtons();
            VminVariable = vMinVariableLoadSets
                .Sum(kvp => vMinLoadCaseFactors[kvp.Key.ParentLoadCaseId] * kvp.Value.Newtons).Newtons();

            MmaxVariable = mMaxVariableLoadSets
                .Sum(kvp => mMaxLoadCaseFactors[kvp.Key.ParentLoadCaseId] * kvp.Value.NewtonMeters).NewtonMeters();
            MminVariable = mMinVariableLoadSets
                .Sum(kvp => mMinLoadCaseFactors[kvp.Key.ParentLoadCaseId] * kvp.Value.NewtonMeters).NewtonMeters();

            // Each max and min total is the sum of its own permanent and variable parts; nothing
            // here compares or swaps them, so Vmin is the smaller value only if the inputs make it
            // so.
            Vmax = VmaxPermanent + VmaxVariable;
            Vmin = VminPermanent + VminVariable;

            Mmax = MmaxPermanent + MmaxVariable;
            Mmin = MminPermanent + MminVariable;
        }

        public Support Support { get; }

        public Force Vmax { get; }

        public Force Vmin { get; }

        public Torque Mmax { get; }

        public Torque Mmin { get; }

        public Force VmaxPermanent { get; }

        public Force VminPermanent { get; }

        public Force VmaxVariable { get; }

        public Force VminVariable { get; }

        public Torque MmaxPermanent { get; }

        public Torque MminPermanent { get; }

        public Torque MmaxVariable { get; }

        public Torque MminVariable { get; }

        /// <summary>
        /// Vertical Reaction Max LoadSets
        /// </summary>
        public Dictionary<LoadSet, Force> VmaxPermanentLoadSets { get; }

        /// <summary>
        /// Vertical Reaction Min LoadSets
        /// </summary>
        public Dictionary<LoadSet, Force> VminPermanentLoadSets { get; }

        /// <summary>
        /// Unfactored per-load-set contributions; their factored sum is VmaxVariable.
        /// </summary>
        public Dictionary<LoadSet, Force> VmaxVariableLoadSets { get; }

        public Dictionary<LoadSet, Force> VminVariableLoadSets { get; }

        public Dictionary<LoadSet, Torque> MmaxPermanentLoadSets { get; }

        public Dictionary<LoadSet, Torque> MminPermanentLoadSets { get; }

        public Dictionary<LoadSet, Torque> MmaxVariableLoadSets { get; }

        public Dictionary<LoadSet, Torque> MminVariableLoadSets { get; }

        /// <summary>
        /// Keyed by load case Id; null when the result is built through Empty.
        /// </summary>
        public Dictionary<Guid, double> VminLoadCaseFactors { get; }

        public Dictionary<Guid, double> VmaxLoadCaseFactors { get; }

        public Dictionary<Guid, double> MminLoadCaseFactors { get; }

        public Dictionary<Guid, double> MmaxLoadCaseFactors { get; }

        public override string ToString()
        {
            // Shows only the combined totals, each formatted by its UnitsNet quantity.
            return $"RV: ({Vmax},{Vmin}) RM: ({Mmax},{Mmin})";
        }
    }
}
