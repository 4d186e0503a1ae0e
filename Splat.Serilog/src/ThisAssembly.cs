using System.CodeDom.Compiler;

#pragma warning disable SA1649 // This file is generated

[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.9.50.28654")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static partial class ThisAssembly // AssemblyInfo
{
    /// <summary>
    /// Gets the configuration specified when the assembly being built. This can be useful when a project is updated to
    /// multi-target and the specific target must be known without requiring preprocessor symbols.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The version of the assembly, without any trailing prerelease suffix part.
    /// </summary>
    internal const string AssemblyVersion = "19.3.0.0";

    /// <summary>
    /// The version of the assembly as usually shown in explorer in Windows, as modified by the Windows 16-bit version algorithm.
    /// </summary>
    internal const string AssemblyFileVersion = "19.3.1.31687";

    /// <summary>
    /// The version as usually shown in explorer in Windows.
    /// </summary>
    internal const string AssemblyInformationalVersion = "19.3.1+7bc715aef2";

    /// <summary>
    /// The title of the assembly.
    /// </summary>
    internal const string AssemblyTitle = "Splat.Serilog";

    /// <summary>
    /// The name of the project from which this assembly was built.
    /// </summary>
    internal const string AssemblyName = "Splat.Serilog";

    /// <summary>
    /// Indicates whether this build is a public release.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// Indicates whether the version of this build is a prerelease version.
    /// </summary>
    internal const bool IsPrerelease = false;
}

internal static partial class ThisAssembly // Git
{
    /// <summary>
    /// The SHA-1 hash (40 hex chars) of the git commit at which this build was produced, if available; otherwise an empty string.
    /// </summary>
    internal const string GitCommitId = "7bc715aef21ef92c6eb371d1bfc5a136e4595f41";

    /// <summary>
    /// The timestamp of the git commit in UTC if available; otherwise a <see cref="global::System.DateTime"/> value for <c>0001-01-01Z</c>.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitDate = new(year: 2026, month: 2, day: 21, hour: 12, minute: 53, second: 21, kind: global::System.DateTimeKind.Utc);

    /// <summary>
    /// The timestamp of the git commit in UTC if available; otherwise a <see cref="global::System.DateTime"/> value for <c>0001-01-01Z</c>.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitAuthorDate = new(year: 2026, month: 2, day: 21, hour: 12, minute: 53, second: 21, kind: global::System.DateTimeKind.Utc);
}

internal static partial class ThisAssembly // From MSBuild
{
    /// <summary>
    /// The stylized RootNamespace of the project as it appears in the project's properties window.
    /// </summary>
    internal const string RootNamespace = "Splat";
}
