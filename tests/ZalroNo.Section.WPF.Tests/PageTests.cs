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

    internal sealed class Screen : IScreen
    {
        public RoutingState Router { get; } = new();
    }
}
