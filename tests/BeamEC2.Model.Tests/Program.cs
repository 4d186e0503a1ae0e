using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Model.CodeCheck;
using BeamEC2.Model.CO2;
using BeamEC2.Model.CodeCheck.Eurocode;
using BeamEC2.Model.Design;
using BeamEC2.Model.Serialization;
using BeamEC2.Model.Service;
using UnitsNet;

// The services keep static state (self-weight case, generated combination ids), as in the program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeamEC2.Model.Tests;

/// <summary>
/// The model services joined the way their constructors ask for each other.
/// </summary>
internal sealed class Program
{
    public readonly ValidationTriggerService Trigger = new();
    public readonly ProjectLoadedBus Bus = new();
    public readonly ModelService Model;
    public readonly AutoLoadCombineService AutoCombine;
    public readonly LoadService Loads;
    public readonly ReinforcementService Reinforcement;
    public readonly SpanService Spans;
    public readonly DeflectionService Deflection;
    public readonly EurocodeCodeChecker CodeChecker;
    public readonly ConcreteDesignService Design;
    public readonly ProjectAdapter Adapter;
    public readonly ProjectManager Projects;
    public readonly CO2Service CO2;

    public Program()
    {
        // The calculations run on the calling thread, so a test reads their results right away.
        ReactiveUI.RxSchedulers.TaskpoolScheduler = System.Reactive.Concurrency.CurrentThreadScheduler.Instance;
        var validation = new ValidationService(() => Loads!, () => CodeChecker!, () => AutoCombine!, () => Reinforcement!);
        Model = new ModelService(validation, Trigger);
        AutoCombine = new AutoLoadCombineService(Model, Bus);
        Loads = new LoadService(Model, AutoCombine, Bus);
        Reinforcement = new ReinforcementService(Model, Bus);
        Spans = new SpanService(Model, new SettingsService());
        Deflection = new DeflectionService(Model);
        CodeChecker = new EurocodeCodeChecker(Model, Deflection, Trigger);
        Design = new ConcreteDesignService(Reinforcement, Model, new ReinforcementDesigner(new LongReinfDesigner(Model, CodeChecker)), Bus, CodeChecker);
        Adapter = new ProjectAdapter(Model, Loads, Reinforcement, AutoCombine, Design, new ReportService(Bus), Spans);
        Projects = new ProjectManager(new SerializationService(), new DeserializationService(), Adapter, Bus);
        CO2 = new CO2Service(Model);
    }

    public static readonly TSection Section = new(Length.FromMillimeters(300), Length.FromMillimeters(600),
        Length.FromMillimeters(150), Length.FromMillimeters(1200));

    /// <summary>
    /// Two 6 m spans, T-section 1200×150 flange on a 300×600 web, self-weight G plus a variable
    /// q (ψ0 0.7) that may act on each span alone, combined by 6.10a/b; optionally one bar of the
    /// given area 50 mm from the bottom and/or top edge along the whole beam.
    /// </summary>
    public static BeamModel TwoSpanBeam(ConcreteMaterial? material = null, double q = 20, Area? bottom = null, Area? top = null)
    {
        var stage = FluentBeamModel.CreateBeam()
            .AddSpan(Length.FromMeters(6)).AddSpan(Length.FromMeters(6))
            .WithTSection(Section.WebWidth, Section.Height, Section.FlangeThickness, Section.FlangeWidth)
            .WithCustomConcreteMaterial(material ?? ConcreteMaterial.Default)
            .AddLoadCase(LoadCaseDuration.Permanent).AddUniformLoad(Section.SelfWeight)
            .AddLoadCase(LoadCaseDuration.VariableFree, 0.7, 0.5, 0.3)
            .AddUniformLoad(ForcePerLength.FromKilonewtonsPerMeter(q), Length.Zero, Length.FromMeters(6))
            .AddUniformLoad(ForcePerLength.FromKilonewtonsPerMeter(q), Length.FromMeters(6), Length.FromMeters(12))
            .Add610abCombination();
        if (bottom is { } b)
            stage = stage.ProvideReinforcementLowerEdge().FromEdge(Length.FromMillimeters(50)).WithReinforcementArea(b).EntireBeam();
        if (top is { } t)
            stage = stage.ProvideReinforcementUpperEdge().FromEdge(Length.FromMillimeters(50)).WithReinforcementArea(t).EntireBeam();
        return stage.WithDefaultCalculationSettings().Create();
    }
}
