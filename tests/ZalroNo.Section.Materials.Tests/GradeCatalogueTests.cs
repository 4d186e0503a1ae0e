using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Telemetry;

namespace ZalroNo.Section.Materials.Tests;

public class GradeCatalogueTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("materials-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private ConcreteGradeCatalog Concrete() =>
        new(new MaterialLibraryService(new NullTelemetryService(), _dir), new GradeUsageService(_dir));

    [Fact]
    public void ConcreteCatalogueListsEveryBuiltInLibraryAndFindsGradesByIdAndPublishedName()
    {
        var catalog = Concrete();

        // 7 EC2 + 4 SS 137003 + 12 NR 1988 + 12 BKR 94 + 15 BKR 2004 classes.
        Assert.Equal(50, catalog.AllGrades().Count);
        var c30 = catalog.Find("ec2-c30-37")!;
        Assert.Equal(("C30/37", 30.0, false, true), (c30.Name, c30.Strength_MPa, c30.IsCustom, c30.IsDesignCodeStandard));
        // The BKR class is published under its suffixed name, matched ignoring case, at BKR's own 29.0 MPa.
        Assert.Equal(29.0, Assert.Single(catalog.PublishedAs("c 30/37 (bbk 04)")).Strength_MPa);
        Assert.Null(catalog.Find("no-such-grade"));
    }

    [Fact]
    public void MostRelevantLeavesSupersededLibrariesOutUntilTheirGradeIsUsed()
    {
        var catalog = Concrete();

        // Unused: C30/37 has the top prior (4.0), and only EC2 (7) and SS 137003 (4) are in force.
        Assert.Equal("ec2-c30-37", catalog.MostRelevant(1)[0].Id);
        Assert.Equal(11, catalog.MostRelevant(100).Count);

        // One use now adds 10(1 - e^-0.5) + 5 = 8.93 to K 30's prior (2.3 at 21.5 MPa), beating 4.0.
        catalog.RecordUsage("nr1988-k30");
        Assert.Equal("nr1988-k30", Concrete().MostRelevant(1)[0].Id);
    }

    [Fact]
    public void SteelCatalogueRanksTheDefaultFirstAndKeepsACustomGradeAcrossSessions()
    {
        var usage = new GradeUsageService(_dir);
        var steel = new SteelGradeService(new NullTelemetryService(), _dir);
        var catalog = new ReinforcementGradeCatalog(steel, usage);

        // B500B is the project default (prior 4.0); every other built-in grade has 2.0 or 1.0.
        var first = catalog.MostRelevant(1)[0];
        Assert.Equal(("builtin-b500b", "B500B", 500.0), (first.Id, first.Name, first.Strength_MPa));
        Assert.Single(catalog.PublishedAs("b500b"));

        // A grade offered under a built-in id is stored under a fresh one.
        var grade = ReinforcementGrade.CodeDerived("B450X", 450, new DuctilityClass.B(), BondType.HighBond);
        var added = steel.AddCustomGrade(new SteelLibraryGrade { Id = "builtin-b450x", Grade = grade });
        Assert.True(added.Saved);
        Assert.NotEqual("builtin-b450x", added.Entry.Id);

        var reread = new ReinforcementGradeCatalog(new SteelGradeService(new NullTelemetryService(), _dir), usage);
        var custom = reread.Find(added.Entry.Id)!;
        Assert.Equal((true, ReinforcementGradeCatalog.CustomSectionName), (custom.IsCustom, custom.Library.Name));
        Assert.Equal(grade, reread.Definition(added.Entry.Id)!.Grade);
    }

    [Theory]
    [InlineData(new double[0], new bool[0], false)]
    [InlineData(new[] { 30.0 }, new[] { true }, true)]
    [InlineData(new[] { 500.0, 500.0 }, new[] { false, false }, true)]
    [InlineData(new[] { 500.0, 500.0 }, new[] { false, true }, false)]
    [InlineData(new[] { 500.0, 450.0 }, new[] { false, false }, false)]
    public void SeveralMatchesAreOneMaterialOnlyWhenAllPublishedAtOneStrength(double[] strengths, bool[] custom, bool expected)
    {
        var library = BuiltInMaterialLibraries.Eurocode;
        var matches = strengths.Select((s, i) => new GradeChoice
        {
            Id = $"g{i}", Name = "B500", Strength_MPa = s, Library = library, IsCustom = custom[i],
        }).ToList();

        Assert.Equal(expected, GradeLookup.AreOneMaterial(matches));
    }
}
