// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using System.Globalization;
using System.Text;
using ACadSharp.Entities;
using ACadSharp.Objects;
using ACadSharp.Objects.Collections;
using ACadSharp.Tables;
using ACadSharp.Types.Units;
using CSMath;

namespace ACadSharp.IO;

/// <summary>The groups from one group 0 to the next: a table entry, an entity or an object.</summary>
internal sealed record DxfRecord(string Type, List<DxfGroup> Groups)
{
    public string? First(int code) => Groups.Where(g => g.Code == code).Select(g => g.Value).FirstOrDefault();

    /// <summary>
    /// The record's own groups: application groups in braces are left out, and extended data or
    /// an embedded object ends them.
    /// </summary>
    public IEnumerable<DxfGroup> Own()
    {
        var inBraces = false;
        foreach (var group in Groups)
        {
            if (group.Code == 102)
            {
                inBraces = group.Name.StartsWith('{');
                continue;
            }
            if (inBraces)
                continue;
            if (group.Code is 1001 or 101)
                yield break;
            yield return group;
        }
    }
}

/// <summary>Builds a drawing from the records of a DXF file, section by section.</summary>
internal sealed class DxfDocumentBuilder
{
    private readonly List<DxfRecord> _records;
    private readonly CadHeader _header = new();
    private readonly List<Layer> _layers = [];
    private readonly Dictionary<string, Layer> _layerByName = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<Layer, string> _layerLineTypes = [];
    private readonly Dictionary<string, LineType> _lineTypes = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, BlockRecord> _blocks = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<ulong, BlockRecord> _blockByHandle = [];
    private readonly List<Insert> _inserts = [];
    private readonly List<(string Name, ulong? Block)> _layouts = [];

    public DxfDocumentBuilder(List<DxfGroup> groups)
    {
        _records = [];
        foreach (var group in groups)
        {
            if (group.Code == 0)
                _records.Add(new DxfRecord(group.Name, []));
            else if (_records.Count == 0)
                throw new InvalidDataException("The file is not a DXF drawing: it does not start with a group 0.");
            else
                _records[^1].Groups.Add(group);
        }
        foreach (var lineType in new[] { LineType.ByLayer, LineType.ByBlock, LineType.Continuous })
            _lineTypes[lineType.Name] = lineType;
    }

    public CadDocument Build()
    {
        if (!_records.Any(r => r.Type == "SECTION"))
            throw new InvalidDataException("The file is not a DXF drawing: it has no sections.");

        string? section = null;
        string? table = null;
        BlockRecord? block = null;
        for (var i = 0; i < _records.Count; i++)
        {
            var record = _records[i];
            if (record.Type == "EOF")
                break;
            if (record.Type == "SECTION")
            {
                section = record.First(2)?.Trim();
                if (section == "HEADER")
                    ReadHeader(record);
                continue;
            }
            if (record.Type == "ENDSEC")
            {
                (section, table, block) = (null, null, null);
                continue;
            }

            switch (section)
            {
                case "TABLES":
                    if (record.Type == "TABLE")
                        table = record.First(2)?.Trim();
                    else if (record.Type == "ENDTAB")
                        table = null;
                    else
                        ReadTableEntry(table, record);
                    break;

                case "BLOCKS":
                    if (record.Type == "BLOCK")
                        block = ReadBlock(record);
                    else if (record.Type == "ENDBLK")
                        block = null;
                    else if (ReadEntity(ref i, out _, out _) is { } drawn)
                        block?.EntityList.Add(drawn);
                    break;

                case "ENTITIES":
                    if (ReadEntity(ref i, out var inPaperSpace, out var owner) is { } entity)
                        SpaceOf(inPaperSpace, owner).EntityList.Add(entity);
                    break;

                case "OBJECTS":
                    if (record.Type == "LAYOUT")
                        ReadLayout(record);
                    break;
            }
        }

        return Finish();
    }

    private CadDocument Finish()
    {
        foreach (var (layer, lineType) in _layerLineTypes)
            layer.LineType = LineTypeNamed(lineType);
        if (!_layerByName.ContainsKey("0"))
        {
            var zero = new Layer("0", LineType.Continuous);
            _layerByName[zero.Name] = zero;
            _layers.Insert(0, zero);
        }

        foreach (var insert in _inserts)
            insert.Block = _blocks.GetValueOrDefault(insert.BlockName);

        var modelSpace = ModelSpace();
        var layouts = new List<Layout>();
        if (_layouts.Count == 0)
        {
            // A drawing without layout objects has the model and, if it has one, one paper space.
            layouts.Add(new Layout(Layout.ModelLayoutName, modelSpace));
            if (_blocks.Values.FirstOrDefault(IsActivePaperSpace) is { } paper)
                layouts.Add(new Layout("Layout1", paper));
        }
        else
        {
            foreach (var (name, handle) in _layouts)
            {
                var associated = handle is { } h && _blockByHandle.TryGetValue(h, out var found)
                    ? found
                    : name.Equals(Layout.ModelLayoutName, StringComparison.OrdinalIgnoreCase) ? modelSpace : null;
                layouts.Add(new Layout(name, associated));
            }
        }

        return new CadDocument(_header, _layers, modelSpace, new LayoutCollection(layouts));
    }

