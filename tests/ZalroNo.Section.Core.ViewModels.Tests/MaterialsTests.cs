/*
 * Tests for the concrete and steel material pages. The first picks catalogue grades and checks the
 * derived strengths, then saves a custom concrete grade through the grade editor and checks that
 * it becomes the project's grade and that a fresh library service finds it. The second ranks
 * design by minimum CO2 and checks that the concrete climate figures offered for C25/30 and for K
 * 30 are the same.
 */
using System.Reactive;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Tests;
using ZalroNo.Section.Core.ViewModels.Design;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Telemetry;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class MaterialsTests
{
    [Fact]
    public void GradesArePickedAndACustomConcreteGradeIsSavedAndTakenUp()
    {
        using var pages = new Pages();
        var concrete = new ConcreteViewModel(pages.Screen, pages.Store, pages.Get<MaterialLibraryService>(),
            pages.Get<ConcreteGradeCatalog>(), pages.Get<ITelemetryService>(), pages.Get<IToastService>());
        var steel = new SteelViewModel(pages.Screen, pages.Store, pages.Get<SteelGradeService>(),
            pages.Get<ReinforcementGradeCatalog>(), pages.Get<IToastService>());
        pages.Settle();

        // Find returns the grade for a catalogue id; the ! asserts that these ids are present.
        pages.Run(concrete.GradePicker.SelectGradeCommand, pages.Get<ConcreteGradeCatalog>().Find("ec2-c40-50")!);
        pages.Run(steel.GradePicker.SelectGradeCommand, pages.Get<ReinforcementGradeCatalog>().Find("builtin-b500c")!);
        Assert.Equal(("C40/50", "B500C"), (pages.Store.CurrentState.Concrete.Grade.Name, pages.Store.CurrentState.Steel.Grade.Name));
        // f_cd = α_cc·f_ck/γ_c = 1.0·40/1.5 (recommended values).
        Assert.Equal(40 / 1.5, concrete.FcdValue, 9);
        // f_yk is 500 MPa for B500C, with no factor applied.
        Assert.Equal(500, steel.FykValue);

        pages.Run(concrete.GradeEditor.ShowCustomGradeFormCommand, Unit.Default);
        concrete.GradeEditor.CustomName = "Own C33";
        concrete.GradeEditor.CustomFck = 33;
        pages.Run(concrete.GradeEditor.SaveCustomGradeCommand, Unit.Default);

        // The saved grade becomes the project's, its f_cm derived as f_ck + 8 = 41 MPa; f_cd = 33/1.5 = 22 MPa.
        var grade = pages.Store.CurrentState.Concrete.Grade;
        Assert.Equal(("Own C33", 33d, 41d), (grade.Name, grade.Fck_MPa, grade.Fcm_MPa.Value));
        Assert.Equal(22, concrete.FcdValue, 9);
        // ...and is in the grade library the next session reads.
        var nextSession = new MaterialLibraryService(pages.Get<ITelemetryService>());
        Assert.Contains(nextSession.GetAllLibraries().SelectMany(l => l.Grades), g => g.Grade.Name == "Own C33");
    }

    [Fact]
    public void AConcreteOfTheKSeriesTakesTheClimateFiguresOfItsEurocodeCounterpart()
    {
        using var pages = new Pages();
        pages.Store.LoadState(SectionCore.RectangularReinforced(), new SessionOrigin.NewProject());
        var concrete = new ConcreteViewModel(pages.Screen, pages.Store, pages.Get<MaterialLibraryService>(),
            pages.Get<ConcreteGradeCatalog>(), pages.Get<ITelemetryService>(), pages.Get<IToastService>());
        var design = new DesignViewModel(pages.Screen, pages.Store, pages.Get<IDesignProposalProvider>(),
            pages.Get<IDesignCheckRunProvider>(), pages.Get<IDesignCriteriaDefaults>(), pages.Get<IToastService>(),
            pages.Get<ITelemetryService>(), pages.Get<IChart3DSettingsService>(), pages.Get<IDesignCheckService>());
        design.RankBy.Chosen = DesignObjective.MinimumCo2;
        pages.Settle();
        // Selects the grade on the concrete page, then reads the figure of each non-own option in
        // the single non-reinforcement group of the design page's rank-by editor.
        string?[] ConcreteCo2(string gradeId)
        {
            pages.Run(concrete.GradePicker.SelectGradeCommand, pages.Get<ConcreteGradeCatalog>().Find(gradeId)!);
            return [.. design.RankBy.Editor.Groups.Single(g => !g.IsReinforcement).Options.Where(o => !o.IsOwn).Select(o => o.Figure)];
        }

        // The libraries' K 30 is C25/30's counterpart in the published climate figures.
        var c25 = ConcreteCo2("ec2-c25-30");
        // No "n/a" means every option has a figure.
        Assert.DoesNotContain("n/a", c25);
        // The arrays are compared element by element, in order.
        Assert.Equal(c25, ConcreteCo2("bkr94-k30"));
    }
}
