/*
 * Base for loads acting at one point, storing their global position normalized to a tenth of a
 * millimeter.
 */
using BeamEC2.StructuralAnalysis.Interfaces;
using BeamEC2.Utilities.Extensions;
using MathNet.Numerics;
using System.Runtime.Serialization;
using UnitsNet;

namespace BeamEC2.Core.Domain.Loads;

[DataContract]
public abstract class ConcentratedLoadBase : LoadBase, IConcentratedLoad
{
    protected ConcentratedLoadBase(Guid id, Length xGlobal, LoadCoordinates loadCoordinates, bool isInactivated, DateTime created) 
        : base(id, loadCoordinates, isInactivated, created)
    {
        // Rounds to one decimal in millimeters, so 1234.56 mm becomes 1234.6 mm, and -0.04 mm
        // rounds to -0.0, which is turned into plain 0.
        X_Global = xGlobal.Millimeters.Round(1).NegativeZeroToZero().Millimeters();
    }

    [DataMember]
    public Length X_Global { get; }
}
