// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using ACadSharp.Tables;
using CSMath;

namespace ACadSharp.Entities;

/// <summary>
/// An INSERT: a reference placing a block, scaled, rotated (<see cref="Rotation"/> in radians)
/// and moved so that the block's base point lands on <see cref="InsertPoint"/>.
/// </summary>
public class Insert : Entity
{
    public override string ObjectName => "INSERT";

    /// <summary>The block placed; null when the drawing does not define it.</summary>
    public BlockRecord? Block { get; internal set; }

    internal string BlockName { get; set; } = string.Empty;

    public XYZ InsertPoint { get; internal set; }

    public double XScale { get; internal set; } = 1;

    public double YScale { get; internal set; } = 1;

    internal double ZScale { get; set; } = 1;

    public double Rotation { get; internal set; }

    /// <summary>The attributes the reference gives, in the drawing's order.</summary>
    public IReadOnlyList<AttributeEntity> Attributes => AttributeList;

    internal List<AttributeEntity> AttributeList { get; private set; } = [];

    /// <summary>Block coordinates to the coordinates the reference is drawn in.</summary>
    public Transform GetTransform()
    {
        var (cos, sin) = (Math.Cos(Rotation), Math.Sin(Rotation));
        var xAxis = new XYZ(XScale * cos, XScale * sin, 0);
        var yAxis = new XYZ(-YScale * sin, YScale * cos, 0);
        var zAxis = new XYZ(0, 0, ZScale);
        var basePoint = Block?.BlockEntity.BasePoint ?? default;
        var linearBase = new Transform(xAxis, yAxis, zAxis, default).ApplyTransform(basePoint, false);
        return new Transform(xAxis, yAxis, zAxis, new XYZ(
            InsertPoint.X - linearBase.X, InsertPoint.Y - linearBase.Y, InsertPoint.Z - linearBase.Z));
    }

    /// <summary>
    /// Copies of the block's entities carried through <see cref="GetTransform"/>; attribute
    /// definitions stay behind, since the reference's own attributes hold their values.
    /// </summary>
    public IEnumerable<Entity> Explode()
    {
        if (Block is null)
            throw new InvalidOperationException($"The block '{BlockName}' is not defined in the drawing.");

        var transform = GetTransform();
        var exploded = new List<Entity>();
        foreach (var entity in Block.Entities)
        {
            if (entity.ObjectName == "ATTDEF")
                continue;
            var copy = entity.Clone();
            copy.ApplyTransform(transform);
            exploded.Add(copy);
        }
        return exploded;
    }

    public override void ApplyTransform(Transform transform)
    {
        // The reference's own axes, carried through, give its new rotation and scales.
        var (cos, sin) = (Math.Cos(Rotation), Math.Sin(Rotation));
        var xAxis = transform.ApplyTransform(new XYZ(XScale * cos, XScale * sin, 0), false);
        var yAxis = transform.ApplyTransform(new XYZ(-YScale * sin, YScale * cos, 0), false);
        var zAxis = transform.ApplyTransform(new XYZ(0, 0, ZScale), false);

        InsertPoint = transform.ApplyTransform(InsertPoint, true);
        Rotation = PlaneMap.Normalized(Math.Atan2(xAxis.Y, xAxis.X));
        XScale = Math.Sqrt(xAxis.X * xAxis.X + xAxis.Y * xAxis.Y);
        var turn = xAxis.X * yAxis.Y - xAxis.Y * yAxis.X;
        YScale = (turn < 0 ? -1 : 1) * Math.Sqrt(yAxis.X * yAxis.X + yAxis.Y * yAxis.Y);
        ZScale = zAxis.Z;
        foreach (var attribute in AttributeList)
            attribute.ApplyTransform(transform);
    }

    internal override Entity Clone()
    {
        var copy = (Insert)base.Clone();
        copy.AttributeList = [.. AttributeList.Select(a => (AttributeEntity)a.Clone())];
        return copy;
    }
}
