namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// The id of a proposal: its index within its proposal set, so the same set always gives the same ids.
/// </summary>
public static class DesignProposalIdentity
{
    public static Guid At(int index)
    {
        Span<byte> bytes = stackalloc byte[16];
        BitConverter.TryWriteBytes(bytes, index + 1);
        return new Guid(bytes);
    }
}
