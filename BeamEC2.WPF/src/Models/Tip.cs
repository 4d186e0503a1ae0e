/*
 * TipsData wraps a settable list of Tip records, each an Id with text, starting empty rather than
 * null.
 */
namespace BeamEC2.WPF.Models;

public class TipsData
{
    public List<Tip> Tips { get; set; } = [];
}

public record Tip(int Id, string Content);