    /// <summary>
    /// Only $INSUNITS is kept from the HEADER section in this stub, and every other header variable
    /// is passed over; ACadSharp's reader fills in the many other variables of its CadHeader as
    /// well.
    /// </summary>
    private void ReadHeader(DxfRecord record)
    {
        string? variable = null;
        foreach (var group in record.Groups)
        {
            if (group.Code == 9)
                variable = group.Name;
            else if (variable == "$INSUNITS" && group.Code == 70)
                _header.InsUnits = (UnitsType)group.Int;
        }
    }

    private void ReadTableEntry(string? table, DxfRecord record)
    {
        var name = record.First(2)?.Trim();
        if (string.IsNullOrEmpty(name))
            return;
        // Only line types, layers and block records are taken from the TABLES section here, so
        // entries of other tables, such as text styles and dimension styles, are dropped;
        // ACadSharp reads those tables into their own table entries.
        switch (table)
        {
            case "LTYPE":
                if (!_lineTypes.ContainsKey(name) || !IsBuiltIn(name))
                    _lineTypes[name] = new LineType(name,
                        [.. record.Own().Where(g => g.Code == 49).Select(g => new LineType.Segment(g.Double))]);
                break;
            case "LAYER":
                _layerLineTypes[LayerNamed(name)] = record.First(6)?.Trim() is { Length: > 0 } lineType
                    ? lineType
                    : LineType.Continuous.Name;
                break;
            case "BLOCK_RECORD":
                var block = BlockNamed(name);
                if (record.First(5) is not null)
                    _blockByHandle[new DxfGroup(5, record.First(5)!).Handle] = block;
                break;
        }

        static bool IsBuiltIn(string name) =>
            name.Equals(LineType.ByLayer.Name, StringComparison.OrdinalIgnoreCase)
            || name.Equals(LineType.ByBlock.Name, StringComparison.OrdinalIgnoreCase)
            || name.Equals(LineType.Continuous.Name, StringComparison.OrdinalIgnoreCase);
    }

    private BlockRecord? ReadBlock(DxfRecord record)
    {
        var name = (record.First(2) ?? record.First(3))?.Trim();
        if (string.IsNullOrEmpty(name))
            return null;
        var block = BlockNamed(name);
        block.BlockEntity.BasePoint = Point(record, 10);
        if (record.Own().Where(g => g.Code == 330).Select(g => (ulong?)g.Handle).FirstOrDefault() is { } owner)
            _blockByHandle.TryAdd(owner, block);
        return block;
    }

    private void ReadLayout(DxfRecord record)
    {
        string? name = null;
        ulong? block = null;
        var inLayout = false;
        foreach (var group in record.Own())
        {
            if (group.Code == 100)
                inLayout = group.Name == "AcDbLayout";
            else if (inLayout && group.Code == 1)
                name ??= group.Name;
            else if (inLayout && group.Code == 330)
                block ??= group.Handle;
        }
        if (name is not null)
            _layouts.Add((name, block));
    }

    /// <summary>
    /// Reads the entity at <paramref name="index"/>, with the vertices or attributes that follow
    /// it, and leaves <paramref name="index"/> on its last record.
    /// </summary>
    private Entity? ReadEntity(ref int index, out bool inPaperSpace, out ulong? owner)
    {
        var record = _records[index];
        // A type not named in this switch becomes an UnreadEntity that keeps just its name,
        // handle, layer and line type, and a SPLINE is made with none of its control or fit
        // points; ACadSharp reads points, hatches, dimensions, solids and the rest into their own
        // entity classes with their geometry, and reads a spline's points.
        Entity? entity = record.Type switch
        {
            "LINE" => new Line { StartPoint = Point(record, 10), EndPoint = Point(record, 11) },
            "CIRCLE" => ReadCircle(record, new Circle()),
            "ARC" => ReadArc(record),
            "ELLIPSE" => ReadEllipse(record),
            "LWPOLYLINE" => ReadLwPolyline(record),
            "POLYLINE" => ReadPolyline(ref index),
            "SPLINE" => new Spline(),
            "TEXT" => ReadText(record, new TextEntity()),
            "MTEXT" => ReadMText(record),
            "INSERT" => ReadInsert(ref index),
            // Parts of a polyline or of a reference, found on their own, belong to nothing.
            "VERTEX" or "SEQEND" or "ATTRIB" => null,
            _ => new UnreadEntity(record.Type),
        };

        inPaperSpace = false;
        owner = null;
        if (entity is not null)
            ReadCommon(record, entity, out inPaperSpace, out owner);
        return entity;
    }

