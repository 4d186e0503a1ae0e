/*
 * Coordinates creating, opening and saving a beam project. It pushes project data into the project
 * adapter, records the current file location and broadcasts loads on the shared bus. Reactive
 * properties derive the loaded flag and the window title from FileLocation. SaveProject without an
 * argument needs a non-empty FileLocation, which only opening a file or SaveProject(path)
 * provides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Serialization;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using ZalroNo.Telemetry;

namespace BeamEC2.Model.Serialization;

public class ProjectManager : ReactiveObject
{
    private readonly SerializationService _serializationService;
    private readonly DeserializationService _deserializationService;
    private readonly ProjectAdapter _projectAdapter;
    private readonly ProjectLoadedBus _projectLoadedBus;
    [ObservableAsProperty]
    public bool IsProjectLoaded { get; }
    public IObservable<ContinuousBeamProject> ProjectLoaded => _projectLoadedBus.ProjectLoaded;

    [Reactive] public string FileLocation { get; set; }
    [Reactive] public ContinuousBeamProject LoadedProject { get; set; }

    public IObservable<string> MainWindowTitle { get; }

    public ProjectManager(SerializationService serializationService, DeserializationService deserializationService, ProjectAdapter projectAdapter, ProjectLoadedBus projectLoadedBus)
    {
        ArgumentNullException.ThrowIfNull(deserializationService);
        ArgumentNullException.ThrowIfNull(serializationService);
        ArgumentNullException.ThrowIfNull(projectAdapter);
        ArgumentNullException.ThrowIfNull(projectLoadedBus);

        _serializationService = serializationService;
        _deserializationService = deserializationService;
        _projectAdapter = projectAdapter;
        _projectLoadedBus = projectLoadedBus;

        // Any non-null location counts as loaded, including the empty string set by NewProject.
        _ = this.WhenAnyValue(x => x.FileLocation)
                .Select(location => location != null)
                .ToPropertyEx(this, x => x.IsProjectLoaded);

        // This stream emits only false, so the title is always the plain file location.
        IObservable<bool> isDirtyTest = Observable.Return(false);

                MainWindowTitle = Observable.CombineLatest(
            this.WhenAnyValue(x => x.FileLocation),
            isDirtyTest,
            (fileLocation, isDirty) => isDirty ? $"{fileLocation} *" : fileLocation);
    }

    public void NewProject()
    {
        // An empty location makes a later SaveProject() throw, so the user must choose a path
        // first.
        FileLocation = string.Empty;
        var proj = ContinuousBeamProject.New;
        _projectAdapter.FromDto(proj);
        LoadedProject = proj;
        _projectLoadedBus.Publish(proj);
    }

    public void LoadProject(string path)
    {
        // If deserialization throws, no state has changed yet.
        var proj = _deserializationService.Deserialize(path);
        _projectAdapter.FromDto(proj);
        _projectLoadedBus.Publish(proj);
        FileLocation = path;
        LoadedProject = proj;
        // The full path is passed so the shell's recent-documents entry does not depend on the
        // working directory.
        MostRecentlyUsedList.AddToRecentlyUsedDocs(Path.GetFullPath(path));
    }

    /// <summary>
    /// Catches any failure while loading, logs it and reports it to telemetry when a telemetry
    /// service is registered. It then falls back to a new empty project and returns false. For a
    /// file that does not exist, FileSize is reported as "missing".
    /// </summary>
    public bool TryLoadProject(string path)
    {
        try
        {
            LoadProject(path);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to open project file: {FileName}", path);
            Locator.Current.GetService<ITelemetryService>()
                   ?.TrackException(ex, new Dictionary<string, string>
                    {
                        ["FileExtension"] = Path.GetExtension(path),
                        ["FileSize"] = File.Exists(path)
                            ? new FileInfo(path).Length.ToString()
                            : "missing"
                    });

            NewProject();
            return false;
        }
    }

    public void SaveProject(string fileLocation)
    {
        // The new location is stored before writing, so it stays set even if serialization throws.
        FileLocation = fileLocation;
        SaveProject();
    }
    public void SaveProject()
    {
        if (string.IsNullOrEmpty(FileLocation))
            throw new InvalidOperationException("This calculation has not been saved to a file yet. Use Save As to choose where to save it.");

        // The DTO is rebuilt from the adapter's current state, and LoadedProject is replaced only
        // after the write succeeds.
        var proj = _projectAdapter.ToDto();
        _serializationService.Serialize(FileLocation, proj);
        LoadedProject = proj;
    }
}
