using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.WPF.Tests;

public class TheoryManualTests
{
    /// <summary>Help › Theory manual finds the PDF the program ships, where the program's launcher looks for it.</summary>
    [Fact]
    public void TheTheoryManualIsWhereTheLauncherLooks()
    {
        using var app = new SectionApp();
        var path = app.Get<TheoryManualLauncher>().ExpectedPath;

        Assert.True(File.Exists(path), path);
        Assert.StartsWith("%PDF-", File.ReadAllText(path));
    }
}
