using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ReactiveUI;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Services;

namespace ZalroNo.Section.WPF.Tests;

/// <summary>
/// The program composed as App composes it: the same configuration sources and command line and the
/// services App registers (<see cref="AppServices.AddSectionAppServices"/>), with the dialogs, WPF
/// windows in the program, answered here. UI work runs at once. The main window's view
/// model cannot be built where WPF is not installed: it builds the section drawing's view model, whose
/// fields are WPF types.
/// </summary>
public sealed class SectionApp : IDisposable
{
    /// <summary>Every file the program keeps per user goes under a folder of this test run (XDG_DATA_HOME moves it on Linux only).</summary>
    [ModuleInitializer]
    internal static void KeepUserFilesHere() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("section-wpf-tests").FullName);

    /// <summary>
    /// Deletes <paramref name="file"/>, one the program keeps per user, once it is seen to lie under this test run's folder;
    /// where it does not (on Windows the per-user folder is the user's own) the test fails here and touches nothing.
    /// </summary>
    public static void DeleteUserFile(string file)
    {
        Assert.StartsWith(Environment.GetEnvironmentVariable("XDG_DATA_HOME") + Path.DirectorySeparatorChar, file);
        if (File.Exists(file)) File.Delete(file);
    }

    static SectionApp() => Velopack.VelopackApp.Build().Run();

    public SectionApp(params string[] commandLine) : this(_ => { }, commandLine)
    {
    }

    /// <param name="replace">Registers, after the program's own, what this test puts in their place.</param>
    public SectionApp(Action<IServiceCollection> replace, params string[] commandLine)
    {
        RxApp.MainThreadScheduler = ImmediateScheduler.Instance;
        RxSchedulers.MainThreadScheduler = ImmediateScheduler.Instance;
        // No outside host unless a test names one: the addresses the code names are not this machine's.
        Host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
            .ConfigureConfiguration(["--Licensing:SeatBackendUrl=", $"--{FeedbackForm.EndpointKey}=", $"--{SectionReleaseNotes.BaseUrlKey}=",
                                     $"--{AppServices.VersionPolicyUrlKey}=", .. commandLine])
            .ConfigureServices(services =>
            {
                services.AddSectionAppServices(smoke: false);
                services.AddSingleton<IDialogHostService>(Dialogs);
                replace(services);
            })
            .Build();
    }

    public IHost Host { get; }

    public ScriptedShell Dialogs { get; } = new();

    public T Get<T>() where T : notnull => Host.Services.GetRequiredService<T>();

    public void Dispose() => Host.Dispose();
}
