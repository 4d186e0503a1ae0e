/*
 * Drives the WPF view models through the shared fixture and checks that their commands and
 * property changes reach the model service: file new, save and open, spans and supports,
 * cross-section, exposure class, reinforcement, calculation settings, and the sectional-force
 * table and deflection chart. Every test here shares one fixture, so most begin with NewProject to
 * get back to the default single span. The fixture's SaveAnswer and SaveAsPath answer the dialogs
 * the commands raise. Commands run by subscribing to Execute, and since the fixture runs UI and
 * pool work at once, the model has changed before the next assertion.
 */
using System.Reactive.Linq;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.WPF.Helpers;
using BeamEC2.WPF.ViewModels.Charts;
using BeamEC2.WPF.ViewModels.Material;
using BeamEC2.WPF.ViewModels.Reinforcement;
using BeamEC2.WPF.ViewModels.Results;
using BeamEC2.WPF.ViewModels.Tables;
using ReactiveUI;
using UnitsNet;

namespace BeamEC2.WPF.Tests;

/// <summary>
/// A new project is one simply supported 6000 mm span with a 300 x 600 mm section; its self-weight
/// is 0.3 m x 0.6 m x 25 kN/m³ = 4.5 kN/m.
/// </summary>
[Collection(BeamEC2Collection.Name)]
public class ProjectTests(BeamEC2Fixture app)
{
    /// <summary>
    /// Lengths in millimetres in model order, so a test compares the whole layout at once, e.g.
    /// [6000, 4000].
    /// </summary>
    private static double[] SpanLengths(BeamEC2Fixture app) => app.Model.BeamModel.Spans.Select(s => s.Length.Millimeters).ToArray();

    private void NewProject()
    {
        // false is handed to the yes/no/cancel prompt; unlike null (see
        // FileNew_CancelledKeepsTheProject) it lets the new project replace the current one,
        // whatever an earlier test left in the shared model.
        app.SaveAnswer = false;
        app.Main.FileNewCommand.Execute().Subscribe();
    }

    [Fact]
    public void FileCommands_SaveAProjectAndOpenItAgain()
    {
        NewProject();
        var spans = BeamEC2Fixture.Get<SpansViewModel>();
        spans.MultipleSpansInput = "4000";
        // The input is appended after the default 6000 mm span, giving [6000, 4000].
        spans.ConfirmAddMultipleSpansCommand.Execute().Subscribe();
        // A fresh temp path per run, because the fixture's Save As handler returns SaveAsPath as
        // the chosen file.
        app.SaveAsPath = Path.Combine(Path.GetTempPath(), $"project-{Guid.NewGuid():N}.beam-ec2");

        app.Main.FileSaveAsCommand.Execute().Subscribe();
        // A new project between saving and opening means the two-span layout checked below can
        // only come from the file.
        NewProject();
        Assert.Equal([6000d], SpanLengths(app));
        // Open takes the path as its command parameter, so no file dialog is asked for.
        app.Main.FileOpenCommand.Execute(app.SaveAsPath).Subscribe();

        Assert.True(File.Exists(app.SaveAsPath));
        Assert.Equal(app.SaveAsPath, app.Projects.FileLocation);
        Assert.Equal([6000d, 4000d], SpanLengths(app));
        // The temp file is removed here, so it is left behind if an assertion above fails.
        File.Delete(app.SaveAsPath);
    }

    [Fact]
    public void FileNew_CancelledKeepsTheProject()
    {
        NewProject();
        var spans = BeamEC2Fixture.Get<SpansViewModel>();
        spans.MultipleSpansInput = "3000";
        spans.ConfirmAddMultipleSpansCommand.Execute().Subscribe();

        // null is the cancel answer; File New then leaves the 6000 + 3000 layout in place.
        app.SaveAnswer = null;
        app.Main.FileNewCommand.Execute().Subscribe();

        Assert.Equal([6000d, 3000d], SpanLengths(app));
    }

