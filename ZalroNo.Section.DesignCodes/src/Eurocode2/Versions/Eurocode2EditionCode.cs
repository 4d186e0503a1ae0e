using System.Text;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Versions;

/// <summary>
/// Identifies an edition of the Eurocode 2 standard family. Carried on a run summary so a stored result records which
/// official version produced it.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Ec2004"/> pins the shipped Eurocode 2 implementation (EN 1992-1-1:2004).
/// <see cref="Ec2023"/> pins the coming-soon family.
/// </para>
/// <para>
/// The shipped gate locks the resolved version to <see cref="Ec2004"/> even where a run names
/// <see cref="Ec2023"/>, unless <see cref="Eurocode2EditionGate.PreviewingComingSoonEditions"/> is used.
/// <see cref="Parse"/> reads an edition from its persisted <see cref="Code"/>.
/// </para>
/// </remarks>
public abstract record Eurocode2EditionCode
{
    /// <summary>The stable persisted label (the edition year).</summary>
    public abstract string Code { get; }

    /// <summary>
    /// This is an exact, case-sensitive match on the persisted year. Null, padded or unknown codes
    /// throw ArgumentOutOfRangeException.
    /// </summary>
    public static Eurocode2EditionCode Parse(string code) => code switch
    {
        "2004" => Ec2004.Instance,
        "2023" => Ec2023.Instance,
        _ => throw new ArgumentOutOfRangeException(nameof(code), code, $"No Eurocode 2 edition has this code."),
    };

    /// <summary>
    /// Private, so only the nested records can derive. Ec2004 and Ec2023 are therefore the whole
    /// set, which Parse and the gate switch rely on.
    /// </summary>
    private Eurocode2EditionCode()
    {
    }

    public sealed record Ec2004 : Eurocode2EditionCode
    {
        public static Ec2004 Instance { get; } = new();

        public override string Code => "2004";

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(nameof(Ec2004));
            sb.Append(" { ");
            // The space before the closing brace is added only when PrintMembers wrote something,
            // so an empty member list prints "Ec2004 { }".
            if (PrintMembers(sb))
            {
                sb.Append(" ");
            }
            sb.Append("}");
            return sb.ToString();
        }
    }

    public sealed record Ec2023 : Eurocode2EditionCode
    {
        public static Ec2023 Instance { get; } = new();

        public override string Code => "2023";

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(nameof(Ec2023));
            sb.Append(" { ");
            if (PrintMembers(sb))
            {
                sb.Append(" ");
            }
            sb.Append("}");
            return sb.ToString();
        }
    }
}
