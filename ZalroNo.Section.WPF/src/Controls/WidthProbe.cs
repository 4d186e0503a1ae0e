using System;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
///     A per-thread flag telling a measure that it is asked for the width its content prefers, rather than being held to the width it has been given.
///     A flag rather than a parameter because the size a list measures its children to is decided in its <see cref="System.Windows.Controls.Panel" />'s measure, so the
///     flag carries the caller's intent across that boundary.
/// </summary>
internal static class WidthProbe
{
	/// <summary>
	/// Each UI thread gets its own flag.
	/// </summary>
	[ThreadStatic]
	private static bool _isPreference;

	internal static bool IsPreference => _isPreference;

	/// <summary>
	///     Sets the flag for as long as the returned scope lives.
	/// </summary>
	internal static Scope Preference() => new();

	/// <summary>
	/// A ref struct stays on the stack, so a scope can't outlive the measure that opened it.
	/// </summary>
	internal readonly ref struct Scope
	{
		public Scope() => _isPreference = true;
		/// <summary>
		/// Clears rather than restores, so ending a nested scope clears the enclosing one's flag
		/// too.
		/// </summary>
		public void Dispose() => _isPreference = false;
	}
}
