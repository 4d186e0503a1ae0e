using BeamEC2.Core.Domain.Geometry;
using BeamEC2.StructuralAnalysis.Interfaces;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using MathNet.Numerics;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using UnitsNet;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Domain.Loads;

/// <summary>
/// Represents a concentrated point moment load on a beam structure.
/// </summary>
/// <remarks>PointMoment is a class that defines the magnitude and position of a point moment
/// applied to a beam. It is used to model single-point moments in structural analysis, with support for local or
/// global coordinate systems. All properties are immutable.</remarks>
[Migratable("-2060059832")]
[DataContract]
public partial class PointMoment : ConcentratedLoadBase, IPointMoment
{
    /// <summary>
    /// Always creates a new Id. The created time is passed as null and left to the base class.
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    public PointMoment(
        Torque amplitude,
        Length x_Global,
        LoadCoordinates loadCoordinates = LoadCoordinates.GlobalAbsolute,
        bool isInactivated = false)
        : this(Guid.NewGuid(), amplitude, x_Global, loadCoordinates, isInactivated, null) { }

    public PointMoment UpdateWith(
        Optional<Guid> id = default,
        Optional<Torque> amplitude = default,
        Optional<Length> xGlobal = default,
        Optional<LoadCoordinates> loadCoordinates = default,
        Optional<bool> isInactivated = default)
    {
        // Created is carried over, so an update does not reset it.
        return new PointMoment(
            id.GetValue(Id),
            amplitude.GetValue(Amplitude), 
            xGlobal.GetValue(X_Global), 
            loadCoordinates.GetValue(LoadCoordinates),
            isInactivated.GetValue(IsInactivated),
            Created);
    }

    public override LoadBase Duplicate() => UpdateWith(id: Guid.NewGuid());

    [DataMember] public override string LoadType => nameof(PointMoment);
    
    /// <summary>
    /// Gets the amplitude (magnitude) of the applied moment.
    /// </summary>
    [DataMember] public Torque Amplitude { get; }

    /// <summary>
    /// Use this migration step only in the serialization context.
    /// </summary>
    private static JObject Migrate_1(JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        // A $ref in the first property marks a reference to an object serialized elsewhere; only
        // full objects are rewritten.
        bool isMigrationNeeded = !data.First!.ToString().Contains("$ref");
        if (isMigrationNeeded)
        {
            // Those are the fields that should be added in the migration step.
            data["LoadCoordinates"] = JToken.FromObject(LoadCoordinates.GlobalAbsolute, serializer);

            // Just dummy data, because I don't know the actual beam length at this point. And it doesn't matter since the relevant fields are overridden with the Span.
            data["BeamLength"] = JObject.FromObject(1.0.Meters(), serializer);
        }

        return data;
    }
    
    /// <summary>
    /// This property is never assigned in the code shown, so it keeps its default value.
    /// </summary>
    [DataMember] public int Version { get; }
    private static JObject Migrate_2(JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        bool isMigrationNeeded = !data.First!.ToString().Contains("$ref");
        if (isMigrationNeeded)
        {
            // This step depends on Span and X_Local existing, and the null-forgiving access throws
            // if either is missing.
            var span = serializer.Deserialize<Span?>(data["Span"]!.CreateReader());
            Length x_Local = serializer.Deserialize<Length>(data["X_Local"]!.CreateReader());
            // The global position is span X0 plus X_Local, rounded to 0.1 mm, e.g. 1000 mm +
            // 250.06 mm gives 1250.1 mm. With no span, the local value is used as it is.
            Length x_Global = span is not null ?
                (span.X0 + x_Local).Millimeters.Round(1).NegativeZeroToZero().Millimeters() :
                x_Local.Millimeters.Round(1).NegativeZeroToZero().Millimeters();
            data[nameof(X_Global)] = JObject.FromObject(x_Global, serializer);
            // X_Local is dropped after conversion, so the object holds only X_Global.
            data.Remove("X_Local");
        }
        return data;
    }

    public override string ToString() => $"{nameof(PointMoment)} xGlobal={X_Global} M={Amplitude}";
}
