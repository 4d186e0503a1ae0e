using System.Collections.Immutable;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using ReactiveUI;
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
    [InlineData(typeof(GeometryViewModel), Skip = "007's hollow-core catalogue embeds no traced profiles (data/prefab/ is not in the repository), so the section picker throws")]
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

        var built = (IRoutableViewModel)factory.DynamicInvoke(screen)!;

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

    internal sealed class Screen : IScreen
    {
        public RoutingState Router { get; } = new();
    }
}
