// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using System.Globalization;
using System.Text;

namespace ACadSharp.IO;

/// <summary>One group of a DXF file: a group code and the line of text that follows it.</summary>
internal readonly record struct DxfGroup(int Code, string Value)
{
    public double Double
    {
        get
        {
            if (double.TryParse(Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return value;
            throw new InvalidDataException($"DXF group {Code} holds '{Value}', which is not a number.");
        }
    }

    public int Int
    {
        get
        {
            if (int.TryParse(Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
                return value;
            // Some writers put integer groups as reals.
            return (int)Double;
        }
    }

    public ulong Handle
    {
        get
        {
            if (ulong.TryParse(Value.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
                return value;
            throw new InvalidDataException($"DXF group {Code} holds '{Value}', which is not a handle.");
        }
    }

    public string Name => Value.Trim();
}

/// <summary>Splits an ASCII DXF file into its groups.</summary>
internal static class DxfGroups
{
    private const string BinarySentinel = "AutoCAD Binary DXF";

    static DxfGroups() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    public static List<DxfGroup> Read(Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        var bytes = buffer.ToArray();
        if (bytes.Length == 0)
            throw new InvalidDataException("The file is empty.");
        if (bytes.Length >= BinarySentinel.Length
            && Encoding.ASCII.GetString(bytes, 0, BinarySentinel.Length) == BinarySentinel)
            throw new NotSupportedException("Binary DXF is not read, only ASCII DXF. Save the drawing as ASCII DXF.");

        // Drawings from AutoCAD 2007 on are UTF-8; older ones are in the code page their header
        // names. Text that is not valid UTF-8 is taken to be in that code page.
        string text;
        try
        {
            text = new UTF8Encoding(false, true).GetString(bytes);
        }
        catch (DecoderFallbackException)
        {
            var groups = Split(Encoding.Latin1.GetString(bytes));
            text = CodePage(groups).GetString(bytes);
        }
        if (text.Length > 0 && text[0] == '\uFEFF')
            text = text[1..];
        return Split(text);
    }

    private static List<DxfGroup> Split(string text)
    {
        var lines = text.Split('\n');
        var groups = new List<DxfGroup>(lines.Length / 2);
        var i = 0;
        for (; i + 1 < lines.Length; i += 2)
        {
            var codeLine = lines[i].Trim();
            if (!int.TryParse(codeLine, NumberStyles.Integer, CultureInfo.InvariantCulture, out var code))
                throw new InvalidDataException($"Line {i + 1} should hold a DXF group code but holds '{codeLine}'.");
            var value = lines[i + 1].TrimEnd('\r');
            groups.Add(new DxfGroup(code, value));
            if (code == 0 && value.Trim() == "EOF")
                return groups;
        }

        // A file cut short of a whole group, or holding no groups at all, is not a drawing.
        if (groups.Count == 0 || lines.Skip(i).Any(line => line.Trim().Length > 0))
            throw new InvalidDataException("The file is not a DXF drawing: it ends in the middle of a group.");
        return groups;
    }

    /// <summary>The code page $DWGCODEPAGE names, such as ANSI_1252; Windows-1252 when it names none.</summary>
    private static Encoding CodePage(List<DxfGroup> groups)
    {
        for (var i = 0; i + 1 < groups.Count; i++)
        {
            if (groups[i].Code == 9 && groups[i].Name == "$DWGCODEPAGE"
                && groups[i + 1].Name.StartsWith("ANSI_", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(groups[i + 1].Name[5..], out var number))
            {
                try
                {
                    return Encoding.GetEncoding(number);
                }
                catch (Exception e) when (e is ArgumentException or NotSupportedException)
                {
                    break;
                }
            }
        }
        return Encoding.GetEncoding(1252);
    }
}
