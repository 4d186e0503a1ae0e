/*
 * Shared fixtures: a machine fingerprint fixed to one id, and a base class that gives each test a
 * fresh temp folder and deletes it recursively on dispose.
 */
using ZalroNo.Licensing.Trial;

namespace ZalroNo.Licensing.Tests;

sealed class Machine(string id) : IMachineFingerprint
{
    public string Current => id;
}

/// <summary>A temp folder per test, removed afterwards.</summary>
public abstract class TempFolderTest : IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("zalrono-licensing-").FullName;

    public void Dispose() => Directory.Delete(Dir, recursive: true);
}
