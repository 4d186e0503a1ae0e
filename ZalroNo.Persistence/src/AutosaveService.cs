using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace ZalroNo.Persistence;

/// <summary>
/// What an autosave holds: the project payload, the path of the file it belongs to (empty or null
/// for an untitled project) and when it was written.
/// </summary>
public sealed record AutosaveData<T>(T State, string? FilePath, DateTime Timestamp);

/// <summary>
/// The file and time of the autosave on offer, without its payload.
/// </summary>
public readonly record struct AutosaveInfo(string? FilePath, DateTime? Timestamp);

/// <summary>
/// Keeps the working project in an autosave file next to the product's settings, so it can be
/// recovered after a crash. Every signal on the change stream schedules a save; signals that come
/// close together are saved once. Each running instance writes its own file; an autosave left by an
/// instance that is no longer running is an orphan, and can be claimed by the next one.
/// </summary>
public sealed class AutosaveService<T> : IDisposable
{
    /// <summary>Signals closer together than this are saved once.</summary>
    private static readonly TimeSpan Quiet = TimeSpan.FromSeconds(2);

    private const string FilePrefix = "autosave-";

    private readonly Func<T> _current;
    private readonly Func<string?> _filePath;
    private readonly string _folder;
    private readonly string _ownPath;
    private readonly Lock _gate = new();
    private readonly Timer _timer;
    private readonly IDisposable _subscription;
    private bool _disposed;

    /// <param name="productName">Product name for the settings folder (e.g. "Section").</param>
    /// <param name="changes">Each value signals that the project changed; the value itself is not read.</param>
    /// <param name="current">The payload to save, read when the save runs.</param>
    /// <param name="filePath">The project's file path, read when the save runs.</param>
    public AutosaveService(string productName, IObservable<T> changes, Func<T> current, Func<string?> filePath)
    {
        _current = current;
        _filePath = filePath;
        _folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZalroNo",
            productName,
            "Autosave");
        _ownPath = Path.Combine(_folder, $"{FilePrefix}{Environment.ProcessId}.json");
        _timer = new Timer(_ => SaveQuietly(), null, Timeout.Infinite, Timeout.Infinite);
        _subscription = changes.Subscribe(new Signal(this));
    }

    /// <summary>Whether this instance holds an autosave.</summary>
    public bool HasAutosave() => File.Exists(_ownPath);

    /// <summary>The file and time of this instance's autosave; both null when there is none.</summary>
    public AutosaveInfo GetAutosaveInfo()
    {
        var data = Read();
        return data is null ? new AutosaveInfo(null, null) : new AutosaveInfo(data.FilePath, data.Timestamp);
    }

    /// <summary>This instance's autosave, or null when there is none.</summary>
    public AutosaveData<T>? RecoverAutosave() => Read();

    /// <summary>Deletes this instance's autosave and drops a save still pending.</summary>
    public void ClearAutosave()
    {
        lock (_gate)
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            if (File.Exists(_ownPath))
            {
                File.Delete(_ownPath);
            }
        }
    }

    /// <summary>Saves now, whatever is pending.</summary>
    public void ForceAutosave()
    {
        lock (_gate)
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            Save();
        }
    }

    /// <summary>
    /// Takes over an autosave left by an instance that is no longer running, when this instance
    /// holds none of its own.
    /// </summary>
    public void ClaimOrphanedAutosave()
    {
        lock (_gate)
        {
            if (File.Exists(_ownPath) || !Directory.Exists(_folder))
            {
                return;
            }

            var orphan = Directory.EnumerateFiles(_folder, FilePrefix + "*.json")
                .Where(path => path != _ownPath && !OwnerIsRunning(path))
                .OrderByDescending(File.GetLastWriteTimeUtc)
                .FirstOrDefault();
            if (orphan is not null)
            {
                File.Move(orphan, _ownPath);
            }
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            _subscription.Dispose();
            _timer.Dispose();
        }
    }

    private void Schedule()
    {
        lock (_gate)
        {
            if (!_disposed)
            {
                _timer.Change(Quiet, Timeout.InfiniteTimeSpan);
            }
        }
    }

    /// <summary>A save run by the timer; a failure leaves the previous autosave in place.</summary>
    private void SaveQuietly()
    {
        lock (_gate)
        {
            if (_disposed) return;
            try
            {
                Save();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }
    }

    private void Save()
    {
        Directory.CreateDirectory(_folder);
        var data = new AutosaveData<T>(_current(), _filePath(), DateTime.Now);
        // Written beside the autosave and moved over it, so a crash mid-write leaves the previous one whole.
        var temporary = _ownPath + ".tmp";
        File.WriteAllText(temporary, JsonSerializer.Serialize(data));
        File.Move(temporary, _ownPath, overwrite: true);
    }

    private AutosaveData<T>? Read()
    {
        lock (_gate)
        {
            return File.Exists(_ownPath)
                ? JsonSerializer.Deserialize<AutosaveData<T>>(File.ReadAllText(_ownPath))
                : null;
        }
    }

    /// <summary>Whether the process that wrote an autosave file still runs.</summary>
    private static bool OwnerIsRunning(string path)
    {
        var name = Path.GetFileNameWithoutExtension(path)[FilePrefix.Length..];
        if (!int.TryParse(name, out var processId))
        {
            return false;
        }

        try
        {
            using var process = Process.GetProcessById(processId);
            return !process.HasExited;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private sealed class Signal(AutosaveService<T> owner) : IObserver<T>
    {
        public void OnNext(T value) => owner.Schedule();

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
