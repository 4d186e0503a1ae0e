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
/// Represents a trapezoidal load applied to a beam, defined by its magnitudes at the start and end and its
/// extent along the beam.
/// </summary>
/// <remarks>A TrapezoidalLoad models distributed forces that vary linearly from a start magnitude to an end
/// magnitude over a segment along a beam. This type is immutable and implements the
/// IDistributedLoad contract, making it suitable for use in structural analysis scenarios where partial
/// distributed loads are required.</remarks>
[Migratable("1578102373")]
[DataContract]
public partial class TrapezoidalLoad : DistributedLoadBase, ITrapezoidalLoad
{
    /// <summary>
    /// The default coordinate system here is LocalRelative, while point loads and point moments
    /// default to GlobalAbsolute.
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    public TrapezoidalLoad(
        ForcePerLength amplitudeQ0,
        ForcePerLength amplitudeQ1,
        Length x0_Global,
        Length x1_Global,
        LoadCoordinates loadCoordinates = LoadCoordinates.LocalRelative,
        bool isInactivated = false)
        : this(Guid.NewGuid(), amplitudeQ0, amplitudeQ1, x0_Global, x1_Global, loadCoordinates, isInactivated, null) { }

    public TrapezoidalLoad UpdateWith(
        Optional<Guid> id = default,
        Optional<ForcePerLength> q0 = default,
        Optional<ForcePerLength> q1 = default,
        Optional<Length> x0Global = default,
        Optional<Length> x1Global = default,
        Optional<bool> isInactivated = default,
        Optional<LoadCoordinates> loadCoordinates = default)
    {
        // Created is carried over, so an update does not reset it.
        return new TrapezoidalLoad(
            id.GetValue(Id),
            q0.GetValue(AmplitudeQ0), 
            q1.GetValue(AmplitudeQ1),
            x0Global.GetValue(X0_Global), 
            x1Global.GetValue(X1_Global),
            loadCoordinates.GetValue(LoadCoordinates),
            isInactivated.GetValue(IsInactivated),
            Created);
    }

    public override LoadBase Duplicate() => UpdateWith(id: Guid.NewGuid());

    [DataMember] public override string LoadType => nameof(TrapezoidalLoad);

    [DataMember] public ForcePerLength AmplitudeQ0 { get; }
    [DataMember] public ForcePerLength AmplitudeQ1 { get; }

    public override IEnumerable<LoadBase> SplitByXCoordinates(IEnumerable<Length> xCoordinates)
    {
        // Only cuts strictly inside the load are used, so cuts at the ends or outside, and an
        // empty input, give a single piece equal to the whole load with a new Id. A duplicated cut
        // gives a piece of zero length.
        var updatedXCoords = xCoordinates.Where(x => x > X0_Global && x < X1_Global).OrderBy(x => x);

        Length previousXCoord = X0_Global;
        ForcePerLength previousQ = AmplitudeQ0;
        foreach (Length x in updatedXCoords)
        {
            // Each piece takes the amplitudes interpolated linearly at its cut points. For example,
            // 0→10 kN/m over 0–4 m cut at 2 m gives pieces running 0→5 and 5→10.
            ForcePerLength q = AmplitudeAt(x);
            yield return UpdateWith(id: Guid.NewGuid(), q0: previousQ, q1: q, x0Global: previousXCoord, x1Global: x);
            previousXCoord = x;
            previousQ = q;
        }
        // The last piece always ends at X1_Global and is produced even when there are no cuts.
        yield return UpdateWith(id: Guid.NewGuid(), q0: previousQ, x0Global: previousXCoord, x1Global: X1_Global);
    }

    private ForcePerLength AmplitudeAt(Length x) =>
        AmplitudeQ0 + (AmplitudeQ1 - AmplitudeQ0) * ((x - X0_Global) / (X1_Global - X0_Global));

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
            data["LoadCoordinates"] = JToken.FromObject(LoadCoordinates.LocalRelative, serializer);

            // Just dummy data, because I don't know the actual beam length at this point. And it doesn't matter since the relevant fields are overridden with the Span.
            data["BeamLength"] = JObject.FromObject(1.0.Meters(), serializer);
        }

        return data;
    }

    [DataMember] public int Version { get; }
    private static JObject Migrate_2(JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        bool isMigrationNeeded = !data.First!.ToString().Contains("$ref");
        if (isMigrationNeeded)
        {
            // This step needs Span, X0_Local and X1_Local to be present in the data.
            var span = serializer.Deserialize<Span?>(data["Span"]!.CreateReader());
            Length x0_Local = serializer.Deserialize<Length>(data["X0_Local"]!.CreateReader());
            Length x1_Local = serializer.Deserialize<Length>(data["X1_Local"]!.CreateReader());
            // Each end is offset by the span start and rounded to 0.1 mm. For example, span X0 =
            // 3000 mm with local ends 0 and 1500 mm gives 3000 and 4500 mm. With no span, the
            // local values are used.
            Length x0_Global = span is not null ?
                (span.X0 + x0_Local).Millimeters.Round(1).NegativeZeroToZero().Millimeters() :
                x0_Local.Millimeters.Round(1).NegativeZeroToZero().Millimeters();
            Length x1_Global = span is not null ?
                (span.X0 + x1_Local).Millimeters.Round(1).NegativeZeroToZero().Millimeters() :
                x1_Local.Millimeters.Round(1).NegativeZeroToZero().Millimeters();
            data[nameof(X0_Global)] = JObject.FromObject(x0_Global, serializer);
            data[nameof(X1_Global)] = JObject.FromObject(x1_Global, serializer);
            // The local fields are removed only after both global ends have been written.
            data.Remove("X0_Local");
            data.Remove("X1_Local");
        }
        return data;
    }
}
