namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The input a design check reads, named without its case type.</summary>
public interface ICheckInput
{
}
