using System.Reactive;
using ReactiveUI;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.WPF.ViewModels.Geometry;

namespace ZalroNo.Section.WPF.Tests;

public class GeometryPageTests
{
    /// <summary>
    /// Each parametric shape picked on the Geometry page becomes the section and the page shows its
    /// properties; a hollow-core profile picked there reaches the store.
    /// </summary>
    [Fact]
    public void EachShapePickedOnThePageBecomesTheSectionWithItsProperties()
    {
        using var app = new SectionApp();
        var page = app.Get<Func<IScreen, GeometryViewModel>>()(new PageTests.Screen());
        var store = app.Get<StateStore>();

        foreach (var choice in SectionCatalog.ParametricChoices.Where(c => c.Shape != SectionShape.CustomOutline))
        {
            Pick(page, choice);

            Assert.Equal(choice.Shape, store.CurrentState.Geometry.Shape);
            Assert.Null(page.SectionPropertiesError);
            Assert.NotEqual("", page.AreaText);
            Assert.NotEqual("", page.IxxText);
        }

        // The default rectangle, 300 wide and 500 deep: I = 300 × 500³ / 12 = 3 125 × 10⁶ mm⁴.
        Pick(page, SectionCatalog.ParametricChoices[0]);
        Assert.Equal("3\u00A0125.0", page.IxxText);

        var hollowCore = SectionCatalog.PrefabChoices.First(p => p.Profile.Id == GenericMember.ProfileId);
        Pick(page, hollowCore);
        Assert.Equal(GenericMember.ProfileId, GeometryOriginStandings.CitedProfile(store.CurrentState.Geometry)?.Id);
    }

    /// <summary>Picks through the page's picker as a user does, then waits for the page's properties.</summary>
    private static void Pick(GeometryViewModel page, SectionChoice choice)
    {
        page.Picker.OpenWindowCommand.Execute().Subscribe();
        page.Picker.HighlightCommand.Execute(choice).Subscribe();
        page.Picker.UseHighlightedCommand.Execute(Unit.Default).Subscribe();
        var deadline = DateTime.UtcNow.AddMinutes(1);
        while (page.ArePropertiesInFlight)
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("The section properties did not settle.");
            Thread.Sleep(20);
        }
    }
}
