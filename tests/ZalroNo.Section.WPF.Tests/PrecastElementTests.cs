using ZalroNo.Section.WPF.Services;

namespace ZalroNo.Section.WPF.Tests;

public class PrecastElementTests
{
    /// <summary>The example the precast element window opens over ships beside the program and reads as a project of one member.</summary>
    [Fact]
    public void TheExampleShipsWithTheProgram()
    {
        var example = PrecastElementWindowService.Starter();

        Assert.Single(example.Members);
    }
}
