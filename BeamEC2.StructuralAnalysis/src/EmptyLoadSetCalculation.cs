/*
 * Provides a load-set calculation whose every query returns zero, for use where a load set
 * contributes nothing. One shared instance is created on first access to Instance, and the private
 * constructor prevents other instances.
 */
using System;
using UnitsNet;
using MathNet.Numerics;
using BeamEC2.Utilities;
using BeamEC2.StructuralAnalysis.Interfaces;

namespace BeamEC2.StructuralAnalysis
{
    public class EmptyLoadSetCalculation : ILoadSetCalculation
    {
        public static EmptyLoadSetCalculation Instance => lazy.Value;
        // Restrict the constructor to prevent external instantiation
        private EmptyLoadSetCalculation() { }
        

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe creation, so concurrent first reads of Instance
        /// receive the same object.
        /// </summary>
        private static readonly Lazy<EmptyLoadSetCalculation> lazy = new Lazy<EmptyLoadSetCalculation>(() => new EmptyLoadSetCalculation());
        public Force GetShearForce(XKey xGlobal)
        {
            return Force.Zero;
        }

        public Torque GetMoment(XKey xGlobal)
        {
            return Torque.Zero;
        }
    
        public Angle GetInclination(XKey xGlobal)
        {
            return Angle.Zero;
        }

        public Length GetDeflection(XKey xGlobal)
        {
            return Length.Zero;
        }
        public Force GetReactionForce(Node node)
        {
            return Force.Zero;
        }
        public Torque GetReactionMoment(Node node)
        {
            return Torque.Zero;
        }
    }
}
