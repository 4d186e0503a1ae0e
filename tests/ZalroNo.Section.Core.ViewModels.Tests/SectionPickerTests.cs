using System.Reactive;
using System.Reactive.Linq;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class SectionPickerTests
{
    [Fact]
    public void EachShapePickedInThePickerBecomesTheSectionsGeometry()
    {
        using var pages = new Pages();
        var store = pages.Store;
        var picker = new SectionPickerViewModel(pages.Get<ICoordinateConventionSource>(), pages.Get<SectionUsageService>());
        // The geometry page's handling of a parametric pick.
        using var host = Observable.FromEvent<SectionPick>(h => picker.SectionChosen += h, h => picker.SectionChosen -= h)
            .Subscribe(pick => pick.Choice.Switch(
                p => store.SwitchSectionType(SectionShapes.DisplayName(p.Shape), null, pick.ParametricGeometry),
                x => store.SwitchToPrefabProfile(x.Profile.Id, pick.StrandPattern)));

        foreach (var choice in SectionCatalog.ParametricChoices.Where(c => c.Shape != SectionShape.CustomOutline))
        {
            var s = store.CurrentState;
            picker.ShowSelected(s.Geometry, s.DesignCode, s.ExposureClassParameters, s.Prestressing);
            pages.Run(picker.OpenWindowCommand, Unit.Default);
            pages.Run(picker.HighlightCommand, choice);
            pages.Run(picker.UseHighlightedCommand, Unit.Default);
            Assert.Equal(choice.Shape, store.CurrentState.Geometry.Shape);
            Assert.False(picker.IsWindowOpen);
        }
    }
}
