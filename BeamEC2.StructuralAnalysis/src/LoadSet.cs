/*
 * Holds the loads of one load case, sorted by interface into point loads, point moments, uniform
 * loads and trapezoidal loads, which LinearElasticCalculation.Solve reads. Each instance gets a
 * fresh Guid when it is built, and equality and hashing use only that Guid.
 */
using BeamEC2.StructuralAnalysis.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeamEC2.StructuralAnalysis
{
    public class LoadSet : IEquatable<LoadSet>
    {
        private readonly List<IPointLoad> _pointLoads;
        private readonly List<IPointMoment> _pointMoments;
        private readonly List<IUniformLoad> _uniformLoads;
        private readonly List<ITrapezoidalLoad> _trapezoidalLoads;

        public LoadSet(IReadOnlyCollection<ILoad> loads, Guid loadCaseId)
        {
            // OfType filters by interface, so a load that implements more than one of these
            // interfaces appears in each matching list, and other ILoad types are dropped.
            _pointLoads = new List<IPointLoad>(loads.OfType<IPointLoad>());
            _pointMoments = new List<IPointMoment>(loads.OfType<IPointMoment>());
            _uniformLoads = new List<IUniformLoad>(loads.OfType<IUniformLoad>());
            _trapezoidalLoads = new List<ITrapezoidalLoad>(loads.OfType<ITrapezoidalLoad>());
            // Id is new for every instance, unlike ParentLoadCaseId, which comes from the
            // argument; two sets built from the same loads are not equal.
            Id = Guid.NewGuid();
            ParentLoadCaseId = loadCaseId;
        }

        public Guid Id { get; }
        public Guid ParentLoadCaseId { get; }
        /// <summary>
        /// AsReadOnly wraps the private list, so callers cannot add or remove loads.
        /// </summary>
        public IReadOnlyCollection<IPointLoad> PointLoads => _pointLoads.AsReadOnly();
        public IReadOnlyCollection<IPointMoment> PointMoments => _pointMoments.AsReadOnly();
        public IReadOnlyCollection<IUniformLoad> UniformLoads => _uniformLoads.AsReadOnly();
        public IReadOnlyCollection<ITrapezoidalLoad> TrapezoidalLoads => _trapezoidalLoads.AsReadOnly();

        public override string ToString()
        {
            return $"LoadSet, parentId={ParentLoadCaseId}";
        }

        public bool Equals(LoadSet? other)
        {
            if (other == null)
            {
                return false;
            }

            // A reference check done before comparing Ids.
            if (this == other)
            {
                return true;
            }

            return Id.Equals(other.Id);
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }
            // The exact type must match, so an instance of a derived type is never equal through
            // this overload.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((LoadSet)obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
