/*
 * Mutable structs group the inputs and outputs of an edge check: section forces for ULS, SLS and
 * accidental situations, rectangle dimensions, edge reinforcement, and one output per edge. Unset
 * fields keep their default zero values.
 */
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Utilities.Helpers;
using Serilog.Events;
using UnitsNet;

namespace BeamEC2.Model.CodeCheck
{
    public struct SectionForces
    {
        public Torque My;
        public Torque Mz;
        public Force N;
        public Force Vy;
        public Force Vz;
    }

    public struct SectionGeometry
    {
        public Length H;
        public Length B;
    }

    public struct EdgeReinforcement
    {
        /// <summary>
        /// Nothing here ties As to NumberOfBars and Diameter, so each must be filled in
        /// consistently by the caller.
        /// </summary>
        public Area As;
        public int NumberOfBars;
        public Length Diameter;
    }

    public struct EdgeCalculationInput
    {
        public SectionGeometry SectionGeometry;
        public EdgeReinforcement SectionReinforcement;
        public SectionForces SectionForces_ULS;
        public SectionForces SectionForces_SLS;
        public SectionForces SectionForces_ACC;
    }

    public struct CalculatedSection
    {
        public EdgeCalculationOutput Output_UpperEdge;
        public EdgeCalculationOutput Output_LowerEdge;
    }
}