    [Fact]
    public void Spans_AddedSpansPlaceTheSupportsAndASupportCyclesItsType()
    {
        NewProject();
        var spans = BeamEC2Fixture.Get<SpansViewModel>();
        // Two lengths separated by a space add two spans after the default one.
        spans.MultipleSpansInput = "4000 5000";
        spans.ConfirmAddMultipleSpansCommand.Execute().Subscribe();

        // Supports sit at the running sums 0, 6000, 6000 + 4000, 10000 + 5000.
        Assert.Equal([0d, 6000d, 10000d, 15000d], app.Model.BeamModel.Supports.Select(s => s.X.Millimeters));

        // An end support offers Simple, Spring, Fixed; the next after Simple is Spring.
        spans.SupportViewModels.First().CycleToNextSupportType();
        Assert.Equal(SupportType.Spring, app.Model.BeamModel.Supports.First().SupportType);
    }

    [Fact]
    public void Spans_AnUnreadableListIsRefused()
    {
        NewProject();
        var spans = BeamEC2Fixture.Get<SpansViewModel>();
        // Text that is not a list of lengths shows up as a validation error on the view model.
        spans.MultipleSpansInput = "four";

        Assert.True(spans.HasErrors);
    }

    [Fact]
    public void CrossSection_TypeAndHeightReachTheModel()
    {
        NewProject();
        var sections = BeamEC2Fixture.Get<CrossSectionsViewModel>();
        // Choosing a type replaces the model's section at once, without a confirm command.
        sections.SelectedCrossSectionType = CrossSectionType.TSection;
        Assert.IsType<TSection>(app.Model.BeamModel.CrossSection);

        // The cast holds because the selected section view model follows the type just chosen.
        sections.SelectedCrossSectionType = CrossSectionType.Rectangular;
        ((RectangularSectionViewModel)sections.SelectedCrossSection!).Height = Length.FromMillimeters(500);

        // 0.3 m x 0.5 m x 25 kN/m³ = 3.75 kN/m.
        Assert.Equal(3.75, app.Model.BeamModel.CrossSection.SelfWeight.KilonewtonsPerMeter, 6);
    }

    [Fact]
    public void ExposureClass_OneClassForBothEdgesUnlessTheyDiffer()
    {
        NewProject();
        var exposure = BeamEC2Fixture.Get<ExposureClassViewModel>();
        // While one class serves both edges, setting the upper edge also sets the lower one.
        exposure.UseDifferentUpperAndLower = false;
        exposure.ExposureClass_UpperEdge = ConcreteExposureClass.XC3;
        Assert.Equal(ConcreteExposureClass.XC3, app.Model.BeamModel.ConcreteMaterial.ExposureClass_LowerEdge);

        // Once the edges differ, a change to the upper edge leaves the lower at XC3.
        exposure.UseDifferentUpperAndLower = true;
        exposure.ExposureClass_UpperEdge = ConcreteExposureClass.XC4;
        Assert.Equal(ConcreteExposureClass.XC4, app.Model.BeamModel.ConcreteMaterial.ExposureClass_UpperEdge);
        Assert.Equal(ConcreteExposureClass.XC3, app.Model.BeamModel.ConcreteMaterial.ExposureClass_LowerEdge);
    }

    [Fact]
    public void ExposureClass_TheStructuralClassShownFollowsTheModel()
    {
        NewProject();
        var exposure = BeamEC2Fixture.Get<ExposureClassViewModel>();
        var shown = StructuralClass.S1;
        // The subscription records each value the view model publishes, as a bound view would see
        // it; using ends it with the test.
        using var subscription = exposure.WhenAnyValue(x => x.StructuralClass).Subscribe(s => shown = s);

        exposure.StructuralClass = StructuralClass.S3;
        Assert.Equal(StructuralClass.S3, shown);

        // A new project replaces the material, and with it the structural class.
        NewProject();
        Assert.Equal(app.Model.BeamModel.ConcreteMaterial.ExposureClassInputParameters.StructuralClass, shown);
        Assert.NotEqual(StructuralClass.S3, shown);
    }

