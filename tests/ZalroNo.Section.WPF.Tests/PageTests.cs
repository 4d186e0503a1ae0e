using System.Collections.Immutable;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using ReactiveUI;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.Core.ViewModels.Design;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.Core.ViewModels.Prestress;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.WPF.ViewModels;
using ZalroNo.Section.WPF.ViewModels.Geometry;

namespace ZalroNo.Section.WPF.Tests;

public class PageTests
{
    /// <summary>Each page factory App registers builds its page over the program's services, on the screen it is handed.</summary>
    [Theory]
    [InlineData(typeof(GeometryViewModel))]
    [InlineData(typeof(ConcreteViewModel))]
    [InlineData(typeof(SteelViewModel))]
    [InlineData(typeof(ExposureClassViewModel))]
    [InlineData(typeof(CreepShrinkageViewModel))]
    [InlineData(typeof(FireViewModel))]
    [InlineData(typeof(ReinforcementViewModel))]
    [InlineData(typeof(ShearReinforcementViewModel))]
    [InlineData(typeof(PrestressingViewModel))]
    [InlineData(typeof(ForcesViewModel))]
    [InlineData(typeof(ResultsViewModel))]
    [InlineData(typeof(DesignViewModel))]
    [InlineData(typeof(ReportViewModel))]
    public void ThePageIsBuiltOnTheScreenItIsHanded(Type page)
    {
        using var app = new SectionApp();
        var screen = new Screen();
        var factory = (Delegate)app.Host.Services.GetService(typeof(Func<,>).MakeGenericType(typeof(IScreen), page))!;

        // The page is built on the thread its main-thread work comes back to, as under the dispatcher: a throttle that
        // fires while it is built waits for it (run inline on the timer's thread, the two raised on the page at once and
        // could lock each other). Under a test runner ReactiveUI keeps the main-thread scheduler per thread, so it is set on
        // the thread the page is built on. The next app sets the schedulers back.
        var ui = new System.Reactive.Concurrency.EventLoopScheduler();
        var built = (IRoutableViewModel)System.Reactive.Linq.Observable.Wait(System.Reactive.Linq.Observable.Start(() =>
        {
            RxSchedulers.MainThreadScheduler = ui;
            return factory.DynamicInvoke(screen)!;
        }, ui));

        Assert.IsType(page, built);
        Assert.Same(screen, built.HostScreen);
    }

    [Fact]
    public void TheSettingsPageIsBuiltOnTheScreenItIsHanded()
    {
        using var app = new SectionApp();
        var screen = new Screen();

        var settings = app.Get<Func<IScreen, SettingsAnchor?, SettingsViewModel>>()(screen, SettingsAnchor.UlsFailureLoadPath);

        Assert.Same(screen, settings.HostScreen);
        Assert.Equal(SettingsAnchor.UlsFailureLoadPath, settings.Highlight);
    }

    /// <summary>The rail's Report page finds its view: App registers a view for ReportViewModel beside the other pages'.
    /// App's registrations need WPF to run, so they are read off the program's compiled calls.</summary>
    [Fact]
    public void TheReportPageHasItsViewRegistered()
    {
        Assert.Contains("ReactiveUI.IViewFor`1<ZalroNo.Section.Core.ViewModels.ReportViewModel>, ZalroNo.Section.WPF.Views.ReportView",
            TransientRegistrations());
    }

    /// <summary>The type arguments of every AddTransient call the program makes.</summary>
    private static List<string> TransientRegistrations()
    {
        using var pe = new PEReader(File.OpenRead(typeof(AppServices).Assembly.Location));
        var metadata = pe.GetMetadataReader();
        return Enumerable.Range(1, metadata.GetTableRowCount(TableIndex.MethodSpec))
            .Select(row => metadata.GetMethodSpecification(MetadataTokens.MethodSpecificationHandle(row)))
            .Where(spec => spec.Method.Kind == HandleKind.MemberReference &&
                           metadata.GetString(metadata.GetMemberReference((MemberReferenceHandle)spec.Method).Name) == "AddTransient")
            .Select(spec => string.Join(", ", spec.DecodeSignature(new TypeNames(), null)))
            .ToList();
    }

