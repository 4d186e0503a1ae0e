/*
 * Holds the results of a serviceability deflection run, keyed by XKey: reinforcement calculations
 * for the upper and lower edges, and the moment, rotation and deflection extremes. A run that
 * produced nothing is instead represented by Failed, which carries only a reason. The dictionaries
 * are read through properties and set only by the constructors.
 */
using System.Collections.Generic;
using UnitsNet;
using BeamEC2.Model.CodeCheck;
using BeamEC2.Utilities;

namespace BeamEC2.Model.Calculators.SLS
{
    /// <summary>
    /// Each entry pairs a maximum with a minimum for moment, rotation and deflection at one key.
    /// </summary>
    public readonly record struct DeflectionResult(Torque M_max, Torque M_min, Angle thetamax, Angle thetamin, Length ymax, Length ymin) { }

    /// <summary>
    /// Record equality compares these dictionary fields by reference, so two instances with equal
    /// contents but different dictionaries are unequal.
    /// </summary>
    public record DeflectionData
    {
        private readonly IDictionary<XKey, LongReinfCalc> _calcUpperEdge;
        private readonly IDictionary<XKey, LongReinfCalc> _calcLowerEdge;
        private readonly IDictionary<XKey, DeflectionResult> _deflectionResults;
        private readonly string _failureReason;

        /// <summary>
        /// Starts with empty dictionaries so that a failed instance built through Failed still
        /// exposes usable, empty collections. FailureReason stays null.
        /// </summary>
        public DeflectionData()
        {
            _calcUpperEdge = new Dictionary<XKey, LongReinfCalc>();
            _calcLowerEdge = new Dictionary<XKey, LongReinfCalc>();
            _deflectionResults = new Dictionary<XKey, DeflectionResult>();
        }

        /// <summary>
        /// Stores the given dictionaries without copying them. FailureReason stays null, unlike
        /// instances made by Failed.
        /// </summary>
        public DeflectionData(IDictionary<XKey, LongReinfCalc> calcUpperEdge, IDictionary<XKey, LongReinfCalc> calcLowerEdge, IDictionary<XKey, DeflectionResult> deflectionResults)
        {
            _calcUpperEdge = calcUpperEdge;
            _calcLowerEdge = calcLowerEdge;
            _deflectionResults = deflectionResults;
        }

        /// <summary>
        /// Returns the stored instance itself, so changes made by a caller are visible to every
        /// holder of this object.
        /// </summary>
        public IDictionary<XKey, LongReinfCalc> CalcUpperEdge => _calcUpperEdge;
        public IDictionary<XKey, LongReinfCalc> CalcLowerEdge => _calcLowerEdge;
        public IDictionary<XKey, DeflectionResult> DeflectionResults => _deflectionResults;
        
        /// <summary>
        /// The private init accessor lets only an object initializer inside this type, as in
        /// Failed, set the reason.
        /// </summary>
        public string FailureReason { get => _failureReason; private init => _failureReason = value; }

        public static DeflectionData Failed(string reason) => new DeflectionData
        {
            FailureReason = reason
        };
    }
}