    private void ReadCommon(DxfRecord record, Entity entity, out bool inPaperSpace, out ulong? owner)
    {
        inPaperSpace = false;
        owner = null;
        var layer = "0";
        foreach (var group in record.Own())
        {
            switch (group.Code)
            {
                case 5:
                    entity.Handle = group.Handle;
                    break;
                case 8:
                    layer = Decoded(group.Name);
                    break;
                case 6:
                    entity.LineType = LineTypeNamed(group.Name);
                    break;
                case 67:
                    inPaperSpace = group.Int == 1;
                    break;
                case 330:
                    owner ??= group.Handle;
                    break;
            }
        }
        entity.Layer = LayerNamed(layer);
    }

    private static Circle ReadCircle(DxfRecord record, Circle circle)
    {
        circle.Center = Point(record, 10);
        circle.Radius = Number(record, 40, 0);
        circle.Normal = Point(record, 210, new XYZ(0, 0, 1));
        return circle;
    }

    private static Arc ReadArc(DxfRecord record)
    {
        var arc = (Arc)ReadCircle(record, new Arc());
        arc.StartAngle = Number(record, 50, 0) * Math.PI / 180;
        arc.EndAngle = Number(record, 51, 360) * Math.PI / 180;
        return arc;
    }

    private static Ellipse ReadEllipse(DxfRecord record) => new()
    {
        Center = Point(record, 10),
        MajorAxisEndPoint = Point(record, 11),
        Normal = Point(record, 210, new XYZ(0, 0, 1)),
        RadiusRatio = Number(record, 40, 1),
        StartParameter = Number(record, 41, 0),
        EndParameter = Number(record, 42, 2 * Math.PI),
    };

    private static LwPolyline ReadLwPolyline(DxfRecord record)
    {
        var polyline = new LwPolyline();
        LwPolyline.Vertex? vertex = null;
        foreach (var group in record.Own())
        {
            switch (group.Code)
            {
                case 70:
                    polyline.IsClosed = (group.Int & 1) != 0;
                    break;
                // Each vertex starts with its X.
                case 10:
                    vertex = new LwPolyline.Vertex { Location = new XY(group.Double, 0) };
                    polyline.VertexList.Add(vertex);
                    break;
                case 20 when vertex is not null:
                    vertex.Location = new XY(vertex.Location.X, group.Double);
                    break;
                case 42 when vertex is not null:
                    vertex.Bulge = group.Double;
                    break;
            }
        }
        return polyline;
    }

    /// <summary>
    /// A POLYLINE and its VERTEX records. Three-dimensional polylines, meshes and polyface
    /// meshes are not two-dimensional polylines and are kept unread.
    /// </summary>
    private Entity ReadPolyline(ref int index)
    {
        var flags = (int)Number(_records[index], 70, 0);
        var polyline = new Polyline2D { IsClosed = (flags & 1) != 0 };
        while (index + 1 < _records.Count && _records[index + 1].Type == "VERTEX")
        {
            var record = _records[++index];
            // Spline frame control points are not on the line.
            if (((int)Number(record, 70, 0) & 16) != 0)
                continue;
            polyline.VertexList.Add(new Vertex2D
            {
                Location = Point(record, 10),
                Bulge = Number(record, 42, 0),
                Handle = record.First(5) is { } handle ? new DxfGroup(5, handle).Handle : 0,
            });
        }
        if (index + 1 < _records.Count && _records[index + 1].Type == "SEQEND")
            index++;
        // A three-dimensional polyline, polygon mesh or polyface mesh is kept as an unread
        // POLYLINE in this stub, with its vertices dropped; ACadSharp reads these into its own
        // three-dimensional polyline and mesh classes.
        return (flags & (8 | 16 | 64)) != 0 ? new UnreadEntity("POLYLINE") : polyline;
    }

