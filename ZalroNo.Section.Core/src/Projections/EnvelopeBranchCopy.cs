/*
 * Supplies the display label for the envelope-branch row and the text for each branch value; any
 * other value throws.
 */
namespace ZalroNo.Section.Core.Projections
{
    using System.Runtime.CompilerServices;

    public static class EnvelopeBranchCopy
    {
        public const string RowLabel = "Envelope branch";

        public static string Name(EnvelopeBranch branch)
        {
            return branch switch
            {
                EnvelopeBranch.CompressionControlled => "Compression-controlled",
                EnvelopeBranch.TensionControlled => "Tension-controlled",
                _ => throw new SwitchExpressionException(branch)
            };
        }
    }
}
