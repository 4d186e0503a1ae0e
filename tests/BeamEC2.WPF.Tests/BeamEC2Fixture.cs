using System.Reactive;
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using Akavache;
using BeamEC2.Model.Serialization;
using BeamEC2.Model.Service;
using BeamEC2.WPF.ViewModels;
using ReactiveUI;
using Splat;

namespace BeamEC2.WPF.Tests;

/// <summary>
/// Composes the program as App does (settings, ReactiveUI, the bootstrapper's registrations, the
/// persisted settings and the main view model), with UI and pool work run at once. The navigation
/// view model gathers pages whose commands take WPF elements (StackPanel, UserControl), whose
/// types cannot be loaded where WPF is not installed; it is left empty here, the main view model
/// only keeps it.
/// </summary>
public sealed class BeamEC2Fixture
{
    public BeamEC2Fixture()
    {
        CacheDatabase.ApplicationName = "BeamEC2.WPF.Tests-" + Guid.NewGuid().ToString("N");
        Locator.CurrentMutable.RegisterLazySingleton(() => new SettingsService());
        AppBootstrapper.InitializeReactiveUI();
        AppBootstrapper.Initialize();
        RxSchedulers.MainThreadScheduler = ImmediateScheduler.Instance;
        RxSchedulers.TaskpoolScheduler = ImmediateScheduler.Instance;
        Locator.CurrentMutable.RegisterConstant(
            (NavigationViewModel)RuntimeHelpers.GetUninitializedObject(typeof(NavigationViewModel)));
        Main = Get<MainViewModel>();
        AppBootstrapper.InitializeSettingsPersistenceAsync().GetAwaiter().GetResult();

        // MainView answers these in the program; here the tests decide the answers.
        CommonInteractions.ShowYesNoCancel.RegisterHandler(i => i.SetOutput(SaveAnswer));
        CommonInteractions.FileSaveAs.RegisterHandler(i => i.SetOutput(SaveAsPath));
        CommonInteractions.ShowError.RegisterHandler(i => { Errors.Add(i.Input.Item2); i.SetOutput(Unit.Default); });
        CommonInteractions.ShowWarning.RegisterHandler(i => { Errors.Add(i.Input.Item2); i.SetOutput(Unit.Default); });
        CommonInteractions.ShowMessage.RegisterHandler(i => i.SetOutput(Unit.Default));
    }

    public MainViewModel Main { get; }

    public bool? SaveAnswer { get; set; } = false;

    public string SaveAsPath { get; set; } = "";

    public List<string> Errors { get; } = [];

    public static T Get<T>() => Locator.Current.GetService<T>()!;

    public ModelService Model => Get<ModelService>();

    public ProjectManager Projects => Get<ProjectManager>();
}

[CollectionDefinition(Name)]
public sealed class BeamEC2Collection : ICollectionFixture<BeamEC2Fixture>
{
    public const string Name = "BeamEC2";
}
