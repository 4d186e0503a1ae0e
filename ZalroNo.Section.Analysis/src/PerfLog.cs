/*
 * Time returns one shared disposable whose Dispose does nothing, so timed using blocks record
 * nothing.
 */
using Serilog;
using System.Runtime.CompilerServices;
// ReSharper disable IdentifierTypo

namespace ZalroNo.Section.Analysis;

internal static class PerfLog
{
	public static IDisposable Time(string operation, string? context = null)
		=> PerfLog.NoOpDisposable.Instance;

	private sealed class NoOpDisposable : IDisposable
	{
		public static readonly NoOpDisposable Instance = new();
		public void Dispose() { }
	}
}
