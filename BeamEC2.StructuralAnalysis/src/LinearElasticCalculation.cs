/*
 * Builds a direct-stiffness model of a continuous beam made of consecutive two-node elements, each
 * node carrying a vertical and a rotational degree of freedom with optional springs. The
 * constructor checks continuity, classifies the beam as statically determinate or not, and
 * assembles the global stiffness matrix. It keeps only the rows and columns of free DOFs and
 * rejects unstable or singular systems. Solve then takes a LoadSet: loads inside elements become
 * fixed-end forces, loads at nodes become joint loads, the reduced system gives free
 * displacements, and each element's end forces are recovered from its stiffness and those
 * displacements. No per-load state is stored, so one instance can solve many load sets.
 */
using BeamEC2.StructuralAnalysis.Interfaces;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.StructuralAnalysis;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.StructuralAnalysis
{
    public class LinearElasticCalculation
    {
        /// <summary>
        /// Built by the private constructor, so its element list is null; Solve therefore returns
        /// EmptyLoadSetCalculation.Instance, and IsStaticallyDeterminate stays false.
        /// </summary>
        public static LinearElasticCalculation Empty { get; } = new LinearElasticCalculation();

        /// <summary>
        /// Holds the elements after the optional midspan split; assembly and Solve both work on
        /// this list, not on the constructor argument.
        /// </summary>
        private readonly List<Element> _elements;
        /// <summary>
        /// Holds the stiffness rows and columns of free DOFs only, in the enumeration order of
        /// _freeDegreesOfFreedoms; Solve builds its load vectors in that same order, so the two
        /// line up.
        /// </summary>
        private readonly Matrix<double> _reducedStiffnessMatrix;
        private readonly HashSet<IDegreeOfFreedom> _freeDegreesOfFreedoms;
        /// <summary>
        /// Holds one entry per distinct node DOF, vertical then rotational, node by node from left
        /// to right; positions in this list index the global stiffness matrix.
        /// </summary>
        private readonly List<IDegreeOfFreedom> _degreesOfFreedoms;

        /// <summary>
        /// Set once in the constructor: true when restrained DOFs plus non-zero springs equal 2
        /// plus the number of hinged right ends.
        /// </summary>
        public bool IsStaticallyDeterminate { get; }

        private LinearElasticCalculation() { }

        public LinearElasticCalculation(List<Element> elements)
        {
            // An empty list throws ArgumentException, so every instance built here has at least
            // one element.
            if (!elements.Any())
            {                
                throw new ArgumentException();
            }

            //Check elements are continous (Start node of n-th element is equal to end node of (n-1)-th element for ith=1,...,Count))
            for (int i = 1; i < elements.Count; i++)
            {
                if (elements[i].LeftNode != elements[i - 1].RightNode)
                {
                    throw new ArgumentException();
                }
            }

            var numberOfDegreesOfFreedom = elements.SelectMany(elem => elem.DegreesOfFreedom).Distinct().Count();
            var numberOfDegreesOfFreedomToSolvePerElements = elements.SelectMany(elem => elem.FreeDegreesOfFreedom).Distinct().Count();
            // Nodes are gathered as each element's left node plus the last right node, so every
            // node is counted once; a spring counts only when its stiffness is not almost zero.
            var numberOfSpringsToSolvePerNodes = elements.Select(elem => elem.LeftNode).Append(elements.Last().RightNode).Where(node => !node.VerticalDof.SpringStiffness.Value.AlmostEqual(0)).Count();
            var numberOfRotationalSpringsToSolvePerNodes = elements.Select(elem => elem.LeftNode).Append(elements.Last().RightNode).Where(node => !node.RotationalDof.RotationalStiffness.Value.AlmostEqual(0)).Count();
            // Example: 4 distinct DOFs, 2 of them free and no springs, give 4 - 2 + 0 + 0 = 2.
            var degreesOfFreedomLeftToSolve = numberOfDegreesOfFreedom - numberOfDegreesOfFreedomToSolvePerElements + numberOfSpringsToSolvePerNodes + numberOfRotationalSpringsToSolvePerNodes; //Number of unsolved degrees of freedom = resctrained degrees of freedom by supports/simple connections of element ends = degrees of freedom of the whole system - degrees of freedom of the elements + number of vertical springs + number of rotational springs.

            // Add fictive node if there is no degree of freedom restrained by supports (hinged/roller/sliding support or fixed end of element) or loaded by distributed load or point load in intermediate point.
            if (numberOfDegreesOfFreedomToSolvePerElements == 0)
            {
                // The split gives the reduced matrix at least one free row, where it would
                // otherwise be 0x0; AddFictiveNodeInFirstElementMidSpan accepts exactly one
                // element and throws ArgumentException for more.
                elements = AddFictiveNodeInFirstElementMidSpan(elements);
            }

            _elements = elements;
            // Gathered from nodes rather than elements, so the order follows the beam from left to
            // right with two entries per node.
            _degreesOfFreedoms = elements.Select(elem => elem.LeftNode).Append(elements.Last().RightNode).SelectMany(node => new IDegreeOfFreedom[] { node.VerticalDof, node.RotationalDof }).Distinct().ToList();
            _freeDegreesOfFreedoms = _degreesOfFreedoms.Where(dof => dof.IsFree).ToHashSet();

            // Every DOF an element refers to must be in the node-derived list, otherwise IndexOf
            // during assembly would return -1.
            if (elements.Any(elem => elem.DegreesOfFreedom.Any(dof => !_degreesOfFreedoms.Contains(dof))))
            {
                throw new ArgumentException("Mismatch in element degrees of freedom.");
            }

            var globalStiffnessMatrix = AssembleGlobalStiffnessMatrix(elements);
            _reducedStiffnessMatrix = AssembleReducedStiffnessMatrix(globalStiffnessMatrix);

            var numberOfRestrainedDegreesOfFreedom = degreesOfFreedomLeftToSolve;  //Number of unsolved degrees of freedom = resctrained degrees of freedom by supports/simple connections of element ends.
            // A right end counts as hinged when its rigidity ratio is within 1e-3 of zero; e.g.
            // two elements with ratios 0 and 1 at their right ends give 2 + 1 = 3.
            var numberOfInstabilities = 2 + elements.Count(x => x.RightEndConnectionRigidityRatio.AlmostEqual(0, 1e-3)); //External statical and kinematical indeterminacy (2 supports and hinge/roller/sliding connection represent load-bearings and does not affect static indeterminacy)
            IsStaticallyDeterminate = numberOfRestrainedDegreesOfFreedom == numberOfInstabilities;

            // Runs before the determinant test, so too few restraints report this message rather
            // than the singular-matrix one.
            if (numberOfRestrainedDegreesOfFreedom < numberOfInstabilities)
            {
                throw new SingularStiffnessMatrixException("The beam is unstable! Try restraining the beam with additional supports.");
            }

            // Even with enough restraints the reduced matrix can be singular; a determinant within
            // an absolute 1e-3 of zero, or NaN, is rejected.
            var det = _reducedStiffnessMatrix.Determinant();

            if (det.AlmostEqual(0, 1e-3) || double.IsNaN(det))
            {
                throw new SingularStiffnessMatrixException("The stiffness matrix was singular! Try restraining the beam with additional supports.");
            }
        }

        /// <summary>
        /// Splits a single element into two halves joined rigidly by a new free node with no springs.
        /// End restraints, springs and end connection ratios are copied to the outer ends, and the
        /// DOF indices are renumbered from 0 to 5.
        /// </summary>
        private static List<Element> AddFictiveNodeInFirstElementMidSpan(IReadOnlyCollection<Element> elements)
        {
            if (elements == null || !elements.Any() || elements.Count > 1)
            {
                throw new ArgumentException("Elements collection cannot be null or empty.");
            }

            var element = elements.Single();

            // One counter runs across the three nodes, so indices follow node order, the same
            // order the constructor later uses for _degreesOfFreedoms.
            int index = 0;
            var node0 = new Node(element.LeftNode.X, new TranslationalDegreeOfFreedom(index++, element.LeftNode.VerticalDof.IsFree, element.LeftNode.VerticalDof.SpringStiffness), new RotationalDegreeOfFreedom(index++, element.LeftNode.RotationalDof.IsFree, element.LeftNode.RotationalDof.RotationalStiffness));
            // The node is placed at the element midpoint, LeftNode.X + Length / 2.
            var node1 = new Node(element.LeftNode.X + 0.5 * element.Length, new TranslationalDegreeOfFreedom(index++, true, ForcePerLength.Zero), new RotationalDegreeOfFreedom(index++, true, RotationalStiffness.Zero));
            var node2 = new Node(element.RightNode.X, new TranslationalDegreeOfFreedom(index++, element.RightNode.VerticalDof.IsFree, element.RightNode.VerticalDof.SpringStiffness), new RotationalDegreeOfFreedom(index++, element.RightNode.RotationalDof.IsFree, element.RightNode.RotationalDof.RotationalStiffness));
            // Inner ends get ratio 1.0 so the halves join rigidly at node1; e.g. an element from 0
            // m to 6 m becomes halves 0 to 3 m and 3 to 6 m.
            return new List<Element> { new(node0, node1, element.EI, element.LeftEndConnectionRigidityRatio, 1.0), new(node1, node2, element.EI, 1.0, element.RightEndConnectionRigidityRatio) }.Concat(elements.Skip(1)).ToList();
        }

        /// <summary>
        /// Element terms are placed by each DOF's position in _degreesOfFreedoms, spring terms by
        /// its Index, so both placements match only while every Index equals that position.
        /// </summary>
        private Matrix<double> AssembleGlobalStiffnessMatrix(IEnumerable<Element> elements)
        {
            var globalStiffnessMatrix = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.Create(_degreesOfFreedoms.Count, _degreesOfFreedoms.Count, 0);

            //Assemble stiffness of element into overall load bearing system
            foreach (var elem in elements)
            {
                var stiffnessMatrix = elem.MemberStiffnessMatrix;

                for (int i = 0; i < stiffnessMatrix.RowCount; i++)
                {
                    // Reads only the upper triangle of each element matrix (j from i); the mirror
                    // step below fills the other half, so the element matrix is taken as
                    // symmetric.
                    for (int j = i; j < stiffnessMatrix.ColumnCount; j++)
                    {
                        //Global indeces for i-th and -th degree of freedoom
                        var globalDofRowIdx = _degreesOfFreedoms.IndexOf(elem.DegreesOfFreedom[i]);
                        var globalDofColumnIdx = _degreesOfFreedoms.IndexOf(elem.DegreesOfFreedom[j]);

                        //Linear combination into global stiffness matrix. 
                        globalStiffnessMatrix[globalDofRowIdx, globalDofColumnIdx] += stiffnessMatrix[i, j];

                        //Equivalent linear combination for lower triangular element of the stiffness matrix due to its symetry.
                        if (globalDofRowIdx != globalDofColumnIdx)
                        {
                            // Skipped on the diagonal so that diagonal terms are added once.
                            globalStiffnessMatrix[globalDofColumnIdx, globalDofRowIdx] += stiffnessMatrix[i, j];
                        }
                    }
                }
            }

            //Add stiffnesses of vertical and rotational springs
            foreach (var dof in _degreesOfFreedoms)
            {
                // Springs add to the diagonal only, vertical ones in N/m and rotational ones in
                // N·m/rad; zero stiffness leaves the entry unchanged.
                if (dof is TranslationalDegreeOfFreedom t)
                {
                    globalStiffnessMatrix[dof.Index, dof.Index] += t.SpringStiffness.NewtonsPerMeter;
                }

                if (dof is RotationalDegreeOfFreedom r)
                {
                    globalStiffnessMatrix[dof.Index, dof.Index] += r.RotationalStiffness.NewtonMetersPerRadian;
                }
            }

            return globalStiffnessMatrix;
        }

        private Matrix<double> AssembleReducedStiffnessMatrix(Matrix<double> globalStiffnessMatrix)
        {
            var fullStiffnessMatrix = globalStiffnessMatrix;
            var reducedStiffnessMatrix = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.Create(_freeDegreesOfFreedoms.Count, _freeDegreesOfFreedoms.Count, 0);

            for (int row = 0; row < reducedStiffnessMatrix.RowCount; row++)
            {
                for (int column = 0; column < reducedStiffnessMatrix.ColumnCount; column++)
                {
                    // Row r is the r-th free DOF in set order; e.g. free DOFs with Index 1 and 3
                    // give a 2x2 matrix of global entries [1,1], [1,3], [3,1], [3,3].
                    var rowDofIndex = _freeDegreesOfFreedoms.ElementAt(row).Index;
                    var columnDofIndex = _freeDegreesOfFreedoms.ElementAt(column).Index;
                    reducedStiffnessMatrix[row, column] = fullStiffnessMatrix[rowDofIndex, columnDofIndex];
                }
            }

            return reducedStiffnessMatrix;
        }

        public ILoadSetCalculation Solve(LoadSet loadSet)
        {
            // If there are no elements, there are no load effect analysis returned.
            if (_elements == null || !_elements.Any())
            {
                // Only the Empty instance reaches this, because the public constructor rejects an
                // empty list.
                return EmptyLoadSetCalculation.Instance;
            }

            // Loads strictly inside an element are assigned to that element; loads exactly at a
            // node go to the joint load vector instead.
            var elementsWithLoads = CreateElementsWithLoads(loadSet);

            var jointLoadVector = AssembleJointLoadVector(loadSet);
            var globalFixedJointForceVector = AssembleGlobalFixedJointForceVector(elementsWithLoads);

            //Check if results are numeric
            if (globalFixedJointForceVector.Any(x => !x.IsNumeric()))
            {
                throw new ArgumentException("Error in Global Fixed Joint Force Vector.");
            }

            // Free DOF indices are listed in the same set order used to build the reduced matrix,
            // so the load entries match the rows of K11.
            var globalJointDisplacementVector = SolveJointDisplacementsVector(_freeDegreesOfFreedoms.Select(dof => dof.Index).ToList(), jointLoadVector, globalFixedJointForceVector);

            //Check if results are numeric
            if (globalJointDisplacementVector.Any(x => !x.IsNumeric()))
            {
                throw new ArgumentException("Error in Global Joint Displacement Vector.");
            }

            // ToList runs the lazy iterator, so every element is solved before the result is
            // built.
            var results = SolveLocalJointForceVectorForEachElement(elementsWithLoads, globalJointDisplacementVector).ToList();
            return new LoadSetCalculation(results, jointLoadVector);
        }

        private List<ElementWithLoads> CreateElementsWithLoads(LoadSet loadSet)
        {
            var elementWithLoadsList = new List<ElementWithLoads>();

            foreach (var elem in _elements)
            {
                var elementPointForceLoads = new List<(Force p, Length x_local)>();

                foreach (var load in loadSet.PointLoads)
                {
                    // IsWithinExclusive leaves out loads at node positions;
                    // AssembleJointLoadVector picks those up by matching X.
                    if (load.X_Global.IsWithinExclusive(elem.LeftNode.X, elem.RightNode.X))
                    {
                        var p = load.Amplitude;
                        var x_local = load.X_Global - elem.LeftNode.X;
                        elementPointForceLoads.Add((p, x_local));
                    }
                }

                var elementPointMomentLoads = new List<(Torque m, Length x_local)>();

                foreach (var moment in loadSet.PointMoments)
                {
                    if (moment.X_Global.IsWithinExclusive(elem.LeftNode.X, elem.RightNode.X))
                    {
                        var m = moment.Amplitude;
                        var x_local = moment.X_Global - elem.LeftNode.X;
                        elementPointMomentLoads.Add((m, x_local));
                    }
                }

                var elementDistributedForceLoads = new List<(ForcePerLength q0, ForcePerLength q1, Length x0_local, Length x1_local)>();

                foreach (var q in loadSet.UniformLoads)
                {
                    var x0_global = q.X0_Global;
                    var x1_global = q.X1_Global;

                    // A load that lies outside the element, or only touches one of its ends, is
                    // skipped.
                    if (x1_global <= elem.LeftNode.X || x0_global >= elem.RightNode.X)
                    {
                        continue;
                    }
                    // Clipped to the element: e.g. a load from 1 m to 7 m on an element spanning 2
                    // m to 6 m gives local 0 m to 4 m.
                    var x0_local = UnitMath.Max(Length.Zero, x0_global - elem.LeftNode.X);
                    var x1_local = UnitMath.Min(elem.Length, x1_global - elem.LeftNode.X);
                    var q0 = q.Amplitude;
                    // Both ends take the same amplitude, so a uniform load is passed on as a
                    // trapezoid with equal ends.
                    var q1 = q.Amplitude;
                    elementDistributedForceLoads.Add((q0, q1, x0_local, x1_local));
                }

                foreach (var q in loadSet.TrapezoidalLoads)
                {
                    var x0_global = q.X0_Global;
                    var x1_global = q.X1_Global;

                    if (x1_global <= elem.LeftNode.X || x0_global >= elem.RightNode.X)
                    {
                        continue;
                    }

                    var x0_local = UnitMath.Max(Length.Zero, x0_global - elem.LeftNode.X);
                    var x1_local = UnitMath.Min(elem.Length, x1_global - elem.LeftNode.X);
                    var q0 = q.AmplitudeQ0;

                    // When the load starts left of the element, q0 becomes the value LinInterp
                    // gives at the element's left node X from the load's full extent and end
                    // amplitudes.
                    if (x0_global < elem.LeftNode.X)
                    {
                        q0 = DoubleMixins.LinInterp(elem.LeftNode.X.Meters, x0_global.Meters, x1_global.Meters, q.AmplitudeQ0.NewtonsPerMeter, q.AmplitudeQ1.NewtonsPerMeter).NewtonsPerMeter();
                    }

                    var q1 = q.AmplitudeQ1;

                    // Same for the right end: q1 is taken at the element's right node X when the
                    // load runs past it.
                    if (x1_global > elem.RightNode.X)
                    {
                        q1 = DoubleMixins.LinInterp(elem.RightNode.X.Meters, x0_global.Meters, x1_global.Meters, q.AmplitudeQ0.NewtonsPerMeter, q.AmplitudeQ1.NewtonsPerMeter).NewtonsPerMeter();
                    }

                    elementDistributedForceLoads.Add((q0, q1, x0_local, x1_local));
                }
                // Every element gets an entry, even one with no loads.
                elementWithLoadsList.Add(new ElementWithLoads(elem, elementPointForceLoads, elementPointMomentLoads, elementDistributedForceLoads));
            }

            return elementWithLoadsList;
        }

        private Vector<double> AssembleJointLoadVector(LoadSet loadSet)
        {
            // Sized two entries per node, with elements + 1 nodes, and indexed by DOF Index.
            var jointLoadVector = MathNet.Numerics.LinearAlgebra.Double.DenseVector.Create((_elements.Count + 1) * 2, 0);

            // Nodes are keyed by XKey of their X so that a load's X_Global can find a node;
            // Dictionary.Add throws ArgumentException if two nodes give equal keys.
            var nodes = new Dictionary<XKey, Node?>()
            {
                { new XKey(_elements.First().LeftNode.X), _elements.First().LeftNode }
            };

            foreach (var elem in _elements)
            {
                nodes.Add(new XKey(elem.RightNode.X), elem.RightNode);
            }

            foreach (var load in loadSet.PointLoads)
            {
                if (nodes.TryGetValue(new XKey(load.X_Global), out Node? node))
                {
                    // Amplitude is negated, so a positive point load becomes a negative vertical
                    // joint load, e.g. 10 kN gives -10000 N; moments below keep their sign.
                    jointLoadVector[node.VerticalDof.Index] += -load.Amplitude.Newtons;
                }
            }

            foreach (var moment in loadSet.PointMoments)
            {
                if (nodes.TryGetValue(new XKey(moment.X_Global), out Node? node))
                {
                    jointLoadVector[node.RotationalDof.Index] += moment.Amplitude.NewtonMeters;
                }
            }

            return jointLoadVector;
        }

        private Vector<double> AssembleGlobalFixedJointForceVector(IEnumerable<ElementWithLoads> elementsWithLoads)
        {
            var globalFixedJointForceVector = MathNet.Numerics.LinearAlgebra.Double.DenseVector.Create((_elements.Count + 1) * 2, 0);

            foreach (var e in elementsWithLoads)
            {
                var dofs = e.Element.DegreesOfFreedom;
                var fixedForceVector = e.FixedEndForceVector;

                for (int i = 0; i < fixedForceVector.Count; i++)
                {
                    // Each element adds its fixed-end forces at its DOFs' Index, so a node shared
                    // by two elements receives the sum.
                    globalFixedJointForceVector[dofs[i].Index] += fixedForceVector[i];
                }
            }

            return globalFixedJointForceVector;
        }

        private Vector<double> SolveJointDisplacementsVector(IList<int> freeDofs, Vector<double> jointLoadVector, Vector<double> globalFixedJointForceVector)
        {
            var P = jointLoadVector;
            var Pf = globalFixedJointForceVector;
            var K11 = _reducedStiffnessMatrix;
            // P1 and Pf1 take the free entries in freeDofs order, matching the rows of K11.
            var P1 = MathNet.Numerics.LinearAlgebra.Double.DenseVector.Create(freeDofs.Count, i => P[freeDofs[i]]);
            var Pf1 = MathNet.Numerics.LinearAlgebra.Double.DenseVector.Create(freeDofs.Count, i => Pf[freeDofs[i]]);

            // Solves K11·D1 = P1 - Pf1: joint loads minus the forces that would act if the free
            // DOFs were held fixed.
            var D1 = K11.Solve(P1 - Pf1);

            // Restrained DOFs stay zero; only the free entries are filled from D1.
            var D = MathNet.Numerics.LinearAlgebra.Double.DenseVector.Create(P.Count, 0);
            for (int i = 0; i < D1.Count; i++)
            {
                D[freeDofs[i]] = D1[i];
            }

            return D;
        }

        private IEnumerable<ElementWithResults> SolveLocalJointForceVectorForEachElement(IEnumerable<ElementWithLoads> elementsWithLoads, Vector<double> globalJointDisplacementVector)
        {
            if (globalJointDisplacementVector.Any(elem => !elem.IsNumeric()))
            {
                throw new ArgumentException("Error in Global Joint Displacement Vector.");
            }

            var D = globalJointDisplacementVector;

            foreach (var elementWithLoads in elementsWithLoads)
            {
                var dofs = elementWithLoads.Element.DegreesOfFreedom;
                var fixedForceVector = elementWithLoads.FixedEndForceVector;
                var Ki = elementWithLoads.Element.MemberStiffnessMatrix;
                // Reads the element's four end displacements by DOF Index from the full vector.
                var Di = MathNet.Numerics.LinearAlgebra.Double.DenseVector.Create(4, i => D[dofs[i].Index]);

                // End forces are stiffness times end displacements plus fixed-end forces, the same
                // superposition used to build the load side.
                var localJointForceVector = Ki * Di + fixedForceVector;

                // Yielded lazily; Solve materialises the sequence.
                yield return new ElementWithResults(elementWithLoads, localJointForceVector, Di);
            }
        }
    }
}
