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
/// Represents a concentrated point load on a beam structure.
/// </summary>
/// <remarks>PointLoad is an immutable class that defines the magnitude and position of a point load
/// applied to a beam. It is used to model single-point forces in structural analysis, with support for local or
/// global coordinate systems. All properties are
/// immutable, and the class implements both load and point load interfaces for integration with the structural
/// analysis framework.</remarks>
[Migratable("609129179")]
[DataContract]
public partial class PointLoad : ConcentratedLoadBase, IPointLoad
{
    /// <summary>
    /// Always creates a new Id. The created time is passed as null and left to the base class.
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    public PointLoad(
        Force amplitude,
        Length x_Global,
        LoadCoordinates loadCoordinates = LoadCoordinates.GlobalAbsolute,
        bool isInactivated = false)
        : this(Guid.NewGuid(), amplitude, x_Global, loadCoordinates, isInactivated, null) { }

    /// <summary>
    /// Updates the load with the provided equivalent fields.
    /// </summary>
    /// <param name="amplitude">The amplitude of the load.</param>
    /// <param name="xGlobal">The global x-coordinate of the load.</param>
    /// <returns>A new instance of <see cref="PointLoad"/> with updated properties.</returns>
    public PointLoad UpdateWith(
        Optional<Guid> id = default,
        Optional<Force> amplitude = default,
        Optional<Length> xGlobal = default,
        Optional<LoadCoordinates> loadCoordinates = default,
        Optional<bool> isInactivated = default)
    {
        // Created is carried over, so an update does not reset it.
        return new PointLoad(
            id.GetValue(Id),
            amplitude.GetValue(Amplitude),
            xGlobal.GetValue(X_Global),
            loadCoordinates.GetValue(LoadCoordinates),
            isInactivated.GetValue(IsInactivated),
            Created);
    }

    public override LoadBase Duplicate() => UpdateWith(id: Guid.NewGuid());

    [DataMember] public override string LoadType => nameof(PointLoad);

    /// <summary>
    /// Gets the load amplitude.
    /// </summary>
    [DataMember] public Force Amplitude { get; }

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
            // Steps run in order, so Migrate_2 sees the result of Migrate_1. Span and X_Local must
            // both be present, or the null-forgiving access throws.
            var span = serializer.Deserialize<Span?>(data["Span"]!.CreateReader());
            Length x_Local = serializer.Deserialize<Length>(data["X_Local"]!.CreateReader());
            // The local position is offset by the span start and rounded like the constructor
            // does, e.g. span X0 = 2000 mm and X_Local = 500.04 mm give 2500.0 mm. With no span,
            // the local value is used as the global one.
            Length x_Global = span is not null ?
                (span.X0 + x_Local).Millimeters.Round(1).NegativeZeroToZero().Millimeters() :
                x_Local.Millimeters.Round(1).NegativeZeroToZero().Millimeters();
            data[nameof(X_Global)] = JObject.FromObject(x_Global, serializer);
            // X_Local is removed so that only X_Global is left for the constructor.
            data.Remove("X_Local");
        }
        return data;
    }

    public override string ToString() => $"{nameof(PointLoad)} xGlobal={X_Global} P={Amplitude}";
}