    [Fact]
    public void Reinforcement_GroupsAreAddedAndDesigned()
    {
        NewProject();
        var longitudinal = BeamEC2Fixture.Get<LongitudinalReinforcementViewModel>();
        // The option may be null on a new project, so a missing option counts as zero groups.
        var before = app.Model.BeamModel.LongitudinalReinforcementOption?.UpperEdgeReinforcementGroups.Count ?? 0;
        longitudinal.AddUpperEdgeGroupCommand.Execute().Subscribe();
        Assert.Equal(before + 1, app.Model.BeamModel.LongitudinalReinforcementOption!.UpperEdgeReinforcementGroups.Count);

        // The self-weight sags the span, so the design puts bars in the lower edge.
        BeamEC2Fixture.Get<DesignReinforcementViewModel>().DesignReinforcementCommand.Execute().Subscribe();
        Assert.NotEmpty(app.Model.BeamModel.LongitudinalReinforcementOption!.LowerEdgeReinforcementGroups);
    }

    [Fact]
    public void Reinforcement_StirrupsAreAddedToANewProject()
    {
        // A new project has no stirrups; Add shear reinforcement lays the first group along the beam.
        NewProject();
        BeamEC2Fixture.Get<ShearReinforcementViewModel>().AddShearReinforcementGroupCommand.Execute().Subscribe();

        Assert.NotEmpty(app.Model.BeamModel.ShearReinforcementOption!.ReinforcementGroups);
    }

    [Fact]
    public void Reinforcement_DesiredUtilizationOutsideHalfToOneIsRefused()
    {
        // Only the view model's own validation is checked, so no new project is needed.
        var design = BeamEC2Fixture.Get<DesignReinforcementViewModel>();
        // 0.4 is below the half-to-one range and flags an error; 0.9 is inside it and clears the
        // error.
        design.DesiredUtilization = 0.4;
        Assert.True(design.HasErrors);
        design.DesiredUtilization = 0.9;
        Assert.False(design.HasErrors);
    }

    [Fact]
    public void CalculationSettings_OnlyValidValuesReachTheModel()
    {
        NewProject();
        var settings = BeamEC2Fixture.Get<CalculationSettingsViewModel>();
        // 0.5 is valid and reaches the model; 1.5 only raises an error, so the model keeps 0.5.
        settings.RestraintFactor732 = 0.5;
        settings.RestraintFactor732 = 1.5;

        Assert.True(settings.HasErrors);
        Assert.Equal(0.5, app.Model.BeamModel.CalculationSettings.RestraintFactor732);
    }

    [Fact]
    public void SectionalForcesTable_ShowsTheSimpleSpanUnderSelfWeight()
    {
        NewProject();
        var sections = BeamEC2Fixture.Get<SectionalForcesTableViewModel>().DesignSections;

        // V = qL/2 = 4.5 x 6 / 2 = 13.5 kN at the support; M = q x (L - x) x / 2 along the span.
        Assert.Equal(13.5, sections.First().VmaxULS.Kilonewtons, 2);
        foreach (var section in sections)
        {
            // At x = 3 m the expected value is 4.5 × 3 × 3 / 2 = 20.25 kNm, the midspan moment the
            // chart test divides by EI.
            var x = section.XKey.X.Meters;
            Assert.Equal(4.5 * x * (6 - x) / 2, section.MmaxULS.KilonewtonMeters, 2);
        }
    }

    [Fact]
    public void DeflectionChart_ShowsTheSimpleSpanUnderSelfWeight()
    {
        NewProject();
        var chart = BeamEC2Fixture.Get<DeflectionChartViewModel>();

        // The new project's combination checked for deflection is the self-weight alone, and the section stays
        // uncracked: EI = 33 GPa x 0.3 x 0.6³ / 12 m⁴, M/EI = 20.25 kNm / EI = 0.114 1/km and 5qL⁴/(384 EI) = 0.426 mm
        // at mid-span, with a maximum and a minimum at each design section.
        var deflections = chart.SeriesDeflectionUncracked.Series.Values!.OfType<DataPoint>().ToList();
        // Each design section gives two points, its maximum and minimum deflection.
        Assert.Equal(2 * app.Model.DesignSections.Count, deflections.Count);
        Assert.Equal(0.426, deflections.Max(p => p.Y), 3);
        Assert.Equal(0.114, chart.SeriesCurvatureUncracked.Series.Values!.OfType<DataPoint>().Max(p => p.Y), 3);
    }
}
