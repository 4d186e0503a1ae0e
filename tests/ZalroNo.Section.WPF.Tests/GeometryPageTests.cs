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
            Assert.False(page.Picker.IsWindowOpen);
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

    /// <summary>
    /// Custom Outline picked on the Geometry page opens its outline editor seeded from the rectangle in
    /// force; the corners edited there become the section and the page's area follows.
    /// </summary>
    [Fact]
    public void CustomOutlinePickedOnThePageTakesTheCornersEditedInItsEditor()
    {
        using var app = new SectionApp();
        var page = app.Get<Func<IScreen, GeometryViewModel>>()(new PageTests.Screen());
        var outline = SectionCatalog.ParametricChoices.Single(c => c.Shape == SectionShape.CustomOutline);
        var table = page.Picker.Boundary.OutlineTable;

        // The rectangle's corners are stated; an L is cut from them: one corner moved, two added after it.
        Pick(page, outline, () =>
        {
            Assert.True(page.Picker.IsStatingOutline);
            Assert.Equal("300,0 300,500 0,500 0,0", string.Join(" ", table.Rows.Select(r => $"{r.X_mm},{r.Y_mm}")));
            table.Rows[1].Y_mm = 200;
            table.SelectedRow = table.Rows[1];
            foreach (var (x, y) in new[] { (150d, 200d), (150d, 500d) })
            {
                table.AddPointCommand.Execute().Subscribe();
                table.SelectedRow.X_mm = x;
                table.SelectedRow.Y_mm = y;
            }
        });

        // 300 × 200 + 150 × 300 = 105 000 mm².
        Assert.Equal(SectionShape.CustomOutline, app.Get<StateStore>().CurrentState.Geometry.Shape);
        Assert.Equal("105\u00A0000", page.AreaText);
    }

    /// <summary>
    /// Rows refused in one opening of the picker (a bow-tie) and closed without Use are gone at the next
    /// opening, which shows the corners of the section in force.
    /// </summary>
    [Fact]
    public void EachOpeningOfThePickerStartsTheOutlineFromTheSectionInForce()
    {
        using var app = new SectionApp();
        var page = app.Get<Func<IScreen, GeometryViewModel>>()(new PageTests.Screen());
        var table = page.Picker.Boundary.OutlineTable;
        Pick(page, SectionCatalog.ParametricChoices.Single(c => c.Shape == SectionShape.CustomOutline));

        string Corners() => string.Join(" ", table.Rows.Select(r => $"{r.X_mm},{r.Y_mm}"));

        page.Picker.OpenWindowCommand.Execute().Subscribe();
        var inForce = Corners();
        // The second and third corners swap places: the rectangle becomes a bow-tie.
        var (b, c) = (table.Rows[1].Corner, table.Rows[2].Corner);
        (table.Rows[1].X_mm, table.Rows[1].Y_mm, table.Rows[2].X_mm, table.Rows[2].Y_mm) = (c.X_mm, c.Y_mm, b.X_mm, b.Y_mm);
        Assert.NotNull(table.Refusal);
        page.Picker.CancelCommand.Execute().Subscribe();

        page.Picker.OpenWindowCommand.Execute().Subscribe();
        Assert.Equal(inForce, Corners());
    }

    /// <summary>Picks through the page's picker as a user does, with any edit made before Use, then waits for the page's properties.</summary>
    private static void Pick(GeometryViewModel page, SectionChoice choice, Action? edit = null)
    {
        page.Picker.OpenWindowCommand.Execute().Subscribe();
        page.Picker.HighlightCommand.Execute(choice).Subscribe();
        edit?.Invoke();
        page.Picker.UseHighlightedCommand.Execute(Unit.Default).Subscribe();
        var deadline = DateTime.UtcNow.AddMinutes(1);
        while (page.ArePropertiesInFlight)
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("The section properties did not settle.");
            Thread.Sleep(20);
        }
    }
}
