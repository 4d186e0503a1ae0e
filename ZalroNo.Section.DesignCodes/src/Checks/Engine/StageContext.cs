/*
 * Models the stage a check runs in as a closed set of three records, each reporting the concrete
 * age in days.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials.Prestress;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public abstract record StageContext
{
	public sealed record Transfer(TransferBasis Basis, TransferCompressionAllowance K6) : StageContext
	{
		/// <summary>
		/// The empty init discards any assigned value, so the age always follows Basis.
		/// </summary>
		public override double ConcreteAge_days { get => Basis.AgeAtTransfer_days; init { } }
	}

	public sealed record Transient(double ConcreteAge_days, Expr Strength) : StageContext;

	public sealed record Persistent(double ConcreteAge_days) : StageContext;

	public abstract double ConcreteAge_days { get; init; }

	/// <summary>
	/// Only the nested records can derive from this type.
	/// </summary>
	private StageContext() { }
}
