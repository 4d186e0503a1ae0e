/*
 * Models one beam support as an immutable domain object: its position, type, location, width,
 * spring stiffnesses and moment redistribution factor. Both public constructors and UpdateWith
 * lead to the private constructor. That constructor zeroes the stiffnesses unless the type is
 * Spring, finds which vertical and rotational degrees of freedom are free, and places the support
 * faces half the width on either side of X. CarriesVerticalReaction and RestrainsRotation combine
 * those flags with the stiffnesses. Migrate_2 and Migrate_3 upgrade older JSON by filling in
 * default values for fields added later.
 */
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using UnitsNet;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Domain.Geometry;

[DataContract]
[Migratable("1977317833")]
public class Support : DomainObject
{
    /// <summary>
    /// Unlike Span.UpdateWith, this method can replace the Id. All other unset arguments keep their
    /// current values. Stiffnesses given for a type other than Spring are still zeroed by the
    /// constructor.
    /// </summary>
    public Support UpdateWith
    (
        Optional<Guid> id = default,
        Optional<Length> x = default,
        Optional<SupportType> supportType = default,
        Optional<SupportLocation> supportLocation = default,
        Optional<Length> width = default,
        Optional<ForcePerLength> translationalStiffness = default,
        Optional<RotationalStiffness> rotationalStiffness = default,
        Optional<double> momentRedistributionFactor = default
    )
    {
        return new Support
        (
            id: id.GetValue(Id),
            x: x.GetValue(X),
            supportType: supportType.GetValue(SupportType),
            supportLocation: supportLocation.GetValue(SupportLocation),
            width: width.GetValue(Width),
            translationalStiffness: translationalStiffness.GetValue(TranslationalStiffness),
            rotationalStiffness: rotationalStiffness.GetValue(RotationalStiffness), 
            momentRedistributionFactor: momentRedistributionFactor.GetValue(MomentRedistributionFactor)
        );
    }

    [DataMember] public int Version => 3;

    [DataMember] public Length X { get; }
    [DataMember] public SupportType SupportType { get; }
    [DataMember] public SupportLocation SupportLocation { get; }

    [DataMember] public Length Width { get; }
    [DataMember] public ForcePerLength TranslationalStiffness { get; }

    [DataMember] public RotationalStiffness RotationalStiffness { get; }

    [DataMember] public double MomentRedistributionFactor { get; }

    /// <summary>
    /// Returns true if this support physically carries a vertical reaction force.
    /// Free supports never carry vertical reactions.
    /// Spring supports carry a vertical reaction if their translational stiffness is greater than zero.
    /// </summary>
    public bool CarriesVerticalReaction =>
        !IsVerticalDofFree || TranslationalStiffness > ForcePerLength.Zero;

    /// <summary>
    /// Returns true if this support physically restrains rotation of the beam.
    /// Simple, hinge and free supports never restrain rotation.
    /// Spring supports restrain rotation if their rotational stiffness is greater than zero.
    /// </summary>
    public bool RestrainsRotation =>
        !IsRotationalDofFree || RotationalStiffness > RotationalStiffness.Zero;

    /// <summary>
    /// Both flags are set once from SupportType by IsDofFree. A Spring support is free in both, so
    /// its stiffnesses alone decide whether it carries a reaction or restrains rotation.
    /// </summary>
    public bool IsVerticalDofFree { get; }
    public bool IsRotationalDofFree { get; }

    public Length X0 { get; }
    public Length X1 { get; }

    /// <summary>
    /// Shorthand for a support with zero width, no spring stiffness, a redistribution factor of 1.0
    /// and a new Id.
    /// </summary>
    public Support(Length x, SupportType supportType, SupportLocation supportLocation)
        :this(Guid.NewGuid(), x, supportType, supportLocation, Length.Zero, ForcePerLength.Zero, RotationalStiffness.Zero, 1.0)
    {
    }

    /// <summary>
    /// This is the deserialization path. It has no id parameter, so it always assigns a new Guid.
    /// </summary>
    [JsonConstructor]
    public Support
    (
        Length x,
        SupportType supportType,
        SupportLocation supportLocation,
        Length width,
        ForcePerLength translationalStiffness,
        RotationalStiffness rotationalStiffness,
        double momentRedistributionFactor = 1.0
    )
        : this
        (
            Guid.NewGuid(),
            x,
            supportType,
            supportLocation,
            width,
            translationalStiffness,
            rotationalStiffness,
            momentRedistributionFactor
        )
    { }

    private Support(
        Guid id,
        Length x,
        SupportType supportType,
        SupportLocation supportLocation,
        Length width,
        ForcePerLength translationalStiffness,
        RotationalStiffness rotationalStiffness,
        double momentRedistributionFactor
    )
        :base(id)
    {
       
        X = x;
        SupportType = supportType;
        SupportLocation = supportLocation;
        // Stiffness is kept only for Spring supports and every other type stores zero; for
        // example, a Fixed support given a stiffness still reports zero.
        TranslationalStiffness = supportType == SupportType.Spring ? translationalStiffness : ForcePerLength.Zero;
        RotationalStiffness = supportType == SupportType.Spring ? rotationalStiffness : RotationalStiffness.Zero;
        Width = width;
        MomentRedistributionFactor = momentRedistributionFactor;

        (IsVerticalDofFree, IsRotationalDofFree) = IsDofFree(supportType);

        // The faces lie half the width either side of the centre; with X = 5 m and Width = 0.4 m,
        // X0 = 4.8 m and X1 = 5.2 m.
        X0 = X - Width / 2.0;
        X1 = X + Width / 2.0;
    }

    /// <summary>
    /// Returns (vertical free, rotation free). Simple fixes only the vertical direction and Fixed
    /// fixes both. Hinge, Free and Spring are free in both, and because their stiffness is zeroed,
    /// Hinge and Free end up carrying no reaction and restraining no rotation. An unknown enum
    /// value throws.
    /// </summary>
    private static (bool, bool) IsDofFree(SupportType type) => type switch
    {
        SupportType.Simple => (false, true),
        SupportType.Fixed => (false, false),
        SupportType.Hinge => (true, true),
        SupportType.Free => (true, true),
        SupportType.Spring => (true, true),
        _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
    };

    private static JObject Migrate_1(JObject data, JsonSerializer serializer)
    {
        // Version 1 is the first version.
        return data;
    }

    private static JObject Migrate_2(JObject data, JsonSerializer serializer)
    {
        if (!data.First!.ToString().Contains("$ref"))
        {
            data.Remove("Id");
            // The rotational stiffness field is added as zero and written with the same
            // serializer, so it takes the normal serialized form. The stored Id is removed, so
            // deserialization assigns a new one.
            data["RotationalStiffness"] = JObject.FromObject(RotationalStiffness.Zero, serializer);
        }
        return data;
    }

    private static JObject Migrate_3(JObject data, JsonSerializer serializer)
    {
        if (!data.First!.ToString().Contains("$ref"))
        {
            // The redistribution factor is added with the value 1.0, which EffectiveFactors treats
            // as no redistribution.
            data["MomentRedistributionFactor"] = 1.0;
        }
        return data;
    }
}