    /// <summary>Type names as the metadata spells them: namespace, name and generic arguments.</summary>
    private sealed class TypeNames : ISignatureTypeProvider<string, object?>
    {
        public string GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind) =>
            Name(reader, reader.GetTypeDefinition(handle).Namespace, reader.GetTypeDefinition(handle).Name);
        public string GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind) =>
            Name(reader, reader.GetTypeReference(handle).Namespace, reader.GetTypeReference(handle).Name);
        public string GetTypeFromSpecification(MetadataReader reader, object? genericContext, TypeSpecificationHandle handle, byte rawTypeKind) =>
            reader.GetTypeSpecification(handle).DecodeSignature(this, genericContext);
        public string GetGenericInstantiation(string genericType, ImmutableArray<string> typeArguments) => $"{genericType}<{string.Join(",", typeArguments)}>";
        public string GetPrimitiveType(PrimitiveTypeCode typeCode) => typeCode.ToString();
        public string GetSZArrayType(string elementType) => elementType + "[]";
        public string GetArrayType(string elementType, ArrayShape shape) => elementType + "[*]";
        public string GetByReferenceType(string elementType) => elementType + "&";
        public string GetPointerType(string elementType) => elementType + "*";
        public string GetPinnedType(string elementType) => elementType;
        public string GetModifiedType(string modifier, string unmodifiedType, bool isRequired) => unmodifiedType;
        public string GetFunctionPointerType(MethodSignature<string> signature) => "method";
        public string GetGenericMethodParameter(object? genericContext, int index) => $"!!{index}";
        public string GetGenericTypeParameter(object? genericContext, int index) => $"!{index}";
        private static string Name(MetadataReader reader, StringHandle ns, StringHandle name) => $"{reader.GetString(ns)}.{reader.GetString(name)}";
    }

    [Fact]
    public void TheConcretePageShowsTheDesignValuesOfTheCodeInForceWhenItOpens()
    {
        using var app = new SectionApp();

        var concrete = app.Get<Func<IScreen, ConcreteViewModel>>()(new Screen());

        // The new project's C30/37 under the recommended values: f_cd = 1.0·30/1.5 = 20 MPa, λ = 0.8, η = 1.0.
        Assert.Equal((20d, 0.8, 1d), (Math.Round(concrete.FcdValue, 9), concrete.LambdaValue, concrete.EtaValue));
    }

    [Fact]
    public void AFireClassSetOnTheFirePageReachesTheResultsPage()
    {
        using var app = new SectionApp();
        var store = app.Get<StateStore>();
        var state = ApplicationState.CreateDefault();
        store.LoadState(state.WithGeometry(RectangularGeometryState.Create(300, 500)) with
        {
            Reinforcement = state.Reinforcement with
            {
                Bars = [ReinforcementBarState.Create(60, 50, 20), ReinforcementBarState.Create(150, 50, 20), ReinforcementBarState.Create(240, 50, 20)],
            },
            LoadCombinations = state.LoadCombinations with
            {
                Items = [LoadCombinationState.Create("ULS", LimitState.ULS) with { Mx_kNm = 120, Vy_kN = 80 }],
            },
        }, new SessionOrigin.NewProject());
        var fire = app.Get<Func<IScreen, FireViewModel>>()(new Screen());
        var results = app.Get<Func<IScreen, ResultsViewModel>>()(new Screen());

        fire.IsFireOn = true;
        fire.SelectedClass = FireClass.All.Single(c => c.ToString() == "R 90");
        fire.Exposure = BeamFireExposure.AllSides;
        fire.Member.BucklingLengthInFire = 3;

        // The run goes off the UI thread; the beam's axis distance (EN 1992-1-2 Table 5.5) is read for R 90.
        GeometryPageTests.Rows(results, DesignCheckType.FireBeamAxisDistance);
    }

    internal sealed class Screen : IScreen
    {
        public RoutingState Router { get; } = new();
    }
}