    private Insert ReadInsert(ref int index)
    {
        var record = _records[index];
        var insert = new Insert
        {
            BlockName = record.First(2)?.Trim() ?? string.Empty,
            InsertPoint = Point(record, 10),
            XScale = Number(record, 41, 1),
            YScale = Number(record, 42, 1),
            ZScale = Number(record, 43, 1),
            Rotation = Number(record, 50, 0) * Math.PI / 180,
        };
        _inserts.Add(insert);

        var attributesFollow = Number(record, 66, 0) != 0;
        while (index + 1 < _records.Count && _records[index + 1].Type == "ATTRIB")
        {
            var attributeRecord = _records[++index];
            var attribute = ReadText(attributeRecord, new AttributeEntity());
            attribute.Tag = Decoded(attributeRecord.Own().Where(g => g.Code == 2).Select(g => g.Value).FirstOrDefault() ?? string.Empty);
            ReadCommon(attributeRecord, attribute, out _, out _);
            insert.AttributeList.Add(attribute);
            attributesFollow = true;
        }
        if (attributesFollow && index + 1 < _records.Count && _records[index + 1].Type == "SEQEND")
            index++;
        return insert;
    }

    private static T ReadText<T>(DxfRecord record, T text) where T : TextEntity
    {
        text.InsertPoint = Point(record, 10);
        text.Value = Decoded(record.Own().Where(g => g.Code == 1).Select(g => g.Value).FirstOrDefault() ?? string.Empty);
        return text;
    }

    /// <summary>Long MTEXT comes in 250-character chunks (group 3) ahead of its last part (group 1).</summary>
    private static MText ReadMText(DxfRecord record)
    {
        var value = new StringBuilder();
        foreach (var group in record.Own().Where(g => g.Code is 1 or 3))
            value.Append(group.Value);
        return new MText { InsertPoint = Point(record, 10), Value = Decoded(value.ToString()) };
    }

    private BlockRecord SpaceOf(bool inPaperSpace, ulong? owner)
    {
        if (owner is { } handle && _blockByHandle.TryGetValue(handle, out var block) && (block.IsPaperSpace || !inPaperSpace))
            return block;
        return inPaperSpace ? PaperSpace() : ModelSpace();
    }

    private BlockRecord ModelSpace() =>
        _blocks.Values.FirstOrDefault(b => b.IsModelSpace) ?? BlockNamed(BlockRecord.ModelSpaceName);

    private BlockRecord PaperSpace() =>
        _blocks.Values.FirstOrDefault(IsActivePaperSpace) ?? BlockNamed(BlockRecord.PaperSpaceName);

    private static bool IsActivePaperSpace(BlockRecord block) =>
        block.Name.Equals(BlockRecord.PaperSpaceName, StringComparison.OrdinalIgnoreCase)
        || block.Name.Equals("$PAPER_SPACE", StringComparison.OrdinalIgnoreCase);

    private BlockRecord BlockNamed(string name)
    {
        if (!_blocks.TryGetValue(name, out var block))
            _blocks[name] = block = new BlockRecord(name);
        return block;
    }

    private Layer LayerNamed(string name)
    {
        if (!_layerByName.TryGetValue(name, out var layer))
        {
            layer = new Layer(name, LineType.Continuous);
            _layerByName[name] = layer;
            _layers.Add(layer);
        }
        return layer;
    }

    private LineType LineTypeNamed(string name)
    {
        if (!_lineTypes.TryGetValue(name, out var lineType))
            _lineTypes[name] = lineType = new LineType(name, []);
        return lineType;
    }

    private static double Number(DxfRecord record, int code, double otherwise) =>
        record.Own().Where(g => g.Code == code).Select(g => (double?)g.Double).FirstOrDefault() ?? otherwise;

    /// <summary>The point whose X, Y and Z are groups <paramref name="code"/>, +10 and +20.</summary>
    private static XYZ Point(DxfRecord record, int code, XYZ otherwise = default) =>
        record.Own().Any(g => g.Code == code)
            ? new XYZ(Number(record, code, 0), Number(record, code + 10, 0), Number(record, code + 20, 0))
            : otherwise;

    /// <summary>
    /// Undoes the DXF string encoding: \U+XXXX is the character XXXX, ^ followed by a character
    /// is a control character ("^J" a line feed), and "^ " is a caret.
    /// </summary>
    private static string Decoded(string value)
    {
        if (value.IndexOf('^') < 0 && value.IndexOf("\\U+", StringComparison.OrdinalIgnoreCase) < 0)
            return value;
        var text = new StringBuilder(value.Length);
        for (var i = 0; i < value.Length; i++)
        {
            var c = value[i];
            if (c == '\\' && i + 7 <= value.Length
                && (value[i + 1] is 'U' or 'u') && value[i + 2] == '+'
                && int.TryParse(value.AsSpan(i + 3, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var code))
            {
                text.Append((char)code);
                i += 6;
            }
            else if (c == '^' && i + 1 < value.Length && value[i + 1] is ' ' or (>= '@' and <= '_'))
            {
                var next = value[++i];
                text.Append(next == ' ' ? '^' : (char)(next - '@'));
            }
            else
            {
                text.Append(c);
            }
        }
        return text.ToString();
    }
}
