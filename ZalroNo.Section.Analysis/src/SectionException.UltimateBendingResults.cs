using ZalroNo.Section.NumericExtensions;
using System;
using System.Collections.Immutable;
using UnitsNet;

namespace ZalroNo.Section.Analysis
{
	/// <summary>
	/// Exception thrown when section construction fails.
	/// </summary>
	public class SectionConstructionException : Exception
	{
		/// <summary>
		/// The type of section that failed to construct.
		/// </summary>
		public string? SectionType { get; }

		/// <inheritdoc />
		public SectionConstructionException(string message) : base(message) { }

		/// <inheritdoc />
		public SectionConstructionException(string message, Exception innerException)
			: base(message, innerException) { }

		/// <inheritdoc />
		public SectionConstructionException(string message, string sectionType)
			: base(message)
		{
			// Only the two constructors that take sectionType set this, so the other two leave
			// SectionType null.
			SectionType = sectionType;
		}

		/// <inheritdoc />
		public SectionConstructionException(string message, Exception innerException, string sectionType)
			: base(message, innerException)
		{
			// The section type is stored alongside the inner exception, so both are available to
			// whoever catches this.
			SectionType = sectionType;
		}
	}
	/// <summary>
	/// Data transfer object containing results of ultimate bending analysis including actions and depth of neutral axis.
	/// </summary>
	public sealed record UltimateBendingResults(
		Force N, Torque M_x, Torque M_y, Torque M_xy,
		Length depth_NA,
		UltimateConcreteLaw ConcreteLaw);
}
