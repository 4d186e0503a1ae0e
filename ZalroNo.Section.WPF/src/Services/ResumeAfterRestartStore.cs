using System.IO;
using System.Text.Json;
using ZalroNo.Section.Core.Services.Navigation;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.WPF.Services;

/// <summary>Where the user was when the application left for an update restart.</summary>
public sealed record ResumePoint(
    ResumedProject Project,
    NavDestination? Page,
    ResumedPrecastElement? PrecastElement,
    DateTimeOffset LeftUtc);

/// <summary>
/// Keeps one resume point on disk across an update restart: written on the way out, taken once on
/// the way back in. A point older than <see cref="ResumeWithin"/> belongs to no restart and is
/// dropped.
/// </summary>
public sealed class ResumeAfterRestartStore(string directory, TimeProvider time)
{
    /// <summary>How long after leaving a restart still resumes.</summary>
    public static readonly TimeSpan ResumeWithin = TimeSpan.FromHours(1);

    public static string DefaultDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalroNo", "Section", "Restart");

    private string FilePath => Path.Combine(directory, "resume.json");

    /// <summary>Writes the resume point; false when it could not be written.</summary>
    public bool TryLeave(ResumedProject project, NavDestination? page, ResumedPrecastElement? precastElement)
    {
        try
        {
            Directory.CreateDirectory(directory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(
                new ResumePoint(project, page, precastElement, time.GetUtcNow())));
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>The resume point, removed as it is read; null when there is none, it is unreadable or stale.</summary>
    public ResumePoint? Take()
    {
        if (!File.Exists(FilePath))
            return null;

        ResumePoint? point;
        try
        {
            point = JsonSerializer.Deserialize<ResumePoint>(File.ReadAllText(FilePath));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            point = null;
        }

        try
        {
            File.Delete(FilePath);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }

        return point is not null && time.GetUtcNow() - point.LeftUtc <= ResumeWithin ? point : null;
    }
}
